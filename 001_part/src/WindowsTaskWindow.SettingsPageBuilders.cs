/*
 * Builds pages and modal dialogs for a simulated Windows 10 settings environment out of WinForms
 * panels, check boxes, radio groups, combo boxes and list views. Each control's change handler
 * writes back at once, either with Set into an environment-keyed setting, with Record into the
 * current question's indexed values array, or into practiceSettings. Multi-page flows are Action
 * delegates that reference each other: one is declared null first so another can capture it, and
 * it is assigned before anything can run it. Dialog editors come from EditorDialog plus
 * AddDialogButtons. Their accept handlers set DialogResult only after the input passes validation;
 * otherwise they show an inline message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

internal sealed partial class WindowsTaskWindow : Form
{
    private Action<string> TaskbarIconPageOpener(Panel view)
    {
        // The returned opener takes a title and passes two navigation callbacks: one back to the
        // 个性化/任务栏 group and one to the home view.
        return title => ShowTaskbarIconPage(view, title, delegate { ShowGroup(view, "个性化", "任务栏"); }, delegate { ShowHome(view); }, true);
    }

    void BooleanToggle(Panel parent, int top, string environment, string label, string caption = null, string detail = null, string icon = null, bool stacked = false)
    {
        // The check box is drawn entirely by the Paint handler below as a labelled on/off switch.
        // The value is stored as the strings "开"/"关" under environment and label.
        CheckBox control = new CheckBox();
        control.AccessibleName = label;
        control.Bounds = new Rectangle(24, top, stacked ? 420 : 360, stacked ? 62 : 44);
        control.FlatStyle = FlatStyle.Flat;
        control.Appearance = Appearance.Button;
        // Only the exact stored text "开" counts as on. An unset value defaults to "关", and any
        // other text also reads as off.
        control.Checked = Setting(environment, label, "关") == "开";
        control.Paint += delegate(object sender, PaintEventArgs args)
        {
            Graphics graphics = args.Graphics;
            // Clearing the whole surface first hides the flat-button rendering underneath. Focus
            // is shown only through the AliceBlue background.
            graphics.Clear(control.Focused ? Color.AliceBlue : Color.White);
            if (icon != null)
            {
                using (SolidBrush back = new SolidBrush(WindowsBlue))
                {
                    graphics.FillRectangle(back, 0, 2, 38, 38);
                }
                using (Font symbols = new Font("Segoe MDL2 Assets", 15f))
                {
                    TextRenderer.DrawText(graphics, icon, symbols, new Rectangle(0, 2, 38, 38), Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                }
            }
            // Text starts at x=2 without an icon, or at x=47 with one, which clears the 38-pixel
            // icon tile plus a gap.
            int offset = icon == null ? 2 : 47;
            // With no detail, the caption box is 42 high so the text centres vertically. With a
            // detail line it shrinks to 24 so the detail fits below at y=22. The stacked layout
            // always uses one 410-wide line.
            TextRenderer.DrawText(graphics, caption ?? label, Font, new Rectangle(offset, 0, stacked ? 410 : 270 - offset, stacked ? 24 : (detail == null ? 42 : 24)), ForeColor, TextFormatFlags.VerticalCenter);
            if (detail != null)
            {
                TextRenderer.DrawText(graphics, detail, Font, new Rectangle(offset, 22, 270 - offset, 20), Color.DimGray, TextFormatFlags.EndEllipsis);
            }
            // In the side-by-side layout the switch sits at x=276, right of the text. Stacked, it
            // moves to x=2 and is shifted 18 pixels down by the transform, so it lands under the
            // caption.
            int x = stacked ? 2 : 276;
            if (stacked)
            {
                graphics.TranslateTransform(0f, 18f);
            }
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath path = new GraphicsPath())
            {
                // Two 20-pixel half-circle arcs 23 pixels apart, joined by CloseFigure, form a
                // pill 43 wide spanning y=11 to y=31.
                path.AddArc(x, 11, 20, 20, 90, 180);
                path.AddArc(x + 23, 11, 20, 20, 270, 180);
                path.CloseFigure();
                using (SolidBrush fill = new SolidBrush(control.Checked ? WindowsBlue : Color.White))
                {
                    graphics.FillPath(fill, path);
                }
                using (Pen outline = new Pen(control.Checked ? WindowsBlue : Color.DimGray, 1.5f))
                {
                    graphics.DrawPath(outline, path);
                }
            }
            // The 12-pixel thumb sits inside the left arc (x+4) when off and inside the right arc
            // (x+26) when on. It spans y=15 to y=27, centred in the pill.
            graphics.FillEllipse(
                control.Checked ? Brushes.White : Brushes.Black,
                control.Checked ? x + 26 : x + 4,
                15,
                12,
                12);
            // The earlier transform also moves this label, so in the stacked layout it is drawn at
            // y=26+18=44.
            TextRenderer.DrawText(
                graphics,
                control.Checked ? "开" : "关",
                Font,
                new Point(x + 50, stacked ? 26 : 10),
                ForeColor);
        };
        control.CheckedChanged += delegate
        {
            // Invalidate is needed because the painted switch, not the check box itself, shows the
            // new state.
            Set(environment, label, control.Checked ? "开" : "关");
            control.Invalidate();
        };
        parent.Controls.Add(control);
    }

    void ShowSecurityOverview(Panel panel)
    {
        // overview starts null so the controls page can capture it as its back target before it is
        // assigned below.
        Action overview = null;
        // The cast assumes this page's parent is itself a Panel; any other parent type would throw
        // here.
        Action settings = delegate { ShowGroup((Panel)panel.Parent, "更新和安全", "Windows 安全中心"); };
        Action controls = delegate
        {
            Subpage(panel, "应用和浏览器控制", overview);
            TextAt(panel, "应用保护和在线安全。", 24, 111);
            string[] labels = { "检查应用和文件", "适用于 Microsoft Edge 的 SmartScreen", "适用于 Microsoft Store 应用的 SmartScreen" };
            string[] descriptions =
            {
                "Windows Defender SmartScreen 通过检查 Web 中无法识别的应用和文件来帮助保护你的设备。",
                "Windows Defender SmartScreen 筛选器有助于保护你的设备免受恶意网站和下载的危害。",
                "Windows Defender SmartScreen 检查 Microsoft Store 应用所使用的 Web 内容，以帮助保护你的设备。"
            };
            for (int index = 0; index < labels.Length; index++)
            {
                string label = labels[index];
                // Each section is 210 pixels tall from y=168, so the sections start at 168, 378
                // and 588.
                int top = 168 + index * 210;
                panel.Controls.Add(new Label { Text = label, Font = new Font(Font.FontFamily, 14f), AutoSize = true, Location = new Point(24, top) });
                panel.Controls.Add(new Label { Text = descriptions[index], Bounds = new Rectangle(24, top + 35, 445, 51) });
                Panel group = new Panel { Bounds = new Rectangle(22, top + 86, 260, 106) };
                panel.Controls.Add(group);
                int y = 0;
                // Each section's radios sit in their own group panel, so each section is a
                // separate exclusive choice. An unset section defaults to 警告.
                foreach (string mode in new[] { "阻止", "警告", "关闭" })
                {
                    RadioButton radio = new RadioButton { Text = mode, AccessibleName = label + " " + mode, AutoSize = true, Location = new Point(0, y), Checked = Setting("security", label, "警告") == mode };
                    // CheckedChanged also fires on the radio being unchecked. The guard makes only
                    // the newly selected mode get written.
                    radio.CheckedChanged += delegate { if (radio.Checked) Set("security", label, mode); };
                    group.Controls.Add(radio);
                    y += 32;
                }
            }
        };
        overview = delegate
        {
            Subpage(panel, "安全性概览", settings);
            TextAt(panel, "查看设备的安全性和运行状况。", 24, 115);
            Link(panel, "应用和浏览器控制", 176, controls);
            // The virus-protection link appears only when question.wz2026 is set. Its page returns
            // to this overview.
            if (question.wz2026) Link(panel, "病毒和威胁防护", 220, delegate { VirusProtection(panel, overview); });
        };
        // The overview is the first page rendered. The other pages are reached only through its
        // links.
        overview();
    }

    void SecurityModes(Control parent, string[] names, string[] modes, string fallback, int top)
    {
        // Each name gets a 460×32 row panel holding its own exclusive radio set, with modes 110
        // pixels apart. For example, three names at top=100 produce rows at 100, 140 and 180.
        foreach (string name in names)
        {
            Panel group = new Panel { Bounds = new Rectangle(24, top, 460, 32) };
            parent.Controls.Add(group);
            int left = 0;
            foreach (string mode in modes)
            {
                // A name with no stored value selects the radio whose text equals fallback. If
                // fallback matches none of the modes, no radio is checked.
                RadioButton radio = new RadioButton { Text = mode, AccessibleName = name + " " + mode, AutoSize = true, Location = new Point(left, 4), Checked = Setting(SecurityEnvironment, name, fallback) == mode };
                radio.CheckedChanged += delegate { if (radio.Checked) Set(SecurityEnvironment, name, mode); };
                group.Controls.Add(radio);
                left += 110;
            }
            top += 40;
        }
    }

    void ShowRegionOptions(Panel panel)
    {
        Subpage(panel, "区域", delegate { ShowGroup((Panel)panel.Parent, "时间和语言", "区域"); });
        string[] labels = { "国家或地区", "区域格式" };
        string[][] options =
        {
            new[] { "中国", "日本", "美国", "新加坡" },
            new[] { "中文(简体，中国)", "英语(美国)", "日语(日本)" }
        };
        for (int index = 0; index < labels.Length; index++)
        {
            string label = labels[index];
            // Rows are 85 pixels apart: labels at 125 and 210, and their combo boxes 30 pixels
            // lower at 155 and 240.
            TextAt(panel, label, 24, 125 + index * 85);
            ComboBox box = new ComboBox();
            box.AccessibleName = label;
            box.Bounds = new Rectangle(24, 155 + index * 85, 360, 29);
            box.DropDownStyle = ComboBoxStyle.DropDownList;
            box.Items.AddRange(options[index]);
            // An unset value defaults to the list's first option. A stored value that is not in
            // the list finds no matching item.
            box.SelectedItem = Setting("region", label, options[index][0]);
            // The handler is attached after the initial selection, so loading the page does not
            // write the setting back.
            box.SelectedIndexChanged += delegate { Set("region", label, box.Text); };
            panel.Controls.Add(box);
        }
    }

    void NetworkConnectionPage(Panel panel, Action back)
    {
        // connections starts null so the status page can capture it as its back target. It is
        // assigned before connections() runs.
        Action connections = null;
        Action status = delegate
        {
            Subpage(panel, "以太网 状态", connections);
            Link(panel, "属性", 117, delegate { ShowEthernetProperties(); });
        };
        connections = delegate
        {
            Subpage(panel, "网络连接", back);
            Link(panel, "以太网", 115, status);
        };
        connections();
    }

    void ShowEthernetProperties()
    {
        // The using block disposes the dialog after ShowDialog returns, whether it is closed or
        // cancelled.
        using (Form properties = EditorDialog("以太网 属性", new Size(460, 300)))
        {
            string[] items = { "Microsoft 网络客户端", "Internet 协议版本 4 (TCP/IPv4)", "Internet 协议版本 6 (TCP/IPv6)" };
            TextAt(properties, "此连接使用下列项目", 20, 20);
            ListBox protocols = new ListBox();
            protocols.AccessibleName = "网络协议";
            protocols.Bounds = new Rectangle(20, 55, 405, 100);
            protocols.Items.AddRange(items);
            properties.Controls.Add(protocols);
            Button button = ActionAt(properties, "属性", 20, 167, delegate { OpenIPv4Properties(properties); });
            // The properties button starts disabled and is enabled only while the IPv4 entry
            // (index 1) is selected.
            button.Enabled = false;
            protocols.SelectedIndexChanged += delegate { button.Enabled = protocols.SelectedIndex == 1; };
            // Double-click goes through the button, so it obeys the same enabled rule as a click.
            protocols.DoubleClick += delegate { if (button.Enabled) button.PerformClick(); };
            AddDialogButtons(properties, "关闭", properties.Close, null);
            properties.ShowDialog(this);
        }
    }

    void DeviceFlowItem(Panel parent, int left, int top, int symbol, string name, string description)
    {
        Panel item = new Panel();
        // Each tile is 218×142 and paints its own symbol, name and description. Clicking it opens
        // the security page named by name.
        item.Bounds = new Rectangle(left, top, 218, 142);
        item.BackColor = Color.FromArgb(254, 254, 254);
        item.Cursor = Cursors.Hand;
        item.Paint += delegate(object sender, PaintEventArgs e)
        {
            DrawQualemexSettingsSymbol(e.Graphics, symbol, new Rectangle(12, 13, 62, 62));
            TextRenderer.DrawText(e.Graphics, name, Font, new Point(17, 91), Color.Black);
            TextRenderer.DrawText(e.Graphics, description, Font, new Point(17, 115), Color.DimGray);
        };
        item.Click += delegate { OpenQualemexSecurityPage(parent, name); };
        parent.Controls.Add(item);
    }

    ComboBox DisplayChoice(Panel panel, int index, int top)
    {
        string label = question.steps[index].label;
        TextAt(panel, label, 24, top);
        ComboBox box = new ComboBox();
        box.AccessibleName = label;
        box.Bounds = new Rectangle(24, top + 28, 300, 29);
        box.DropDownStyle = ComboBoxStyle.DropDownList;
        // A step with null options produces an empty list, so no value can be chosen.
        if (question.steps[index].options != null)
        {
            foreach (string option in question.steps[index].options) box.Items.Add(option);
        }
        // A null value becomes "", and FindStringExact then returns -1, which leaves the box with
        // no selection. The same happens for any stored text not in the list.
        box.SelectedIndex = box.FindStringExact(values[index] ?? "");
        panel.Controls.Add(box);
        return box;
    }

    void DisplaySettings(Panel panel)
    {
        // Scaling and night settings are recorded as soon as they change. Resolution and
        // orientation stay pending until the Apply confirmation is kept.
        ComboBox resolution = DisplayChoice(panel, 0, 90);
        ComboBox scaling = DisplayChoice(panel, 1, 160);
        ComboBox orientation = DisplayChoice(panel, 2, 230);
        ComboBox night = DisplayChoice(panel, 3, 300);
        // apply starts null because refresh reads it. Every call to refresh, and both handlers
        // that call it, come after ActionAt assigns it.
        Button apply = null;
        Action refresh = delegate
        {
            // Apply is enabled only while a pending resolution or orientation differs from its
            // recorded value. Picking the recorded value again disables it.
            apply.Enabled = resolution.Text != (values[0] ?? "") || orientation.Text != (values[2] ?? "");
        };
        night.SelectedIndexChanged += delegate { Record(3, night.Text); };
        scaling.SelectedIndexChanged += delegate { Record(1, scaling.Text); };
        apply = ActionAt(panel, "应用", 24, 370, delegate
        {
            using (Form dialog = EditorDialog("显示设置", new Size(404, 166)))
            {
                TextAt(dialog, "是否保留新的分辨率和显示方向？", 18, 25);
                AddDialogButtons(dialog, "保留更改", delegate { dialog.DialogResult = DialogResult.OK; }, "还原");
                // Keeping the change records both values, and refresh then disables Apply.
                // Reverting resets both selections. That fires SelectedIndexChanged, which reruns
                // refresh with nothing pending.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Record(0, resolution.Text);
                    Record(2, orientation.Text);
                    refresh();
                }
                else
                {
                    resolution.SelectedIndex = resolution.FindStringExact(values[0] ?? "");
                    orientation.SelectedIndex = orientation.FindStringExact(values[2] ?? "");
                }
            }
        });
        resolution.SelectedIndexChanged += delegate { refresh(); };
        orientation.SelectedIndexChanged += delegate { refresh(); };
        refresh();
    }

    void ScheduledTasks(Panel panel)
    {
        // The list shows at most one task, built from values[0..3]: name, trigger, time and state.
        ListView tasks = new ListView();
        tasks.AccessibleName = "任务列表";
        tasks.Bounds = new Rectangle(24, 60, 560, 160);
        tasks.View = View.Details;
        tasks.FullRowSelect = true;
        tasks.Columns.Add("名称", 200);
        tasks.Columns.Add("触发器", 200);
        tasks.Columns.Add("状态", 120);
        panel.Controls.Add(tasks);
        // refresh starts null because the button handlers call it while it needs those buttons. It
        // is assigned before any click can happen.
        Action refresh = null;
        Button create = ActionAt(panel, "创建基本任务", 24, 236, delegate
        {
            EditScheduledTask(false);
            refresh();
        });
        Button edit = ActionAt(panel, "编辑任务", 160, 236, delegate
        {
            EditScheduledTask(true);
            refresh();
        });
        Button toggle = ActionAt(panel, "禁用任务", 296, 236, delegate
        {
            // Toggles between 启用 and 禁用. Any other state, including null, becomes 启用.
            Record(3, values[3] == "启用" ? "禁用" : "启用");
            refresh();
        });
        refresh = delegate
        {
            tasks.Items.Clear();
            // A task exists only when its name is non-blank. In that case create is disabled and
            // edit and toggle are enabled.
            bool exists = !string.IsNullOrWhiteSpace(values[0]);
            // Trigger and time are joined, then trimmed, so a missing part leaves no stray space.
            if (exists) tasks.Items.Add(new ListViewItem(new[] { values[0], (values[1] + " " + values[2]).Trim(), values[3] }));
            create.Enabled = !exists;
            edit.Enabled = exists;
            toggle.Enabled = exists;
            toggle.Text = values[3] == "启用" ? "禁用任务" : "启用任务";
        };
        refresh();
    }

    void EditScheduledTask(bool editing)
    {
        // The dialog is a two-step wizard. Both steps are panels in the same dialog, and the
        // accept button serves as Next and later Finish.
        using (Form dialog = EditorDialog(editing ? "编辑任务" : "创建基本任务", new Size(480, 300)))
        {
            Panel namePage = new Panel { Bounds = new Rectangle(0, 0, 460, 180) };
            Panel triggerPage = new Panel { Bounds = namePage.Bounds, Visible = false };
            dialog.Controls.Add(namePage);
            dialog.Controls.Add(triggerPage);
            TextAt(namePage, "名称", 20, 20);
            // Editing pre-fills name, trigger and time from values. Creating starts blank.
            Control name = new TextBox { AccessibleName = "名称", Bounds = new Rectangle(20, 50, 400, 28), Text = editing ? (values[0] ?? "") : "" };
            namePage.Controls.Add(name);
            Label nameError = new Label { ForeColor = Color.Firebrick, AutoSize = true, Location = new Point(20, 90) };
            namePage.Controls.Add(nameError);
            TextAt(triggerPage, "触发器", 20, 20);
            ComboBox frequency = new ComboBox { AccessibleName = "触发器", Bounds = new Rectangle(20, 50, 200, 29), DropDownStyle = ComboBoxStyle.DropDownList };
            frequency.Items.AddRange(new object[] { "每天", "每周", "每月", "一次" });
            if (editing) frequency.SelectedIndex = frequency.FindStringExact(values[1] ?? "");
            triggerPage.Controls.Add(frequency);
            TextAt(triggerPage, "时间", 20, 92);
            Control time = new TextBox { AccessibleName = "时间", Bounds = new Rectangle(20, 120, 120, 28), Text = editing ? (values[2] ?? "") : "" };
            triggerPage.Controls.Add(time);
            Label status = new Label { ForeColor = Color.Firebrick, AutoSize = true, Location = new Point(20, 156) };
            triggerPage.Controls.Add(status);
            Button back = new Button { Text = "上一步", Bounds = new Rectangle(20, 200, 90, 30), Enabled = false };
            dialog.Controls.Add(back);
            AddDialogButtons(dialog, "下一步", delegate
            {
                // Which panel is visible tells the handler which step to validate.
                if (namePage.Visible)
                {
                    if (string.IsNullOrWhiteSpace(name.Text))
                    {
                        nameError.Text = "请输入任务名称。";
                        name.Focus();
                    }
                    else
                    {
                        namePage.Hide();
                        triggerPage.Show();
                        back.Enabled = true;
                        ((Button)dialog.AcceptButton).Text = "完成";
                        frequency.Focus();
                    }
                }
                else
                {
                    DateTime moment;
                    // The time must be exactly two-digit 24-hour HH:mm after trimming. "08:30"
                    // passes; "8:30" and "25:00" fail. A trigger must also be chosen.
                    if (frequency.SelectedIndex < 0 || !DateTime.TryParseExact(time.Text.Trim(), "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out moment))
                    {
                        status.Text = "请选择触发频率，并输入有效时间（如 08:30）。";
                    }
                    else
                    {
                        Record(0, name.Text.Trim());
                        Record(1, frequency.Text);
                        // Reformatting the parsed time stores one canonical form for the accepted
                        // text.
                        Record(2, moment.ToString("HH:mm", CultureInfo.InvariantCulture));
                        // An edited task keeps a 禁用 state. New tasks, and edited tasks in any
                        // other state, become 启用.
                        Record(3, editing && values[3] == "禁用" ? "禁用" : "启用");
                        dialog.DialogResult = DialogResult.OK;
                    }
                }
            }, "取消");
            // The accept button is read back after AddDialogButtons has set it, so the back
            // handler can restore its Next caption.
            Button next = (Button)dialog.AcceptButton;
            back.Click += delegate
            {
                triggerPage.Hide();
                namePage.Show();
                back.Enabled = false;
                next.Text = "下一步";
                name.Focus();
            };
            dialog.ShowDialog(this);
        }
    }

    void EditValues(string title, params int[] indices)
    {
        // Fields are stacked 66 pixels apart and the dialog grows to fit. For example, two indices
        // give a height of 272 and put the error label at y=152.
        using (Form dialog = EditorDialog(title, new Size(420, 140 + indices.Length * 66)))
        {
            Func<int, int, Control> field = (index, row) => AddField(dialog, index, 20, 20 + row * 66, null);
            Control[] fields = new Control[indices.Length];
            for (int row = 0; row < indices.Length; row++) fields[row] = field(indices[row], row);
            Label error = new Label { ForeColor = Color.Firebrick, AutoSize = true, Location = new Point(20, 20 + indices.Length * 66) };
            dialog.Controls.Add(error);
            AddDialogButtons(dialog, "确定", delegate
            {
                for (int index = 0; index < fields.Length; index++)
                {
                    // Steps with options are not checked, and neither are blank fields; both are
                    // recorded as their trimmed text.
                    if (question.steps[indices[index]].options != null || fields[index].Text.Trim() == "") continue;
                    int number;
                    // On the 打印机和扫描仪 page numbers must be at least 1; elsewhere 0 is allowed.
                    int minimum = exercisePage == "打印机和扫描仪" ? 1 : 0;
                    // NumberStyles.None rejects signs, separators and inner spaces, so "+3" and
                    // "1,000" fail and the first failing field takes focus.
                    if (!int.TryParse(fields[index].Text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out number) || number < minimum)
                    {
                        error.Text = question.steps[indices[index]].label + "请输入有效的整数。";
                        fields[index].Focus();
                        return;
                    }
                    // Parsed numbers are written back in canonical form, so "007" is stored as
                    // "7".
                    fields[index].Text = number.ToString(CultureInfo.InvariantCulture);
                }
                // Nothing is recorded until every field has passed, so a failure never leaves a
                // partial write.
                for (int index = 0; index < fields.Length; index++) Record(indices[index], fields[index].Text.Trim());
                dialog.DialogResult = DialogResult.OK;
            }, "取消");
            dialog.ShowDialog(this);
        }
    }

    void PrinterPreferences(string device, string[] labels, bool graded)
    {
        using (Form form = EditorDialog(device + " 打印首选项", new Size(480, 360)))
        {
            TextAt(form, "方向", 20, 20);
            RadioButton portrait = new RadioButton { Text = "纵向", AutoSize = true, Location = new Point(20, 48), Checked = true };
            RadioButton landscape = new RadioButton { Text = "横向", AutoSize = true, Location = new Point(100, 48) };
            TextAt(form, "双面打印", 20, 90);
            ComboBox duplex = new ComboBox { AccessibleName = "双面打印", Bounds = new Rectangle(20, 116, 180, 29), DropDownStyle = ComboBoxStyle.DropDownList };
            duplex.Items.AddRange(new object[] { "无", "长边翻转", "短边翻转" });
            duplex.SelectedIndex = 0;
            TextAt(form, "纸张规格", 20, 156);
            ComboBox paper = new ComboBox { AccessibleName = "纸张规格", Bounds = new Rectangle(20, 182, 180, 29), DropDownStyle = ComboBoxStyle.DropDownList };
            paper.Items.AddRange(new object[] { "A3", "A4", "A5" });
            paper.SelectedItem = "A4";
            TextAt(form, "份数", 20, 222);
            NumericUpDown copies = new NumericUpDown { AccessibleName = "份数", Bounds = new Rectangle(20, 248, 80, 28), Minimum = 1, Maximum = 999, Value = 1 };
            Panel preview = new Panel { Bounds = new Rectangle(250, 20, 200, 180), BackColor = Color.Gainsboro };
            form.Controls.AddRange(new Control[] { portrait, landscape, duplex, paper, copies, preview });
            preview.Paint += delegate(object sender, PaintEventArgs e)
            {
                // The preview sheet swaps its 80×117 size for landscape and is centred. In the
                // 200×180 portrait preview, it sits at (60, 31).
                int width = landscape.Checked ? 117 : 80;
                int height = landscape.Checked ? 80 : 117;
                Rectangle sheet = new Rectangle((preview.Width - width) / 2, (preview.Height - height) / 2, width, height);
                e.Graphics.FillRectangle(Brushes.White, sheet);
                e.Graphics.DrawRectangle(Pens.Gray, sheet);
                // Five placeholder text lines, 8 pixels apart, suggest page content.
                for (int line = 0; line < 5; line++) e.Graphics.DrawLine(Pens.Silver, sheet.Left + 11, sheet.Top + 14 + line * 8, sheet.Right - 13, sheet.Top + 14 + line * 8);
            };
            landscape.CheckedChanged += delegate { preview.Invalidate(); };
            ActionAt(form, "高级...", 250, 214, delegate
            {
                using (Form advanced = EditorDialog(device + " 高级选项", new Size(425, 304)))
                {
                    TextAt(advanced, "纸张/输出", 18, 18);
                    TextAt(advanced, "纸张规格", 36, 64);
                    ComboBox size = new ComboBox { AccessibleName = "纸张规格", Bounds = new Rectangle(156, 58, 218, 29), DropDownStyle = ComboBoxStyle.DropDownList };
                    size.Items.AddRange(new object[] { "A3", "A4", "A5" });
                    // The advanced dialog starts from the basic form's paper and copies.
                    // Confirming writes them back, which fires the change handlers and enables
                    // Apply.
                    size.SelectedItem = paper.Text;
                    TextAt(advanced, "份数", 36, 110);
                    NumericUpDown number = new NumericUpDown { AccessibleName = "份数", Bounds = new Rectangle(156, 104, 80, 28), Minimum = 1, Maximum = 999, Value = copies.Value };
                    advanced.Controls.AddRange(new Control[] { size, number });
                    AddDialogButtons(advanced, "确定", delegate
                    {
                        paper.SelectedItem = size.SelectedItem;
                        copies.Value = number.Value;
                        advanced.DialogResult = DialogResult.OK;
                    }, "取消");
                    advanced.ShowDialog(form);
                }
            });
            Action save = delegate
            {
                // labels[i] is paired with current[i] in this order: paper, orientation, duplex,
                // copies.
                string[] current = { paper.Text, landscape.Checked ? "横向" : "纵向", duplex.Text, copies.Value.ToString() };
                for (int index = 0; index < labels.Length; index++)
                {
                    // In wz2026 mode, a device matching the stored printer name (or the stored
                    // model if no name is set) saves to the printer environment. Otherwise, graded
                    // runs Record by index and practice runs keep the value in practiceSettings
                    // under device/label.
                    if (question.wz2026 && device == Setting("printer", "打印机名称", Setting("printer", "打印机型号", "")))
                        Set("printer", labels[index], current[index]);
                    else if (graded)
                        Record(index, current[index]);
                    else
                        practiceSettings[device + "/" + labels[index]] = current[index];
                }
            };
            // Apply stays disabled until a setting changes. It saves without closing and then
            // disables itself, while OK saves and closes.
            Button apply = new Button { Text = "应用", Bounds = new Rectangle(20, 290, 90, 30), Enabled = false };
            form.Controls.Add(apply);
            EventHandler changed = delegate { apply.Enabled = true; };
            paper.SelectedIndexChanged += changed;
            duplex.SelectedIndexChanged += changed;
            landscape.CheckedChanged += changed;
            copies.ValueChanged += changed;
            apply.Click += delegate
            {
                save();
                apply.Enabled = false;
            };
            AddDialogButtons(form, "确定", delegate
            {
                save();
                form.DialogResult = DialogResult.OK;
            }, "取消");
            form.ShowDialog(this);
        }
    }

    void ShowQualemexDevices(Panel view, bool imported)
    {
        // The current icon is captured so that leaving the devices view can restore it.
        Icon homeIcon = Icon;
        Clear(view);
        QualemexScrollPanel page = new QualemexScrollPanel { Dock = DockStyle.Fill, BackColor = Color.White, AutoScroll = true };
        QualemexScrollPanel side = new QualemexScrollPanel { Dock = DockStyle.Left, Width = 240, BackColor = Color.FromArgb(230, 230, 230), AutoScroll = true };
        view.Controls.Add(page);
        // Page is added before side. The Left-docked sidebar therefore takes its strip first, and
        // the Fill page takes what remains.
        view.Controls.Add(side);
        Dictionary<string, Button> rows = new Dictionary<string, Button>();
        // open starts null because the row handlers capture it. DevicePage assigns it before the
        // first page opens.
        Action<string> open = null;
        Action back = delegate
        {
            Icon = homeIcon;
            // Imported runs and the qualemex-region environment return to the settings launcher.
            // Others reset the title and go home.
            if (imported || question.environment == "qualemex-region")
            {
                ShowQualemexSettingsLauncher(view, true);
            }
            else
            {
                Text = "Windows 10 设置 · 模拟操作环境";
                ShowHome(view);
            }
        };
        string[] titles = { "蓝牙和其他设备", "打印机和扫描仪", "鼠标", "输入", "笔和 Windows Ink", "自动播放", "USB" };
        for (int index = 0; index < titles.Length; index++)
        {
            string title = titles[index];
            Button row = ActionAt(side, title, 0, 20 + index * 44, delegate { open(title); });
            // The position from ActionAt is replaced with a full-width, 40-high row. Rows are 44
            // pixels apart starting at y=20.
            row.Bounds = new Rectangle(0, 20 + index * 44, side.Width, 40);
            row.FlatStyle = FlatStyle.Flat;
            row.FlatAppearance.BorderSize = 0;
            row.TextAlign = ContentAlignment.MiddleLeft;
            // rows maps each sidebar title to its button, so DevicePage can highlight the active
            // one.
            rows[title] = row;
        }
        open = DevicePage(page, side, rows, back);
        // The view opens on the first entry, 蓝牙和其他设备.
        open(titles[0]);
    }

    /// <summary>
    /// Builds the device page opener: it highlights the row of the title and fills page with it.
    /// </summary>
    Action<string> DevicePage(QualemexScrollPanel page, QualemexScrollPanel side, Dictionary<string, Button> rows, Action back)
    {
        Action<string> open = null;
        open = delegate(string title)
        {
            // Only the advanced keyboard page hides the sidebar.
            side.Visible = title != "高级键盘设置";
            // Sub-pages map to their parent row so the parent stays highlighted: 指针选项 maps to 鼠标
            // and 高级键盘设置 maps to 输入.
            string active = title == "指针选项" ? "鼠标" : title == "高级键盘设置" ? "输入" : title;
            foreach (KeyValuePair<string, Button> pair in rows) pair.Value.BackColor = pair.Key == active ? Color.FromArgb(204, 204, 204) : side.BackColor;
            // The scroll position and minimum scroll size are reset, so each page starts at the
            // top with a fresh extent.
            page.AutoScrollPosition = Point.Empty;
            Clear(page);
            page.AutoScrollMinSize = Size.Empty;
            // Sub-pages other than advanced keyboard get a back button to their parent plus a
            // heading. For example, open("指针选项") shows a back button that reopens 鼠标. Every other
            // page gets DeviceHeading.
            if (active != title && title != "高级键盘设置")
            {
                ButtonAt(page, "←  返回", new Rectangle(15, 5, 95, 30), Color.White, WindowsBlue, delegate { open(active); });
                Heading(page, title, 20, 42);
            }
            else
            {
                DeviceHeading(page, title, 13, 19);
            }
            // Pages handled in the switch return at once. Any title that is neither in the switch
            // nor in the if chain below, such as 指针选项, shows only its heading.
            switch (title)
            {
                case "蓝牙和其他设备":
                    ShowDeviceBluetooth(page, delegate { open("打印机和扫描仪"); }, back);
                    return;
                case "打印机和扫描仪":
                    // The printer page's refresh callback reopens this same page, rebuilding it
                    // from scratch.
                    ShowInstallPrinter(page, delegate { open("打印机和扫描仪"); });
                    DeviceCheck(page, "metered", "通过按流量计费的连接下载", 566, false);
                    DevicePrinterNote(page, "为避免产生额外的费用，请始终关闭此功能，这样当你使用按流量计费\r\n的Internet连接时，就不会为新设备下载相关的设备软件(驱动程序、信\r\n息和应用)。", 601);
                    DeviceHelp(page, new[] { "打印服务器属性", "运行疑难解答" });
                    return;
                case "鼠标":
                    ShowDeviceMouse(page, delegate
                    {
                        // After the mouse properties dialog runs, the mouse page is reopened so it
                        // is rebuilt.
                        ShowDeviceMouseProperties(null);
                        open("鼠标");
                    });
                    return;
                case "输入":
                    // Typing and advanced keyboard link to each other, swapping pages through the
                    // same opener.
                    ShowDeviceTyping(page, delegate { open("高级键盘设置"); });
                    return;
                case "高级键盘设置":
                    ShowDeviceKeyboard(page, delegate { open("输入"); });
                    return;
            }
            if (title == "笔和 Windows Ink")
            {
                QualemexSideHeading(page, "手写", 79);
                DeviceCheck(page, "finger", "在手写面板上用手指书写", 122, true);
                QualemexSideHeading(page, "Windows Ink 工作区", 201);
                QualemexSideLink(page, "了解 Windows Ink", 248, 20);
                DeviceHelp(page, new string[0]);
            }
            else if (title == "自动播放")
            {
                ShowDeviceAutoPlay(page);
            }
            else if (title == "USB")
            {
                DeviceCheck(page, "usb", "如果在连接到 USB 设备时出现问题，请通知我", 76, true);
                DeviceHelp(page, new string[0]);
            }
        };
        return open;
    }
}
