/*
 * Builds a blue full-window editor for a dial-up connection, the row buttons and vector icons used
 * to list dial-up entries, and the content of several update-and-security side pages. The dial
 * editor seeds its inputs from ReadQualemexSetting and writes them back in one
 * SaveQualemexSettings call before running the caller's close action. RemoveDialConnection clears
 * the same dial keys after a confirmation dialog. The side pages keep their state in
 * UpdateSettings through Setting and Set: radio groups write as soon as a button becomes checked,
 * while developer option groups write only when their Apply button is clicked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal sealed partial class WindowsTaskWindow : Form
{
    /// <summary>
    /// Lays fields out top to bottom at fixed offsets about 84 pixels apart, because each caption
    /// takes 22 pixels above a 32-pixel frame. Save stores the five edited values and then closes.
    /// Cancel calls close directly, so nothing is written.
    /// </summary>
    private void ShowDialConnectionEditor(Panel body, string name, Action close)
    {
        // A height of 651 leaves room for the buttons placed at 605, which are 32 pixels tall and
        // end at 637.
        Panel fields = BlueNetworkEditor(body, 651);
        BlueDialogText(fields, "编辑拨号连接", 0, 8, 18f);
        TextBox connection = BlueNetworkInput(fields, "连接名称", name, 58);
        TextBox host = BlueNetworkInput(fields, "服务器名称或地址", ReadQualemexSetting("dialHost"), 143);
        // The two fixed choices are disabled single-item lists and are not part of the saved
        // dictionary.
        DialEditorFixedChoice(fields, "VPN 类型", "自动", 226);
        DialEditorFixedChoice(fields, "登录信息的类型", "用户名和密码", 313);
        TextBox user = BlueNetworkInput(fields, "用户名(可选)", ReadQualemexSetting("dialUser"), 397);
        TextBox password = BlueNetworkInput(fields, "密码(可选)", ReadQualemexSetting("dialPass"), 481, true);
        // The box starts checked only when the stored value is exactly "开"; a missing or different
        // value leaves it unchecked.
        CheckBox remember = BlueNetworkRemember(fields, 565, ReadQualemexSetting("dialRemember") == "开");
        AddBlueNetworkEditorButtons(fields, 605, () =>
        {
            // dialName is taken from the edited text box, so it differs from the name argument
            // only when the user has changed it.
            SaveQualemexSettings(new Dictionary<string, string>
            {
                { "dialName", connection.Text },
                { "dialHost", host.Text },
                { "dialUser", user.Text },
                { "dialPass", password.Text },
                { "dialRemember", remember.Checked ? "开" : "关" }
            });
            // close runs only after the save has finished, so the settings are written before the
            // editor goes away.
            close();
        }, close);
    }

    /// <summary>
    /// Colours the body blue, fills it with a scroll panel, and places a 624-pixel-wide content
    /// panel inside it. The caller adds its fields to the returned panel.
    /// </summary>
    private Panel BlueNetworkEditor(Panel body, int height)
    {
        body.BackColor = Color.FromArgb(0, 101, 173);
        QualemexScrollPanel scroll = new QualemexScrollPanel { Dock = DockStyle.Fill, BackColor = body.BackColor };
        Panel fields = new Panel { Size = new Size(624, height), BackColor = body.BackColor };
        body.Controls.Add(scroll);
        scroll.Controls.Add(fields);
        // Centres the content horizontally. For example, a client width of 1000 gives Left = (1000
        // - 624) / 2 = 188. Any width below 624 clamps Left to 0, so the left edge stays visible.
        Action align = () => fields.Left = Math.Max(0, (scroll.ClientSize.Width - fields.Width) / 2);
        scroll.SizeChanged += (sender, e) => align();
        // Aligns once immediately, because SizeChanged only fires on later resizes.
        align();
        return fields;
    }

    /// <summary>
    /// The Paint handler draws over the whole standard check box. It clears to the parent's colour,
    /// draws a white 16x16 box with a tick when checked, and draws the text from x = 26. The
    /// CheckBox still owns the checked state, and each repaint reads it.
    /// </summary>
    private CheckBox BlueNetworkRemember(Control fields, int top, bool initial)
    {
        CheckBox remember = new CheckBox
        {
            Text = "记住我的登录信息",
            AccessibleName = "记住我的登录信息",
            Bounds = new Rectangle(0, top, 339, 24),
            ForeColor = Color.White,
            Checked = initial
        };
        remember.Paint += (sender, e) =>
        {
            e.Graphics.Clear(fields.BackColor);
            Rectangle box = new Rectangle(1, 4, 16, 16);
            using (Pen pen = new Pen(Color.White, 2f))
                e.Graphics.DrawRectangle(pen, box);
            if (remember.Checked)
                TextRenderer.DrawText(e.Graphics, "✓", Font, box, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            TextRenderer.DrawText(e.Graphics, remember.Text, Font, new Rectangle(26, 0, remember.Width - 26, remember.Height), Color.White, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
        };
        fields.Controls.Add(remember);
        return remember;
    }

    /// <summary>
    /// The two 90-pixel buttons sit at x = 423 and x = 534, so Cancel's right edge lands at 624,
    /// the width of the editor's content panel. Save runs apply and Cancel runs close.
    /// </summary>
    private void AddBlueNetworkEditorButtons(Control fields, int top, Action apply, Action close)
    {
        Button save = ButtonAt(fields, "保存", new Rectangle(423, top, 90, 32), WindowsBlue, Color.White, apply);
        Button cancel = ButtonAt(fields, "取消", new Rectangle(534, top, 90, 32), WindowsBlue, Color.White, close);
        save.TextAlign = cancel.TextAlign = ContentAlignment.MiddleCenter;
        save.Padding = cancel.Padding = Padding.Empty;
    }

    /// <summary>
    /// Draws a caption and, 22 pixels below it, a white 32-pixel frame holding a borderless text
    /// box plus a clear button. With the default width of 340, the text box spans 296 pixels from x
    /// = 8, and the button occupies x = 307 to 337 inside the frame.
    /// </summary>
    private TextBox BlueNetworkInput(Control parent, string title, string value, int top, bool password = false, int width = 340, int left = 0, Color? captionColor = null)
    {
        Label heading = BlueDialogText(parent, title, left, top, 10f);
        heading.ForeColor = captionColor ?? Color.White;
        // The frame's handlers capture this variable rather than a value, so they use the text box
        // once it is assigned below.
        TextBox input = null;
        Button clear = null;
        Panel frame = new Panel { Bounds = new Rectangle(left, top + 22, width, 32), BackColor = Color.White };
        frame.EnabledChanged += (sender, e) =>
        {
            // A disabled frame turns grey, and the text box copies the colour so the two stay the
            // same shade.
            frame.BackColor = frame.Enabled ? Color.White : Color.FromArgb(204, 204, 204);
            input.BackColor = frame.BackColor;
        };
        frame.Paint += (sender, e) =>
        {
            // The 2-pixel border is WindowsBlue while the text box has focus and grey otherwise.
            // The focus handlers below invalidate the frame so this colour updates.
            using (Pen pen = new Pen(input.Focused ? WindowsBlue : Color.FromArgb(122, 122, 122), 2f))
                e.Graphics.DrawRectangle(pen, 1, 1, width - 2, 30);
        };
        parent.Controls.Add(frame);
        input = new TextBox
        {
            Bounds = new Rectangle(8, 6, width - 44, 24),
            BorderStyle = BorderStyle.None,
            BackColor = Color.White,
            Text = value ?? "",
            AccessibleName = title,
            PasswordChar = password ? '*' : '\0'
        };
        frame.Controls.Add(input);
        input.GotFocus += (sender, e) => frame.Invalidate();
        input.LostFocus += (sender, e) => frame.Invalidate();
        // Clicking clear empties the text and returns focus to the box.
        clear = ButtonAt(frame, "×", new Rectangle(width - 33, 2, 30, 28), Color.White, Color.DimGray, () =>
        {
            input.Clear();
            input.Focus();
        });
        clear.AccessibleName = "清空" + title;
        clear.TextAlign = ContentAlignment.MiddleCenter;
        clear.Padding = Padding.Empty;
        // The clear button appears only when there is text. The initial state is set here, and the
        // TextChanged handler keeps it in step afterwards.
        clear.Visible = input.Text.Length > 0;
        input.TextChanged += (sender, e) => clear.Visible = input.Text.Length > 0;
        return input;
    }

    /// <summary>
    /// Shows a captioned, disabled list that holds a single preselected value. The value is for
    /// display only: the method returns nothing, so the caller cannot read or save it.
    /// </summary>
    private void DialEditorFixedChoice(Control parent, string title, string value, int top)
    {
        BlueDialogText(parent, title, 0, top, 10f);
        QualemexDateComboBox choice = new QualemexDateComboBox(true, false)
        {
            Bounds = new Rectangle(0, top + 22, 340, 32),
            ClosedSelectionHeight = 24,
            AccessibleName = title,
            Enabled = false
        };
        choice.Items.Add(value);
        choice.SelectedIndex = 0;
        parent.Controls.Add(choice);
    }

    /// <summary>
    /// Asks for confirmation and returns false without touching settings unless the dialog ends
    /// with OK. On OK it blanks all nine dial-related keys and returns true.
    /// </summary>
    private bool RemoveDialConnection()
    {
        using (Form dialog = BlueSettingsDialog("提示", new Size(695, 148)))
        {
            BlueDialogText(dialog, "是否确定要删除此设备？", 18, 20, 18f);
            BlueDialogText(dialog, "如果删除此拨号连接，则需再次进行设置才能重新连接。", 18, 58, 11f);
            AddBlueDialogButtons(dialog, "确定", () => dialog.DialogResult = DialogResult.OK);
            // Focus starts on the dialog's cancel button, so pressing Enter does not confirm the
            // deletion.
            dialog.ActiveControl = (Control)dialog.CancelButton;
            if (dialog.ShowDialog(this) != DialogResult.OK) return false;
        }
        // The dialog has already been disposed by the using block when the settings are cleared.
        SaveQualemexSettings(new Dictionary<string, string>
        {
            { "dialConnect", "" },
            { "dialMode", "" },
            { "dialUser", "" },
            { "dialPass", "" },
            { "dialName", "" },
            { "dialHost", "" },
            { "dialReveal", "" },
            { "dialRemember", "" },
            { "dialShow", "" }
        });
        return true;
    }

    /// <summary>
    /// Places a 12-point dark-blue heading at (34, 57), building a new Font from the form's font
    /// family.
    /// </summary>
    private void DialHeading(Control parent, string text)
    {
        Label heading = TextAt(parent, text, 34, 57);
        heading.Font = new Font(Font.FontFamily, 12f);
        heading.ForeColor = Color.FromArgb(0, 74, 151);
    }

    /// <summary>
    /// Creates an empty-text button and paints a 32-pixel icon plus one or two lines of text on it.
    /// A null next becomes a no-op action, so ButtonAt always receives one. When bounds is given it
    /// replaces the default 530x60 rectangle at y.
    /// </summary>
    private Button DialRow(Panel parent, string title, string detail, string symbol, int y, Action next, Rectangle? bounds = null)
    {
        Button row = ButtonAt(parent, "", bounds ?? new Rectangle(0, y, 530, 60), Color.White, Color.Black, next ?? new Action(() => { }));
        row.AccessibleName = title;
        row.FlatAppearance.MouseOverBackColor = Color.FromArgb(229, 229, 229);
        row.Paint += (sender, e) =>
        {
            DrawDialIcon(e.Graphics, symbol, 14, 14, 32);
            // With no detail, the title sits at y = 20, roughly centred in a 60-pixel row. With a
            // detail, the title moves to y = 10 and the detail goes at y = 32.
            TextRenderer.DrawText(e.Graphics, title, Font, new Point(58, detail == null ? 20 : 10), Color.Black);
            if (detail != null)
                TextRenderer.DrawText(e.Graphics, detail, Font, new Point(58, 32), Color.DimGray);
        };
        return row;
    }

    /// <summary>
    /// Icons are drawn on a 32-unit grid that is translated to (x, y) and scaled by size / 32. For
    /// example, size 32 draws 1:1, and size 16 halves every coordinate. Save and Restore hand the
    /// caller's transform, smoothing and clip back unchanged. Any symbol other than the four named
    /// ones draws the computer in the final branch.
    /// </summary>
    private static void DrawDialIcon(Graphics graphics, string symbol, int x, int y, int size)
    {
        GraphicsState state = graphics.Save();
        graphics.TranslateTransform(x, y);
        graphics.ScaleTransform(size / 32f, size / 32f);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        if (symbol == "internet" || symbol == "world")
        {
            // "internet" uses a smaller globe shifted right to x = 7..31, which leaves room for
            // the arrow on the left. "world" fills almost the whole 32-unit square.
            Rectangle globe = symbol == "internet" ? new Rectangle(7, 2, 24, 24) : new Rectangle(1, 1, 30, 30);
            using (GraphicsPath outline = new GraphicsPath())
            {
                outline.AddEllipse(globe);
                using (PathGradientBrush sea = new PathGradientBrush(outline))
                {
                    // Putting the light centre one third of the way in shades the globe so it
                    // looks lit from the upper left.
                    sea.CenterPoint = new PointF(globe.Left + globe.Width / 3f, globe.Top + globe.Height / 3f);
                    sea.CenterColor = Color.LightSkyBlue;
                    sea.SurroundColors = new[] { Color.MidnightBlue };
                    graphics.FillPath(sea, outline);
                }
                // Clipping to the ellipse keeps the two land shapes inside the globe. ResetClip
                // removes the clip before the later shapes are drawn.
                graphics.SetClip(outline);
                graphics.FillPolygon(Brushes.YellowGreen, new[]
                {
                    new Point(globe.Left + 4, 7), new Point(globe.Left + 10, 3), new Point(globe.Left + 16, 7),
                    new Point(globe.Left + 12, 12), new Point(globe.Left + 8, 15)
                });
                graphics.FillPolygon(Brushes.SeaGreen, new[]
                {
                    new Point(globe.Left + 9, 15), new Point(globe.Left + 17, 18), new Point(globe.Left + 20, 24),
                    new Point(globe.Left + 13, 29), new Point(globe.Left + 10, 22)
                });
                graphics.ResetClip();
            }
        }
        else if (symbol == "modem")
        {
            Point[] housing =
            {
                new Point(3, 17), new Point(22, 10), new Point(30, 14),
                new Point(30, 20), new Point(12, 25), new Point(3, 22)
            };
            graphics.FillPolygon(Brushes.Silver, housing);
            graphics.DrawPolygon(Pens.Gray, housing);
            graphics.DrawLine(Pens.SteelBlue, 6, 20, 14, 22);
        }
        else if (symbol == "office")
        {
            graphics.FillRectangle(Brushes.SteelBlue, 3, 5, 15, 23);
            graphics.FillRectangle(Brushes.LightSteelBlue, 18, 10, 10, 18);
            // Draws a 5-by-3 grid of 2-unit windows, 4 units apart, on the taller block.
            for (int row = 0; row < 5; row++)
                for (int column = 0; column < 3; column++)
                    graphics.FillRectangle(Brushes.LightBlue, 5 + column * 4, 7 + row * 4, 2, 2);
        }
        else
        {
            graphics.FillRectangle(Brushes.SlateGray, 1, 8, 7, 18);
            graphics.FillRectangle(Brushes.Silver, 8, 3, 23, 20);
            using (LinearGradientBrush screen = new LinearGradientBrush(new Rectangle(10, 5, 19, 16), Color.Navy, Color.LightSkyBlue, 0f))
                graphics.FillRectangle(screen, 10, 5, 19, 16);
            graphics.FillRectangle(Brushes.Gray, 17, 23, 5, 5);
            graphics.FillEllipse(Brushes.Silver, 12, 27, 16, 4);
        }
        // The arrow is drawn after the globe so it overlaps the globe's left edge.
        if (symbol == "internet")
        {
            graphics.FillPolygon(Brushes.Orange, new[]
            {
                new Point(0, 12), new Point(6, 12), new Point(6, 9), new Point(13, 15),
                new Point(6, 21), new Point(6, 18), new Point(0, 18)
            });
        }
        graphics.Restore(state);
    }

    /// <summary>
    /// Places a 75x23 classic-style button that runs action when clicked.
    /// </summary>
    private static Button DialClassicButton(Panel parent, string title, int x, int y, Action action)
    {
        PracticeMailbox.ClassicMailButton button = new PracticeMailbox.ClassicMailButton { Text = title, Bounds = new Rectangle(x, y, 75, 23) };
        button.Click += (sender, e) => action();
        parent.Controls.Add(button);
        return button;
    }

    private TextBox DialInput(Panel parent, string label, string accessible, string value, int y)
    {
        // The caption is offset 6 pixels down so it lines up with the 28-pixel box at x = 203.
        DisplayCaption(parent, label, 35, y + 6, false, 0, false);
        TextBox input = new TextBox
        {
            AccessibleName = accessible,
            BorderStyle = BorderStyle.FixedSingle,
            Location = new Point(203, y),
            Size = new Size(234, 28),
            AutoSize = false,
            Text = value
        };
        parent.Controls.Add(input);
        return input;
    }

    private static CheckBox DialCheck(Panel parent, string text, string accessible, int x, int y, bool initial)
    {
        CheckBox check = new CheckBox { Text = text, AccessibleName = accessible, Bounds = new Rectangle(x, y, 342, 28), Checked = initial };
        parent.Controls.Add(check);
        return check;
    }

    /// <summary>
    /// Adds a side panel at (750, 76) with a help link, plus a feedback link on every page except
    /// "传递优化", then fills the page according to name. A name with no matching case leaves only the
    /// side panel.
    /// </summary>
    private void ShowQualemexUpdateSidePage(Panel page, string name)
    {
        Panel side = new Panel { Location = new Point(750, 76), Size = new Size(220, 155), BackColor = Color.White };
        page.Controls.Add(side);
        TextAt(side, "有疑问？", 0, 0);
        QualemexSideLink(side, "获取帮助", 24, 0);
        if (name != "传递优化")
        {
            TextAt(side, "让 Windows 变得更好", 0, 94);
            QualemexSideLink(side, "提供反馈", 118, 0);
        }
        switch (name)
        {
            case "传递优化":
                ShowQualemexDelivery(page);
                break;
            case "备份":
                ShowQualemexBackup(page);
                break;
            case "疑难解答":
                ShowQualemexTroubleshooting(page);
                break;
            case "恢复":
                ShowQualemexRecovery(page);
                break;
            case "激活":
                QualemexSideHeading(page, "Windows", 76);
                TextAt(page, "版本       Windows 10 教育版", 20, 119);
                TextAt(page, "激活       已经通过使用你所在组织的激活服务激活 Windows", 20, 145);
                QualemexSideHeading(page, "更新产品密钥", 204);
                QualemexSideText(page, "若要在此设备上使用其他产品密钥，请选择“更改产品密钥”。", 250, false, 20);
                QualemexSideLink(page, "更改产品密钥", 297, 20);
                break;
            case "查找我的设备":
                QualemexSideText(page, "在你认为设备丢失时跟踪设备。即使设备没有丢失，“查找我的设备”也能定期在地图上跟踪你的设备位置以帮助你进行记录。", 82, false, 20);
                TextAt(page, "查找我的设备:关", 20, 145);
                // The change button is disabled right after it is created, so this page only shows
                // its state.
                QualemexSideButton(page, "更改", 169, 88).Enabled = false;
                QualemexSideLink(page, "使用 Microsoft 帐户登录以使用或更改“查找我的设备”", 230, 20);
                QualemexSideText(page, "你的设备的位置设置已关闭，因此无法跟踪此设备。", 273, false, 20);
                QualemexSideLink(page, "打开位置设置", 315, 20);
                QualemexSideLink(page, "了解更多信息", 442, 20);
                QualemexSideLink(page, "隐私声明", 481, 20);
                break;
            case "开发者选项":
                ShowQualemexDeveloper(page);
                break;
            case "Windows 预览体验计划":
                QualemexSideText(page, "加入 Windows 预览体验计划以获取 Windows 10 的预览版，并提供反馈以帮助改进 Windows。", 76, false, 20);
                QualemexSideButton(page, "检查更新", 122, 88);
                break;
        }
    }

    /// <summary>
    /// The toggle always starts on, whatever was saved before, and the sources panel is enabled or
    /// disabled to follow it. The radio choice is read from UpdateSettings and defaults to the
    /// first label. If the stored value matches neither label, no button starts checked.
    /// </summary>
    private void ShowQualemexDelivery(Panel page)
    {
        QualemexSideText(page, "传递优化能够快速、可靠地提供 Windows 和 Microsoft Store 应用更新以及其他 Microsoft 产品。", 79, false, 20);
        QualemexSideHeading(page, "允许从其他电脑下载", 159);
        QualemexSideText(page, "如果你的 Internet 连接不稳定，或者你要更新多个设备，请允许从其他电脑下载，帮助加快此过程。", 204, false, 20);
        QualemexSideText(page, "如果启用了此项，你的电脑可能会将以前下载的部分 Windows 更新和应用发送到连接本地网络或 Internet 的电脑。使用按流量计费的网络时，你的电脑不会将内容上传到已连接 Internet 的其他电脑。", 260, false, 20);
        QualemexSideLink(page, "了解详细信息", 321, 20);
        TextAt(page, "允许从其他电脑下载", 20, 361);
        var toggle = QualemexSideToggle(page, "允许从其他电脑下载", 386, true);
        Panel sources = new Panel { Bounds = new Rectangle(20, 423, 460, 87), Enabled = toggle.Checked };
        page.Controls.Add(sources);
        string[] labels = { "我本地网络上的电脑", "我本地网络上的电脑和 Internet 上的电脑" };
        string chosen = Setting(UpdateSettings, "传递优化下载来源", labels[0]);
        for (int i = 0; i < labels.Length; i++)
        {
            // label and source are declared inside the loop, so each handler captures its own
            // pair.
            string label = labels[i];
            RadioButton source = new RadioButton { Text = label, AutoSize = true, Checked = label == chosen, Location = new Point(0, i * 48) };
            source.CheckedChanged += (sender, e) =>
            {
                // Switching buttons raises CheckedChanged on both of them, so only the one that
                // becomes checked writes its label.
                if (source.Checked) Set(UpdateSettings, "传递优化下载来源", label);
            };
            sources.Controls.Add(source);
        }
        toggle.CheckedChanged += (sender, e) => sources.Enabled = toggle.Checked;
        QualemexSideLink(page, "高级选项", 545, 20);
        QualemexSideLink(page, "活动监视器", 583, 20);
    }

    /// <summary>
    /// The add-drive row has a no-op action. Its extra Paint handler draws a grey 38-pixel tile
    /// with a plus glyph on top of the row, creating and disposing the glyph font on every paint.
    /// </summary>
    private void ShowQualemexBackup(Panel page)
    {
        QualemexSideHeading(page, "使用文件历史记录进行备份", 78);
        QualemexSideText(page, "将你的文件备份到其他驱动器，这样当原始文件丢失、受损或者被删除时，就可以还原它们。", 111, true, 20);
        Button addDrive = QualemexLauncherRow(page, "添加驱动器", null, "\uE710", new Rectangle(20, 156, 400, 55), Color.White, Color.Black, () => { }, -1);
        addDrive.Paint += (sender, e) =>
        {
            using (SolidBrush tile = new SolidBrush(Color.FromArgb(204, 204, 204)))
                e.Graphics.FillRectangle(tile, 11, 8, 38, 38);
            using (Font glyph = new Font("Segoe MDL2 Assets", 12f))
                TextRenderer.DrawText(e.Graphics, "\uE710", glyph, new Rectangle(11, 8, 38, 38), Color.Black, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        };
        QualemexSideLink(page, "更多选项", 218, 20);
        QualemexSideHeading(page, "正在查找较旧的备份？", 263);
        QualemexSideText(page, "如果你使用 Windows 7 备份和还原工具创建了备份，则在 Windows 10 中仍可使用该工具。", 301, true, 20);
        QualemexSideLink(page, "转到“备份和还原”(Windows 7)", 338, 20);
    }

    /// <summary>
    /// Builds an accordion of four troubleshooter rows in which at most one row is open at a time.
    /// The parallel arrays labels, details and icons must stay the same length, because a single
    /// index reads all three.
    /// </summary>
    private void ShowQualemexTroubleshooting(Panel page)
    {
        QualemexSideText(page, "如果设备上的某些功能没有正常工作，那么运行疑难解答可能会帮助你查找和解决此问题。", 78, false, 20);
        QualemexSideHeading(page, "推荐的疑难解答", 159);
        QualemexSideText(page, "Microsoft 会自动解决设备上的某些关键问题，使其保持平稳运行。如果有其他建议，我们将在下面显示这些建议。我们认为这将改善你的体验。如果运行建议的疑难解答，并且问题再次出现，那么我们会自动尝试为你重新解决此问题。", 204, false, 20);
        QualemexSideLink(page, "了解更多信息", 265, 127);
        TextAt(page, "你需要连接到 Internet 才能查看建议。", 20, 302).ForeColor = Color.FromArgb(209, 52, 56);
        TextAt(page, "当前没有适合你的建议。", 20, 328);
        TextAt(page, "上次检查时间:从未", 20, 352);
        QualemexSideLink(page, "查看历史记录", 402, 20);
        QualemexSideLink(page, "建议的疑难解答设置", 440, 20);
        QualemexSideHeading(page, "启动并运行", 488);
        string[] labels = { "Internet 连接", "Windows 更新", "打印机", "播放音频" };
        string[] details =
        {
            "查找并解决连接到 Internet 或网站的问题。",
            "查找并解决更新 Windows 的问题。",
            "查找并解决打印问题。",
            "查找并解决播放声音的问题。"
        };
        string[] icons = { "\uE774", "\uE895", "\uE749", "\uE767" };
        Panel list = new Panel { Bounds = new Rectangle(20, 524, 500, 300) };
        page.Controls.Add(list);
        // render is declared first so the click lambdas inside it can call it again.
        Action<int> render = null;
        // Rebuilds the whole list for the given expanded index, where -1 means every row is
        // closed. For example, with render(2), rows 0 and 1 are 55 pixels tall at tops 0 and 55,
        // row 2 is 90 pixels at 110, and row 3 starts at 200, for a total of 255 within the
        // 300-pixel list.
        render = expanded =>
        {
            Clear(list);
            int top = 0;
            for (int i = 0; i < labels.Length; i++)
            {
                int index = i;
                bool open = index == expanded;
                int height = open ? 90 : 55;
                // Clicking the open row calls render(-1) to close it. Clicking any other row opens
                // that row, which closes the previous one.
                QualemexLauncherRow(list, labels[i], open ? details[i] : null, icons[i], new Rectangle(0, top, 460, height), Color.White, Color.Black, () => render(open ? -1 : index), -1);
                top += height;
            }
        };
        render(-1);
    }

    /// <summary>
    /// Lays out static recovery text. The Start and restart buttons are created without click
    /// handlers here.
    /// </summary>
    private void ShowQualemexRecovery(Panel page)
    {
        QualemexSideHeading(page, "重置此电脑", 78);
        QualemexSideText(page, "如果电脑未正常运行，重置电脑可能会解决问题。重置时，可以选择保留个人文件或删除个人文件，然后重新安装 Windows。", 123, false, 20);
        QualemexSideButton(page, "开始", 165, 88);
        QualemexSideHeading(page, "高级启动", 249);
        QualemexSideText(page, "通过设备或磁盘(如 U 盘或 DVD)启动、更改 Windows 启动设置，或者从系统映像还原 Windows。这将重新启动电脑。", 293, false, 20);
        QualemexSideButton(page, "立即重新启动", 335, 110);
        QualemexSideHeading(page, "更多恢复选项", 414);
        QualemexSideLink(page, "了解如何进行 Windows 的全新安装以便开始全新的体验", 460, 20);
    }

    /// <summary>
    /// The development mode is a radio group saved under "开发人员功能", with each description placed 27
    /// pixels below its button. The two toggles start off and are not stored by this method.
    /// </summary>
    private void ShowQualemexDeveloper(Panel page)
    {
        QualemexSideHeading(page, "使用开发人员功能", 78);
        QualemexSideText(page, "这些设置只用于开发。", 125, false, 20);
        QualemexSideLink(page, "了解更多信息", 149, 20);
        string[] labels = { "Microsoft Store 应用", "旁加载应用", "开发人员模式" };
        string[] details =
        {
            "仅安装 Microsoft Store 的应用。",
            "从你信任的其他来源(例如工作区)安装应用。",
            "安装任何已签名的可信应用并使用高级开发功能。"
        };
        string chosen = Setting(UpdateSettings, "开发人员功能", labels[0]);
        for (int i = 0; i < labels.Length; i++)
        {
            string label = labels[i];
            RadioButton mode = new RadioButton { Text = label, AutoSize = true, Location = new Point(20, 190 + i * 68), Checked = label == chosen };
            mode.CheckedChanged += (sender, e) =>
            {
                if (mode.Checked) Set(UpdateSettings, "开发人员功能", label);
            };
            page.Controls.Add(mode);
            QualemexSideText(page, details[i], 217 + i * 68, true, 48);
        }
        QualemexSideHeading(page, "启用设备门户", 416);
        QualemexSideText(page, "启用通过局域网连接进行远程诊断的功能。", 459, true, 20);
        QualemexSideToggle(page, "启用设备门户", 488, false);
        QualemexSideHeading(page, "设备发现", 545);
        QualemexSideText(page, "允许 USB 连接和本地网络发现你的设备。", 589, true, 20);
        QualemexSideToggle(page, "设备发现", 616, false);
        QualemexSideText(page, "注意：这需要 Windows 10 SDK 版本 1803 或更高版本。", 654, true, 20);
        ShowDeveloperOptionGroup(page, "文件资源管理器", "应用以下设置使文件资源管理器更适合开发。", 714, new[]
        {
            "显示文件扩展名",
            "显示隐藏文件和系统文件",
            "在标题栏中显示完整路径",
            "在“开始”菜单中显示“以其他用户身份运行”",
            "显示空驱动器"
        }, 1);
        ShowDeveloperOptionGroup(page, "远程桌面", "应用以下设置以启用远程桌面，并使电脑保持可用。", 1161, new[]
        {
            "允许通过远程方式连接到此计算机",
            "仅允许使用网络级别身份验证的远程桌面连接",
            "接通电源时从不进入睡眠状态"
        }, 1);
        ShowDeveloperOptionGroup(page, "PowerShell", "应用以下设置以执行 PowerShell 脚本。", 1501, new[]
        {
            "允许未签名的本地脚本运行，远程脚本需要签名"
        }, -1);
        // The last option group puts its Apply button at 1501 + 83 + 54 = 1638, so a 1700-pixel
        // scroll height keeps it reachable.
        page.AutoScrollMinSize = new Size(0, 1700);
    }

    /// <summary>
    /// Each check box is stored under "title/caption" and starts checked unless a different value
    /// is saved, because the default is "开". The box at disabledIndex is disabled, and -1 disables
    /// none.
    /// </summary>
    private void ShowDeveloperOptionGroup(Panel page, string title, string description, int top, string[] options, int disabledIndex)
    {
        QualemexSideHeading(page, title, top);
        QualemexSideText(page, description, top + 45, false, 20);
        CheckBox[] checks = new CheckBox[options.Length];
        for (int i = 0; i < options.Length; i++)
        {
            string caption = options[i];
            string key = title + "/" + caption;
            // Rows are 54 pixels apart, starting 83 pixels below the heading. For example, with
            // top 714 and i = 2, y = 905 and the row's link sits at 912.
            int y = top + 83 + i * 54;
            CheckBox check = new CheckBox
            {
                Text = caption,
                AccessibleName = caption,
                Bounds = new Rectangle(20, y, 375, 30),
                Checked = Setting(UpdateSettings, key, "开") == "开",
                Enabled = i != disabledIndex
            };
            checks[i] = check;
            page.Controls.Add(check);
            // The link shows the saved value, not the box's current state, so unapplied changes do
            // not appear until Apply is clicked.
            QualemexSideLink(page, "显示设置", y + 7, 412).LinkClicked += (sender, e) =>
                MessageBox.Show(this, caption + "：" + Setting(UpdateSettings, key, "开"), title);
        }
        // The Apply button goes right after the last row. For a five-option group at 714, it lands
        // at 714 + 83 + 270 = 1067.
        Button apply = QualemexSideButton(page, "应用", top + 83 + options.Length * 54, 88);
        apply.AccessibleName = title + "应用";
        apply.Click += (sender, e) =>
        {
            // Every box is written, including a disabled one, and check.Text still equals the
            // caption used to build the key.
            foreach (CheckBox check in checks)
                Set(UpdateSettings, title + "/" + check.Text, check.Checked ? "开" : "关");
        };
    }
}
