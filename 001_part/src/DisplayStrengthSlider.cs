/*
 * A mouse- and keyboard-driven slider that draws its own rail and thumb and keeps an integer value
 * between the constructor's minimum and a fixed maximum of 100. Mouse clicks, drags and arrow,
 * Home or End keys all write through the Value setter. The setter clamps the value, repaints the
 * control and raises ValueChanged, but only when the clamped value actually changes. OnPaint maps
 * the value back to a pixel position using the same 4-pixel margin on each side that
 * SetFromPosition uses.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal sealed class DisplayStrengthSlider : Control {
    private readonly int minimum;
    private int current;

    public int Value {
        get { return current; }
        set {
            // Out-of-range input is clamped rather than rejected, so callers can step past either
            // end safely. The equality check stops repeated writes of the same value from
            // repainting or raising ValueChanged.
            var bounded = Math.Max(minimum, Math.Min(100, value));
            if (current == bounded) return;
            current = bounded;
            Invalidate();
            if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
        }
    }

    public event EventHandler ValueChanged;

    public DisplayStrengthSlider(int minimum = 0) {
        // The slider starts at its minimum.
        current = this.minimum = minimum;
        AccessibleRole = AccessibleRole.Slider;
        SetStyle(ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.OptimizedDoubleBuffer, true);
        TabStop = true;
    }

    protected override void OnMouseDown(MouseEventArgs e) {
        base.OnMouseDown(e);
        if (e.Button != MouseButtons.Left) return;
        Focus();
        // Capturing the mouse keeps OnMouseMove updating the value while a drag leaves the
        // control's bounds.
        Capture = true;
        SetFromPosition(e.X);
    }
    protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); if (Capture) SetFromPosition(e.X); }
    protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); if (e.Button == MouseButtons.Left) Capture = false; }

    private void SetFromPosition(int x) {
        // Maps x across the width minus a 4-pixel margin on each side. For example, with Width
        // 208, minimum 20 and x 104: (104-4)*80/200 = 40, so Value becomes 60. Clicks in the
        // margins fall outside the range and are clamped by the setter, and Math.Max guards
        // against very narrow widths.
        Value = minimum + (int)Math.Round((x - 4) * (100.0 - minimum) / Math.Max(1, Width - 8));
    }

    /// <summary>
    /// Without this override, arrow, Home and End keys would go to focus navigation and never reach
    /// OnKeyDown.
    /// </summary>
    protected override bool IsInputKey(Keys keys) {
        switch (keys & Keys.KeyCode) {
            case Keys.Left: case Keys.Down: case Keys.Right: case Keys.Up: case Keys.Home: case Keys.End:
                return true;
        }
        return base.IsInputKey(keys);
    }
    protected override void OnKeyDown(KeyEventArgs e) {
        base.OnKeyDown(e);
        switch (e.KeyCode) {
            // Steps past either end are clamped by the setter, so no bounds check is needed here.
            case Keys.Left: case Keys.Down: Value = Value - 1; break;
            case Keys.Right: case Keys.Up: Value = Value + 1; break;
            case Keys.Home: Value = minimum; break;
            case Keys.End: Value = 100; break;
            default: return;
        }
        e.Handled = true;
    }

    protected override void OnPaint(PaintEventArgs e) {
        base.OnPaint(e);
        // This is the inverse of SetFromPosition. With Width 208, minimum 20 and Value 60, x = 4 +
        // 40*200/80 = 104.
        int x = 4 + (Value - minimum) * Math.Max(0, Width - 8) / (100 - minimum);
        int y = Height / 2;
        Color fill = Enabled ? Color.FromArgb(0, 120, 215) : Color.Silver;
        using (var rail = new Pen(Color.FromArgb(153, 153, 153), 2)) e.Graphics.DrawLine(rail, 0, y, Width, y);
        using (var filled = new Pen(fill, 2)) e.Graphics.DrawLine(filled, 0, y, x, y);
        using (var brush = new SolidBrush(fill)) {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // The thumb is an 8×16 rectangle capped above and below by 8-pixel circles, which
            // together form a rounded bar 24 pixels tall centred on the rail.
            e.Graphics.FillRectangle(brush, x - 4, y - 8, 8, 16);
            e.Graphics.FillEllipse(brush, x - 4, y - 12, 8, 8);
            e.Graphics.FillEllipse(brush, x - 4, y + 4, 8, 8);
        }
        if (Focused && ShowFocusCues) ControlPaint.DrawFocusRectangle(e.Graphics, ClientRectangle);
    }
    protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); Invalidate(); }
}
