/*
 * Serves as the base form for the exam windows. It holds one shared colour palette and an
 * application icon that is loaded once from an embedded resource. It also has helpers that build
 * labels and flat buttons and add them to an owner control, and a helper that places a child form
 * exactly over its parent.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
internal class ExamWindow : Form {
    /// <summary>
    /// Returns null when the embedded resource is missing. The icon is cloned because both the
    /// stream and the temporary Icon are disposed when their using blocks end.
    /// </summary>
    private static Icon LoadClientIcon() {
        using (var stream = typeof(ExamWindow).Assembly.GetManifestResourceStream("AppLogo.ico")) {
            if (stream == null) return null;
            using (var icon = new Icon(stream, SystemInformation.IconSize)) {
                return (Icon)icon.Clone();
            }
        }
    }
    protected static readonly Color Navy = Color.FromArgb(7, 85, 140),
        Accent = Color.FromArgb(20, 101, 168), Ink = Color.FromArgb(28, 44, 62),
        Muted = Color.FromArgb(77, 96, 117), Canvas = Color.FromArgb(21, 117, 176),
        Surface = Color.FromArgb(237, 245, 255), Line = Color.FromArgb(177, 199, 221),
        LightText = Color.FromArgb(222, 232, 246), White = Color.White,
        Gold = Color.FromArgb(240, 180, 65), Green = Color.FromArgb(50, 115, 79),
        Red = Color.FromArgb(185, 56, 64);
    /// <summary>
    /// Static, so the icon is loaded once for the type. The constructor assigns it only when it is
    /// non-null; otherwise a form keeps the default icon.
    /// </summary>
    private static readonly Icon ClientIcon = LoadClientIcon();
    protected ExamWindow() {
        if (ClientIcon != null) Icon = ClientIcon;
    }
    /// <summary>
    /// The font size is given in pixels, not points. The label is added to the owner before it is
    /// returned, so callers only need it for later changes.
    /// </summary>
    protected static Label Caption(Control owner, string text, int x, int y, int w, int h, int pixels, Color color) {
        var label = new ExamLabel { Text = text, ForeColor = color, BackColor = Color.Transparent,
            Font = new Font("Microsoft YaHei", pixels, GraphicsUnit.Pixel),
            TextAlign = ContentAlignment.MiddleLeft,
            Bounds = new Rectangle(x, y, w, h) };
        owner.Controls.Add(label);
        return label;
    }
    protected static Button ActionButton(Control owner, string caption, Rectangle bounds,
            Color color, int pixels, Action action, Color? foreground = null) {
        var button = new Button { Text = caption, Bounds = bounds, FlatStyle = FlatStyle.Flat,
            BackColor = color, ForeColor = foreground ?? White, UseVisualStyleBackColor = false,
            Cursor = Cursors.Hand, Font = new Font("Microsoft YaHei", pixels, GraphicsUnit.Pixel) };
        // Only buttons with a White or Surface background get a 1-pixel border in the Line colour,
        // so they stay visible on light backgrounds. Coloured buttons have no border.
        button.FlatAppearance.BorderSize = color == White || color == Surface ? 1 : 0;
        button.FlatAppearance.BorderColor = Line;
        button.Click += delegate(object sender, EventArgs e) { action(); };
        owner.Controls.Add(button);
        return button;
    }
    /// <summary>
    /// Manual start position is needed; otherwise the form's start position logic would replace the
    /// copied Bounds when the child is shown. Maximized state is copied after the bounds, so
    /// restoring the child returns it to the parent's rectangle.
    /// </summary>
    protected static void MatchWindow(Form child, Form parent) {
        child.StartPosition = FormStartPosition.Manual;
        child.Bounds = parent.Bounds;
        if (parent.WindowState == FormWindowState.Maximized)
            child.WindowState = FormWindowState.Maximized;
    }
}
