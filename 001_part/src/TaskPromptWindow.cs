/*
 * Shows a borderless, always-on-top floating panel with an operation question's instructions. It
 * has a header holding the title, a remaining-time label and a collapse toggle, and a bottom bar
 * with answer, folder and return actions. Dragging any header part moves the window through
 * KeepHeaderReachable, and the corner grip resizes it within the current working area. OnLoad
 * sizes and places the window either from a remembered rectangle or centered at the bottom of the
 * paper's screen. ToggleRequirements shrinks the window to its header and back, and ExpandedBounds
 * reports the full size even while collapsed. Callers push time text through UpdateClock and
 * subscribe to ReturnToPaper.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

internal sealed class TaskPromptWindow : ExamWindow {
    /// <summary>
    /// Used for the header panel's height, the collapsed window height and the lowest allowed top
    /// edge while dragging.
    /// </summary>
    private const int HeaderHeight = 43;

    // Keep this much of its 864 px width reachable: the close button and a
    // minimal title segment. Dragging must never park the window entirely.
    private const int VisibleHeaderWidth = 176;
    private static readonly Color PromptBlue = Color.FromArgb(0, 113, 197);
    private static readonly Color PromptGreen = Color.FromArgb(127, 177, 116);
    private static readonly Color PromptGold = Color.FromArgb(220, 155, 40);
    private readonly Label clockLabel;
    private readonly RichTextBox requirements;
    private readonly Panel bar;
    private readonly Button toggle;
    private readonly Rectangle? initialPlacement;
    private readonly Screen paperScreen;
    /// <summary>
    /// Captured at the moment of collapsing; it is read only while collapsed or when expanding
    /// again.
    /// </summary>
    private Size expandedSize;
    private bool collapsed;

    // Display bounds before minimization: unlike Location/Size, this is the
    // window itself.
    internal Rectangle ExpandedBounds {
        // While collapsed, Size is only the header strip (e.g. 864×46), so the saved expandedSize
        // is reported instead.
        get { return new Rectangle(Location, collapsed ? expandedSize : Size); }
    }

    /// <summary>
    /// Raised by the return button. It does nothing when there are no subscribers.
    /// </summary>
    public event Action ReturnToPaper;

    public TaskPromptWindow(string heading, Question question, string time, string path, string instructions,
        Action answer, Action openFolder, Rectangle? placement, Screen paperScreen) {
        Text = "操作题参考";
        FormBorderStyle = FormBorderStyle.None;
        AutoScaleMode = AutoScaleMode.None;
        StartPosition = FormStartPosition.Manual;
        initialPlacement = placement; this.paperScreen = paperScreen;
        ShowInTaskbar = false; TopMost = true; BackColor = PromptBlue; Padding = new Padding(4, 0, 4, 3);
        SetStyle(ControlStyles.ResizeRedraw, true);
        Font = new Font("Microsoft YaHei", 17F, GraphicsUnit.Pixel);
        var header = new Panel { Dock = DockStyle.Top, Height = HeaderHeight, Padding = new Padding(8, 3, 2, 3), BackColor = PromptBlue };
        toggle = ActionButton(header, "缩小窗口", Rectangle.Empty, PromptGreen, 15, () => ToggleRequirements());
        toggle.Dock = DockStyle.Right; toggle.Width = 100;
        // The remaining time appears as soon as reading starts.
        clockLabel = new Label { AccessibleName = "剩余时间", Dock = DockStyle.Right, Width = 86, TextAlign = ContentAlignment.MiddleCenter, ForeColor = White };
        var title = new Label { Dock = DockStyle.Fill, Text = heading, AutoEllipsis = true, TextAlign = ContentAlignment.MiddleLeft, ForeColor = White, Font = new Font(Font, FontStyle.Bold) };
        // Docking follows reverse z-order: the toggle, sent to the back, takes the right edge
        // first, the clock docks to its left, and the title fills what remains.
        header.Controls.Add(clockLabel); header.Controls.Add(title); toggle.SendToBack(); title.BringToFront();
        UpdateClock(time);
        EnableDrag(header); EnableDrag(title); EnableDrag(clockLabel);

        requirements = new RichTextBox {
            AccessibleName = "操作题要求", Dock = DockStyle.Fill, ReadOnly = true, DetectUrls = false,
            BackColor = White, BorderStyle = BorderStyle.None, HideSelection = true,
            ScrollBars = RichTextBoxScrollBars.ForcedVertical,
            Font = new Font("Microsoft YaHei", 19F, GraphicsUnit.Pixel)
        };
        requirements.SelectionColor = Color.Blue;
        // The question folder path is embedded in the blue introductory paragraph. The colour is
        // reset to black before the body text.
        requirements.AppendText("<<答题说明>>\n按“答题”按钮进入答题环境，完成操作后关闭答题程序，当前试题文件夹为“" + path + "”。\n");
        requirements.SelectionColor = Color.Black;
        var rule = new string('-', 65);
        // Empty instructions add nothing. Unless the question is wz2026, steps are numbered from
        // 1, e.g. labels "A","B" become "1、A\n2、B".
        requirements.AppendText(rule + "\n  请在打开的窗口中，进行下列操作，完成所有操作后，请关闭窗口。\n" + rule + "\n"
            + (string.IsNullOrEmpty(instructions) ? "" : instructions + "\n")
            + question.title + (question.wz2026 ? "" :
                "\n\n" + string.Join("\n", question.steps.Select((step, i) => (i + 1) + "、" + step.label))));
        // Moves the caret back to the start so the text shows from the top rather than scrolled to
        // the end.
        requirements.Select(0, 0); requirements.ScrollToCaret();

        bar = new Panel { Dock = DockStyle.Bottom, Height = 35, Padding = new Padding(7, 4, 20, 0) };
        var answerButton = ActionButton(bar, "答题", new Rectangle(8, 4, 101, 30), PromptGold, 15, () => {
            try { answer(); } catch (Exception ex) { MessageBox.Show(this, ex.Message, "答题"); }
        });
        ActionButton(bar, "试题文件夹", new Rectangle(answerButton.Right + 6, 4, 102, 30), PromptGreen, 15, () => {
            try { openFolder(); } catch (Exception ex) { MessageBox.Show(this, ex.Message, "试题文件夹"); }
        });
        var returnButton = ActionButton(bar, "返回主窗口", Rectangle.Empty, PromptGold, 15, () => { if (ReturnToPaper != null) ReturnToPaper(); });
        returnButton.Width = 102;
        returnButton.Dock = DockStyle.Right;
        var grip = new Label { Dock = DockStyle.Right, Width = 16, Text = "⠿", ForeColor = Ink, Cursor = Cursors.SizeNWSE, TextAlign = ContentAlignment.BottomRight };
        bar.Controls.Add(grip);
        grip.SendToBack();
        // Leave the resize grip unconstrained so it never overlaps the actions.
        bar.Padding = new Padding(0, 3, 0, 0);

        // Shared by the grip handlers' closures. They hold the cursor position and window size
        // when the drag began.
        Point resizeOrigin = Point.Empty;
        Size resizeInitial = Size.Empty;
        grip.MouseDown += delegate(object o, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) { resizeOrigin = Cursor.Position; resizeInitial = Size; grip.Capture = true; }
        };
        grip.MouseMove += delegate(object o, MouseEventArgs e) {
            // Checking the live button state stops resizing if the release happened outside the
            // grip.
            if (grip.Capture && Control.MouseButtons == MouseButtons.Left) {
                var area = Screen.FromControl(this).WorkingArea;
                // The minimum is 480×165, shrunk to the working area when that is smaller.
                int minimumWidth = Math.Min(480, area.Width), minimumHeight = Math.Min(165, area.Height);
                // Each side grows with the cursor delta but is capped at the distance to the
                // working area's edge, never below the minimum. For example, with an initial width
                // of 600, a drag of +100, Left 1500 and area.Right 1920, the cap is max(480, 420)
                // = 480, so the width becomes 480.
                Size = new Size(
                    Math.Min(Math.Max(minimumWidth, area.Right - Left), Math.Max(minimumWidth, resizeInitial.Width + Cursor.Position.X - resizeOrigin.X)),
                    Math.Min(Math.Max(minimumHeight, area.Bottom - Top), Math.Max(minimumHeight, resizeInitial.Height + Cursor.Position.Y - resizeOrigin.Y)));
            }
        };
        grip.MouseUp += delegate { grip.Capture = false; };
        Controls.Add(requirements); Controls.Add(header); Controls.Add(bar); ActiveControl = toggle;
    }

    private void EnableDrag(Control handle) {
        // Each handle has its own grab offset, captured by its handlers.
        handle.Cursor = Cursors.SizeAll; Point offset = Point.Empty;
        handle.MouseDown += delegate(object sender, MouseEventArgs e) {
            if (e.Button != MouseButtons.Left) return;
            Point point = handle.PointToScreen(e.Location);
            // Remembers where inside the window the press happened, so the window keeps that
            // offset under the cursor instead of jumping.
            offset = new Point(point.X - Left, point.Y - Top); handle.Capture = true;
        };
        handle.MouseMove += delegate(object sender, MouseEventArgs e) {
            if (!handle.Capture) return;
            Point point = handle.PointToScreen(e.Location), requested = new Point(point.X - offset.X, point.Y - offset.Y);
            // Clamps against the screen under the cursor, so the window can move across monitors.
            Location = KeepHeaderReachable(requested, Screen.FromPoint(point).WorkingArea);
        };
        handle.MouseUp += delegate(object sender, MouseEventArgs e) { if (e.Button == MouseButtons.Left) handle.Capture = false; };
    }

    private Point KeepHeaderReachable(Point requested, Rectangle area) {
        // The strip that must stay on screen is 176 px, or less if the window or working area is
        // narrower.
        int minimumX = Math.Min(VisibleHeaderWidth, Math.Min(Width, area.Width));
        // For an area spanning 0..1920 and Width 864, x is kept within [-688, 1744], so at least
        // 176 px always overlaps the area.
        int x = Math.Max(area.Left + minimumX - Width, Math.Min(area.Right - minimumX, requested.X));
        // The top edge stays inside the area and at least one header height above its bottom.
        int y = Math.Max(area.Top, Math.Min(area.Bottom - HeaderHeight, requested.Y));
        return new Point(x, y);
    }

    /// <summary>
    /// Showing the panel leaves focus with the paper window.
    /// </summary>
    protected override bool ShowWithoutActivation { get { return true; } }
    protected override void OnLoad(EventArgs e) {
        base.OnLoad(e);
        // Without a remembered placement, the owner's screen is used, falling back to paperScreen.
        // Otherwise the screen containing the remembered rectangle is used.
        var area = initialPlacement == null ? (Owner == null ? paperScreen : Screen.FromControl(Owner)).WorkingArea : Screen.FromRectangle(initialPlacement.Value).WorkingArea;
        Size requested = initialPlacement == null ? new Size(864, 348) : initialPlacement.Value.Size;
        // Never larger than the working area in either direction.
        Size = new Size(Math.Min(requested.Width, area.Width), Math.Min(requested.Height, area.Height));
        // Match the native task tooltip: centered over the paper, sitting at its
        // bottom; the remembered window instead restores device coordinates.
        Location = initialPlacement == null
            ? new Point(area.Left + (area.Width - Width) / 2, area.Bottom - Height)
            : KeepHeaderReachable(initialPlacement.Value.Location, area);
    }
    public void UpdateClock(string time) { clockLabel.Text = time; }

    private void ToggleRequirements() {
        // The size is captured only when collapsing, so expanding restores the size held before
        // the last collapse.
        if (!collapsed) expandedSize = Size;
        collapsed = !collapsed;
        // Without freezing AutoSize arithmetic, intermediate layout passes can
        // grow the header by two pixels on every toggle and then request scrolling.
        SuspendLayout();
        try {
            requirements.Visible = bar.Visible = !collapsed;
            toggle.Text = collapsed ? "放大窗口" : "缩小窗口";
            // Remember the floating panel's enlarged size independently of the
            // paper window; restoring it must not resize or rescale the paper.
            Size = collapsed ? new Size(expandedSize.Width, HeaderHeight + Padding.Vertical) : expandedSize;
        } finally { ResumeLayout(true); }
        // Repaints immediately so stale areas from the size change are not left on screen.
        Refresh();
    }
}
