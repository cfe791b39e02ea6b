/*
 * Draws a CheckBox as a pill-shaped switch: a rounded track, a round knob that sits left when
 * unchecked and right when checked, and an on or off label beside it, all greyed out when the
 * control is disabled.
 */
using System.Drawing;
using System.Windows.Forms;

internal sealed class NetworkToggle : CheckBox
{
    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.Clear(BackColor);
        // Disabled takes priority over checked, so a disabled checked toggle still gets the grey
        // track.
        Color track = !Enabled ? Color.FromArgb(204, 204, 204) : Checked ? Color.FromArgb(0, 120, 212) : Color.FromArgb(76, 76, 76);
        // An enabled, unchecked toggle is filled with the background colour, so only its outline
        // shows.
        using (SolidBrush fill = new SolidBrush(Checked || !Enabled ? track : BackColor))
        using (Pen stroke = new Pen(track))
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.FillEllipse(fill, 1, 4, 16, 16);
            e.Graphics.FillEllipse(fill, 28, 4, 16, 16);
            e.Graphics.FillRectangle(fill, 9, 4, 27, 16);
            e.Graphics.DrawArc(stroke, 1, 4, 16, 16, 90, 180);
            e.Graphics.DrawArc(stroke, 28, 4, 16, 16, 270, 180);
            e.Graphics.DrawLine(stroke, 9, 4, 36, 4);
            e.Graphics.DrawLine(stroke, 9, 20, 36, 20);
            // The knob's x is 31 when checked and 5 when not, keeping it inside the track that
            // spans x 1 to 44.
            e.Graphics.FillEllipse(!Enabled ? Brushes.DarkGray : Checked ? Brushes.White : Brushes.DimGray, Checked ? 31 : 5, 8, 9, 9);
        }
        TextRenderer.DrawText(e.Graphics, Checked ? "开" : "关", Font, new Point(55, 4), Enabled ? ForeColor : SystemColors.GrayText);
        if (Focused && ShowFocusCues) ControlPaint.DrawFocusRectangle(e.Graphics, ClientRectangle);
    }
}
