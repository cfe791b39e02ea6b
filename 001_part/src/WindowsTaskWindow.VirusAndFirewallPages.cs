/*
 * Builds the virus-protection and firewall pages of a simulated security app inside one shared
 * scrolling panel. Every page starts with SecuritySubpage, which clears the panel (keeping only
 * securityHelp), stores the back action in securityReturn and draws the heading. A page is
 * therefore rebuilt from scratch on each navigation or change, and refresh delegates simply call
 * the same Show method again. State lives in string settings read through Setting and written
 * through Set, keyed by an environment and a label. Scans and update checks only show message
 * boxes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

internal sealed partial class WindowsTaskWindow : Form {
    /// <summary>
    /// Main virus page. It marks its section as selected and sets the back action to the overview.
    /// All content is placed at fixed y offsets down the panel.
    /// </summary>
    private void ShowQualemexVirusProtection(Panel view) {
        SelectQualemexSecuritySection("病毒和威胁防护");
        SecuritySubpage(view, "病毒和威胁防护", delegate { ShowQualemexSecurityOverview(view); });
        SecurityText(view, "保护你的设备免受威胁。", 24, 80);
        TextAt(view, "当前威胁", 24, 149);
        SecurityText(view, "当前没有威胁。" + Environment.NewLine + "上次扫描时间:不可用", 24, 182);
        ActionAt(view, "快速扫描", 24, 249, delegate { MessageBox.Show(this, "模拟扫描已完成。", "快速扫描"); });
        // The state object captures this form and the panel, so its ShowScanOptions method can be
        // passed directly as the link's action.
        Link(view, "扫描选项", 291, new VirusProtectionState { owner = this, view = view }.ShowScanOptions);
        AddQualemexThreatLinks(view, 323);
        TextAt(view, "“病毒和威胁防护”设置", 24, 431);
        SecurityText(view, "无需执行任何操作。", 24, 463);
        Link(view, "管理设置", 492, delegate { ShowQualemexProtectionSettings(view); });
        TextAt(view, "病毒和威胁防护更新", 24, 571);
        SecurityText(view, "安全情报是最新的。", 24, 605);
        Link(view, "检查更新", 633, delegate { MessageBox.Show(this, "安全情报是最新的。", "检查更新"); });
    }

    /// <summary>
    /// Places the two links 33 pixels apart, starting at top. Each link only reports that its list
    /// is empty.
    /// </summary>
    private void AddQualemexThreatLinks(Panel view, int top) {
        Link(view, "允许的威胁", top, delegate { MessageBox.Show(this, "当前没有允许的威胁。", "允许的威胁"); });
        Link(view, "保护历史记录", top + 33, delegate { MessageBox.Show(this, "当前没有保护历史记录。", "保护历史记录"); });
    }

    /// <summary>
    /// Protection settings page: one block for each entry of ProtectionSwitches, followed by
    /// fixed-position sections.
    /// </summary>
    private void ShowQualemexProtectionSettings(Panel view) {
        SecuritySubpage(view, "\"病毒和威胁防护\"设置", delegate { ShowQualemexVirusProtection(view); }, "\uE713");
        SecurityText(view, "查看和更新 Windows Defender 防病毒软件的“病毒和威胁防护”设置。", 20, 80);
        string[] descriptions = new[] {
            "查找并停止恶意软件在你的设备上安装或运行。你可以在短时间内关闭此设备，然后自动开启。",
            "通过访问云中的最新保护数据更快地提供增强保护。在打开自动示例提交时工作效果最佳。",
            "向 Microsoft 发送示例文件，以帮助你和其他人免受潜在威胁的侵害。如果我们需要的文件可能包含个人信息，我们将对你进行提示。",
            "防止他人篡改重要的安全功能。"
        };
        // descriptions[i] must exist for each switch, so ProtectionSwitches may hold at most four
        // entries, or this loop throws.
        for (int i = 0; i < ProtectionSwitches.Length; i++) {
            // Blocks are 176 pixels apart, giving y values of 141, 317 and 493. The fourth block
            // gets 30 extra pixels (699 instead of 669), which clears the manual-submission link
            // drawn at 493 + 145 = 638.
            int y = 141 + i * 176 + (i == 3 ? 30 : 0);
            QualemexSideHeading(view, ProtectionSwitches[i], y);
            SecurityText(view, descriptions[i], 20, y + 34);
            // SecurityToggle places toggles at x 24; this moves it to 20 to line up with the side
            // text.
            SecurityToggle(view, ProtectionSwitches[i], y + 92).Left = 20;
            if (i == 2) QualemexSideLink(view, "手动提交样本", y + 145, 20);
            if (i == 3) QualemexSideLink(view, "了解更多信息", y + 139, 20);
        }
        // These fixed y values assume four blocks: the last block's link ends near 699 + 139 =
        // 838, so the heading goes at 906.
        QualemexSideHeading(view, "文件夹限制访问", 906);
        SecurityText(view, "防止不友好应用程序对设备上的文件、文件夹和内存区域进行未经授权更改。", 20, 940);
        ProtectionLink(view, "管理受控文件夹访问权限", "管理受控文件夹访问", 998, delegate { ShowQualemexControlledAccess(view); });
        QualemexSideHeading(view, "排除项", 1068);
        SecurityText(view, "Windows Defender 防病毒不会扫描你已排除的项目。排除的项目可能包含使你的设备易受攻击的威胁。", 20, 1101);
        ProtectionLink(view, "添加或删除排除项", "添加或删除排除项", 1163, delegate { ShowQualemexExclusions(view); });
        QualemexSideHeading(view, "通知", 1233);
        SecurityText(view, "Windows Defender 防病毒将发送有关你的设备运行状况和安全性的重要通知。你可以指定你想要的非关键通知。", 20, 1266);
        QualemexSideLink(view, "更改通知设置", 1324, 20);
    }

    private void ShowQualemexControlledAccess(Panel view) {
        SecuritySubpage(view, "勒索软件防护", delegate { ShowQualemexVirusProtection(view); }, "\uE731");
        SecurityText(view, "保护文件免受勒索软件威胁，并了解如何在遇到攻击时还原文件。", 20, 80);
        QualemexSideHeading(view, "文件夹限制访问", 145);
        SecurityText(view, "防止不友好应用程序对设备上的文件、文件夹和内存区域进行未经授权更改。", 20, 179);
        // Whether this toggle is on controls which of the following controls are visible and where
        // the recovery panel sits.
        CheckBox control = SecurityToggle(view, ControlledAccess, 235); control.Left = 20;
        LinkLabel history = QualemexSideLink(view, "阻止历史记录", 300, 20);
        Button folders = ProtectionLink(view, ProtectedFolder, ProtectedFolder, 327, delegate { ShowQualemexProtectedFolders(view); });
        LinkLabel allow = QualemexSideLink(view, "通过“文件夹限制访问”允许某个应用", 358, 20);
        // No Top is given here; the layout delegate below sets it.
        Panel recovery = new Panel { Left = 20, Width = 540, Height = 115 }; view.Controls.Add(recovery);
        Label heading = TextAt(recovery, "勒索软件数据恢复", 0, 0);
        heading.Font = new Font(Font.FontFamily, 14);
        SecurityText(recovery, "你可以在遭遇勒索软件攻击时恢复这些帐户中的文件。", 0, 34);
        ButtonAt(recovery, "设置 OneDrive", new Rectangle(0, 70, 121, 31), Color.FromArgb(204, 204, 204), Color.Black, delegate { });
        // When the toggle is on, the three controls show and recovery sits 40 pixels under the
        // allow link. When it is off, recovery sits 40 pixels under the toggle: with the toggle at
        // 235 and height 26, that is 261 + 40 = 301.
        Action layout = delegate {
            bool enabled = control.Checked;
            history.Visible = enabled; folders.Visible = enabled; allow.Visible = enabled;
            recovery.Top = (enabled ? allow.Bottom : control.Bottom) + 40;
        };
        // The handler is subscribed first and then layout runs once, so the initial state matches
        // the stored setting.
        control.CheckedChanged += delegate { layout(); };
        layout();
    }

    private Button ProtectionLink(Panel view, string text, string accessibleName, int y, Action action) {
        // Width is the client width minus 41, clamped to 280..590: a width of 500 gives 459, 700
        // gives 590 and 250 gives 280.
        Button link = ButtonAt(view, text, new Rectangle(20, y, Math.Min(590, Math.Max(280, view.ClientSize.Width - 41)), 27), Color.White, WindowsBlue, action);
        link.Padding = Padding.Empty; link.AccessibleName = accessibleName; return link;
    }

    /// <summary>
    /// Back from this page returns to the controlled-access page.
    /// </summary>
    private void ShowQualemexProtectedFolders(Panel view) {
        SecuritySubpage(view, ProtectedFolder, delegate { ShowQualemexControlledAccess(view); });
        Action refresh = null;
        refresh = delegate { ShowQualemexProtectedFolders(view); };
        // ShowDialog blocks, so refresh runs only after the editor closes. It rebuilds the page
        // whether or not a value was added.
        Link(view, "＋ 添加受保护的文件夹", 110, delegate { EditQualemexSecurityEntry("添加受保护的文件夹", ProtectedFolder, "选择或输入要保护的文件夹"); refresh(); });
        // One setting holds a single value, so at most one folder row is shown.
        ShowQualemexSecurityEntry(view, ProtectedFolder, 170, refresh);
    }

    private void ShowQualemexExclusions(Panel view) {
        SecuritySubpage(view, "排除项", delegate { ShowQualemexVirusProtection(view); });
        Action refresh = null;
        refresh = delegate { ShowQualemexExclusions(view); };
        // The menu is not added to the panel's controls, so clearing the page would not dispose
        // it. The add button's Disposed handler disposes it instead.
        ContextMenuStrip menu = new ContextMenuStrip { BackColor = Color.FromArgb(232, 232, 232), ShowImageMargin = false, Padding = new Padding(2) };
        SecurityText(view, "添加或删除需要从 Windows Defender 防病毒扫描排除的项目。", 24, 83);
        // ButtonAt gets an empty action here; the Click handler below opens the menu just under
        // the button.
        Button add = ButtonAt(view, "＋ 添加排除项", new Rectangle(22, 139, 142, 38), Color.FromArgb(238, 238, 238), Color.Black, delegate { });
        add.ContextMenuStrip = menu;
        add.Click += delegate { menu.Show(add, 0, add.Height); };
        add.Disposed += delegate { menu.Dispose(); };
        foreach (string kind in new[] { "文件", "文件夹", "文件类型", "进程" }) {
            string selected = kind;
            // "排除" + kind serves as both the dialog label and the setting key, which is the same
            // key the loop below reads.
            ToolStripItem item = menu.Items.Add(kind, null, delegate { EditQualemexSecurityEntry("排除" + selected, "排除" + selected, "选择或输入要排除的" + selected); refresh(); });
            item.AutoSize = false; item.Size = new Size(74, 29);
        }
        int top = 208;
        foreach (string kind in new[] { "文件", "文件夹", "文件类型", "进程" }) {
            ShowQualemexSecurityEntry(view, "排除" + kind, top, refresh);
            // Moves down only when the entry was drawn, mirroring the empty check in
            // ShowQualemexSecurityEntry, so set entries stack without gaps. For example, with only
            // a folder and a process set, they land at 208 and 261.
            if (Setting(SecurityEnvironment, "排除" + kind, "") != "") top += 53;
        }
    }

    /// <summary>
    /// Draws nothing for an empty value. Otherwise it shows the label and value, cut with an
    /// ellipsis at 375 pixels. The delete button clears the setting to "" and refreshes, so the row
    /// disappears.
    /// </summary>
    private void ShowQualemexSecurityEntry(Panel view, string label, int top, Action refresh) {
        string value = Setting(SecurityEnvironment, label, ""); if (value == "") return;
        Label target = new Label { Text = label + "   " + value, AccessibleName = label, AutoEllipsis = true, Bounds = new Rectangle(24, top, 375, 31), TextAlign = ContentAlignment.MiddleLeft };
        view.Controls.Add(target);
        ActionAt(view, "删除", 410, top, delegate { Set(SecurityEnvironment, label, ""); if (refresh != null) refresh(); });
    }

    /// <summary>
    /// Modal editor. The using block disposes the dialog once ShowDialog returns.
    /// </summary>
    private void EditQualemexSecurityEntry(string title, string label, string hint) {
        using (Form dialog = EditorDialog(title, new Size(625, 146))) {
            dialog.BackColor = Color.FromArgb(0, 102, 176); dialog.ForeColor = Color.White;
            // Process exclusions get their own prompt text; every other label shows the hint
            // passed in.
            Label prompt = TextAt(dialog, label == "排除进程" ? "输入进程名" : hint, 17, 16); prompt.ForeColor = Color.White;
            TextBox input = new TextBox { AccessibleName = label, Bounds = new Rectangle(18, 52, 589, 27) };
            dialog.Controls.Add(input);
            Button confirm = AddDialogButtons(dialog, "添加", delegate {
                // Confirm receives the dialog, this form, the label and the input box through
                // nested state objects. The Tag "ok" is set only on this path.
                new EditInputState { dialogState = new EditDialogState { dialog = dialog }, entry = new EditEntryState { owner = this, label = label }, input = input }.Confirm();
                dialog.Tag = "ok"; dialog.Close();
            }, "取消");
            // The add button starts disabled and stays disabled for empty or whitespace-only text.
            confirm.Enabled = false; input.TextChanged += delegate { confirm.Enabled = input.Text.Trim() != ""; };
            dialog.ShowDialog(this);
        }
    }

    /// <summary>
    /// Firewall page with one 126-pixel block per profile. Status text reads each setting with a
    /// default of "关", so a profile counts as off until it is set.
    /// </summary>
    private void ShowQualemexFirewall(Panel view) {
        SelectQualemexSecuritySection("防火墙和网络保护");
        SecuritySubpage(view, "防火墙和网络保护", delegate { ShowQualemexSecurityOverview(view); });
        SecurityText(view, "哪些人和哪些内容可以访问你的网络。", 24, 108);
        for (int i = 0; i < FirewallProfiles.Length; i++) {
            // The per-iteration local profile matters: the for-loop variable i is shared, so
            // capturing i directly would give every delegate its final value.
            string profile = FirewallProfiles[i]; int y = 151 + i * 126;
            Link(view, profile, y, delegate { ShowQualemexFirewallProfile(view, profile); });
            SecurityText(view, Setting(QualemexSecurityEnvironment, profile + "防火墙", "关") == "开" ? "防火墙已打开。" : "防火墙已关闭。", 24, y + 37);
            // Writes "开", then rebuilds the page so the status text updates.
            ActionAt(view, "打开", 24, y + 63, delegate { Set(QualemexSecurityEnvironment, profile + "防火墙", "开"); ShowQualemexFirewall(view); });
        }
    }

    private void ShowQualemexFirewallProfile(Panel view, string profile) {
        SecuritySubpage(view, profile, delegate { ShowQualemexFirewall(view); });
        SecurityText(view, "管理当前网络的保护设置。", 24, 107);
        TextAt(view, "活动" + profile, 24, 155);
        SecurityText(view, "网络", 24, 193);
        TextAt(view, "Windows Defender 防火墙", 24, 245);
        SecurityText(view, "在此网络上时，有助于保护设备。", 24, 278);
        CheckBox firewall = SecurityToggle(view, profile + "防火墙", 312);
        TextAt(view, "传入连接", 24, 377);
        SecurityText(view, "在此网络上时阻止传入连接。", 24, 407);
        CheckBox block = PreferenceCheck(view, QualemexSecurityEnvironment, profile + "阻止所有传入连接", "阻止所有传入连接，包括位于允许应用列表中的应用", 444);
        // The block checkbox starts disabled when the firewall toggle is off and follows the
        // toggle after that.
        block.Enabled = firewall.Checked;
        firewall.CheckedChanged += delegate { block.Enabled = firewall.Checked; };
    }

    private void SecuritySubpage(Panel view, string title, Action back, string glyph = null) {
        // The reset comes first because it disposes the old controls. After that, the page
        // background, back action and back button are set.
        ResetQualemexSecurityPage(view); view.BackColor = Color.White; securityReturn = back; securityBack.Enabled = true;
        // An optional icon glyph at x 20 pushes the heading from x 24 to x 60.
        if (glyph != null) TextAt(view, glyph, 20, 27).Font = new Font("Segoe MDL2 Assets", 17);
        Heading(view, title, glyph == null ? 24 : 60, 24);
    }

    private void ResetQualemexSecurityPage(Panel view) {
        // Scrolling back to the top first means the new controls' fixed coordinates map to panel
        // positions rather than to a scrolled offset.
        view.AutoScrollPosition = Point.Empty;
        // Runs in reverse because Dispose removes each control from the collection and shifts the
        // indices that follow.
        for (int i = view.Controls.Count - 1; i >= 0; i--) if (!ReferenceEquals(view.Controls[i], securityHelp)) view.Controls[i].Dispose();
        LayoutQualemexSecurityHelp(view, securityHelp);
    }

    /// <summary>
    /// securityHelp's parent is cast to Panel and used as the page area.
    /// </summary>
    private void OpenInSecurityContent(Action<Panel> open) { open((Panel)securityHelp.Parent); }

    private void AddSecurityHelp(Panel panel, int y, string caption, string text) {
        TextAt(panel, caption, 12, y);
        LinkLabel link = new LinkLabel { Text = text, Location = new Point(12, y + 27), AutoSize = true, LinkColor = WindowsBlue };
        // Dispatches on the link's own text; text that matches no case does nothing.
        link.LinkClicked += delegate { switch (text) {
            case "添加或删除排除项": case "管理受控文件夹访问权限": case "添加或删除受保护文件夹": OpenInSecurityContent(content => ShowQualemexVirusProtection(content)); break;
            case "病毒和威胁防护设置": OpenInSecurityContent(content => ShowQualemexProtectionSettings(content)); break;
            case "实时保护": OpenInSecurityContent(content => ShowQualemexVirusProtection(content)); break;
            case "查看设备安全设置": OpenInSecurityContent(content => ShowQualemexFirewall(content)); break;
            case "管理设置": OpenInSecurityContent(content => ShowQualemexProtectionSettings(content)); break;
            case "添加或删除受保护的文件夹": OpenInSecurityContent(content => ShowQualemexVirusProtection(content)); break;
        } }; panel.Controls.Add(link);
    }

    private CheckBox SecurityToggle(Panel view, string key, int y) {
        // The "security" environment stores controlled access as "开启"/"关闭", defaults to on and
        // writes back in the same words. Every other case defaults to "关" and writes "开"/"关".
        bool legacyAccess = SecurityEnvironment == "security" && key == ControlledAccess;
        // Either "开" or "开启" counts as checked, so values in either form read correctly.
        string value = Setting(SecurityEnvironment, key, legacyAccess ? "开启" : "关"); NetworkToggle toggle = new NetworkToggle { AccessibleName = key, BackColor = Color.White, Bounds = new Rectangle(24, y, 84, 26), Checked = value == "开" || value == "开启" };
        toggle.CheckedChanged += delegate { Set(SecurityEnvironment, key, legacyAccess ? (toggle.Checked ? "开启" : "关闭") : (toggle.Checked ? "开" : "关")); };
        view.Controls.Add(toggle);
        return toggle;
    }

    /// <summary>
    /// Gray label that wraps at 515 pixels wide; a MaximumSize height of 0 leaves its height
    /// unlimited.
    /// </summary>
    private static void SecurityText(Control view, string text, int x, int y) { view.Controls.Add(new Label { Text = text, ForeColor = Color.DimGray, AutoSize = true, MaximumSize = new Size(515, 0), Location = new Point(x, y) }); }
}
