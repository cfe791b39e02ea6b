/*
 * Builds the network and VPN screens of a simulated Windows settings UI. These include Control
 * Panel style adapter and protocol dialogs, a settings-app network page with a left navigation
 * list and a back rail, the VPN overview, and the add/edit VPN editor. Values are read and written
 * through Setting/Set and ReadQualemexSetting, so each dialog reopens showing what was last
 * confirmed. Several branches depend on question.environment, notably "vpn", "endaddress" and
 * "qualemex-ethernet". The network page fills a shared NetworkNavigation object with its views and
 * delegates before any navigation row is built or the first page is shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;

#pragma warning disable CS8618, CS8622

internal sealed partial class WindowsTaskWindow : Form {
    /// <summary>
    /// The toggle's state lives in UpdateSettings under its accessible name. It starts checked only
    /// when the stored value is "开", so a missing value (default "关") means unchecked. Every change
    /// writes "开" or "关" back immediately rather than on a confirm button.
    /// </summary>
    private CheckBox QualemexSideToggle(Panel page, string name, int y, bool enabled) {
        var control = new NetworkToggle {
            AccessibleName = name,
            Bounds = new Rectangle(20, y, 88, 28),
            Enabled = enabled,
            Checked = Setting(UpdateSettings, name, "关") == "开",
            BackColor = Color.White
        };
        control.CheckedChanged += delegate { Set(UpdateSettings, name, control.Checked ? "开" : "关"); };
        page.Controls.Add(control);
        return control;
    }

    /// <summary>
    /// AutoSize with MaximumSize width 422 and height 0 lets long text wrap at 422 px while growing
    /// in height; secondary text is drawn dim gray.
    /// </summary>
    private void QualemexSideText(Panel page, string text, int y, bool secondary = false, int x = 20) {
        page.Controls.Add(new Label { Text = text, Location = new Point(x, y), AutoSize = true, MaximumSize = new Size(422, 0), ForeColor = secondary ? Color.DimGray : Color.Black });
    }

    private void QualemexSideHeading(Panel page, string text, int y) {
        page.Controls.Add(new Label { Text = text, Location = new Point(20, y), AutoSize = true, Font = new Font(Font.FontFamily, 14) });
    }

    /// <summary>
    /// The button is created with an empty click delegate, so any behaviour must be attached by the
    /// caller to the returned button.
    /// </summary>
    private Button QualemexSideButton(Panel page, string name, int y, int width = 88) {
        return ButtonAt(page, name, new Rectangle(20, y, width, 31), Color.FromArgb(204, 204, 204), Color.Black, delegate {});
    }

    private LinkLabel QualemexSideLink(Panel page, string text, int y, int x = 20) {
        var link = new LinkLabel { Text = text, AutoSize = true, Location = new Point(x, y), LinkColor = WindowsBlue, LinkBehavior = LinkBehavior.HoverUnderline };
        page.Controls.Add(link);
        return link;
    }

    /// <summary>
    /// The adapter tile and the "状态" menu item share one status action. It reads ip, gateway and
    /// dns1 each time it runs, so the message reflects the settings current at click time.
    /// </summary>
    private void OpenConnections() {
        using (var connections = EditorDialog("网络连接", new Size(670, 385))) {
            connections.BackColor = Color.White;
            TextAt(connections, "←       控制面板   ›   网络和 Internet   ›   网络连接", 15, 17);
            var ethernet = ButtonAt(connections, "以太网", new Rectangle(20, 67, 242, 62), Color.AliceBlue, Color.Black, delegate {});
            Action status = delegate { Info("以太网 状态", "已连接" + Environment.NewLine + ReadQualemexSetting("ip") + Environment.NewLine + "网关 " + ReadQualemexSetting("gateway") + Environment.NewLine + "IPv4 DNS " + ReadQualemexSetting("dns1")); };
            ethernet.Click += delegate { status(); };
            var menu = new ContextMenuStrip();
            menu.Items.Add("状态", null, delegate { status(); });
            menu.Items.Add("属性", null, delegate { AdapterProperties(connections); });
            ethernet.ContextMenuStrip = menu;
            // The context menu is not part of the dialog's control tree, so it is disposed
            // together with the button that uses it.
            ethernet.Disposed += delegate { menu.Dispose(); };
            connections.ShowDialog(this);
        }
    }

    private void Info(string title, string text) {
        MessageBox.Show(this, text, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// The properties button starts disabled and is enabled only once a row is selected. This keeps
    /// SelectedItem non-null whenever its handler runs.
    /// </summary>
    private void AdapterProperties(Form owner) {
        using (var dialog = EditorDialog("以太网 属性", new Size(433, 395))) {
            TextAt(dialog, "网络", 15, 16);
            TextAt(dialog, "此连接使用下列项目：", 18, 70);
            var protocols = new ListBox { AccessibleName = "网络协议", Bounds = new Rectangle(18, 102, 395, 154) };
            dialog.Controls.Add(protocols);
            protocols.Items.AddRange(new[] { "Microsoft 网络客户端", "Internet 协议版本 4 (TCP/IPv4)", "Internet 协议版本 6 (TCP/IPv6)" });
            var open = ActionAt(dialog, "属性", 280, 268, delegate {
                // The choice is made by substring: an item containing "IPv4" opens the IPv4
                // dialog, one containing "IPv6" opens the IPv6 dialog, and the client entry only
                // shows a message.
                string item = protocols.SelectedItem.ToString();
                if (item.Contains("IPv4")) ProtocolProperties(dialog, true);
                else if (item.Contains("IPv6")) ProtocolProperties(dialog, false);
                else Info("Microsoft 网络客户端", "已安装 Microsoft 网络客户端属性");
            });
            open.Enabled = false;
            protocols.SelectedIndexChanged += delegate { open.Enabled = protocols.SelectedIndex >= 0; };
            // Double-click acts only when a selection has already enabled the button, so
            // double-clicking empty space does nothing.
            protocols.DoubleClick += delegate { if (open.Enabled) open.PerformClick(); };
            // Confirm here only closes the dialog; this dialog stores nothing itself.
            AddDialogButtons(dialog, "确定", dialog.Close, "取消");
            dialog.ShowDialog(owner);
        }
    }

    private void ProtocolProperties(Form owner, bool ipv4) {
        string version = ipv4 ? "4" : "6";
        // Values are kept under "endaddress" when that is the environment and under "adapter"
        // otherwise. For example, environment "vpn" reads and writes the "adapter" store.
        string environment = question.environment == "endaddress" ? question.environment : "adapter";
        using (var dialog = EditorDialog("Internet 协议版本 " + version + " (TCP/IPv" + version + ") 属性", new Size(470, 460))) {
            var tabs = new TabControl { Bounds = new Rectangle(8, 8, 454, 389) };
            var general = new TabPage("常规");
            tabs.TabPages.Add(general);
            dialog.Controls.Add(tabs);
            var auto = new RadioButton { Text = "自动获得 IPv" + version + " 地址", Bounds = new Rectangle(18, 25, 370, 30), Checked = true };
            var manual = new RadioButton { Text = "使用下面的 IPv" + version + " 地址", Bounds = new Rectangle(18, 60, 370, 30) };
            general.Controls.Add(auto);
            general.Controls.Add(manual);
            string[] names = { "IP 地址", "子网掩码", "默认网关", "首选 DNS", "备用 DNS", "首选 WINS", "备用 WINS" };
            var boxes = new IPv4AddressBox[names.Length];
            // The checkbox is added to a page only in the IPv6 branch, yet the confirm handler
            // writes its state in both cases.
            var validation = new CheckBox { Text = "退出时验证设置", AccessibleName = "退出时验证设置", Bounds = new Rectangle(20, 294, 300, 32), Checked = Setting(environment, "退出时验证设置", "否") == "是" };
            var prefix = new TextBox { AccessibleName = "子网前缀长度", Bounds = new Rectangle(176, 146, 211, 28), Text = Setting(environment, "子网前缀长度", "") };
            // custom stays null for IPv6, which is why the confirm handler tests it for null.
            RadioButton custom = null;
            if (ipv4) {
                var alternate = new TabPage("备用配置");
                tabs.TabPages.Add(alternate);
                var automaticPrivate = new RadioButton { Text = "自动专用 IP 地址", Bounds = new Rectangle(15, 7, 340, 26), Checked = true };
                custom = new RadioButton { Text = "用户配置", AccessibleName = "用户配置", Bounds = new Rectangle(15, 38, 330, 26) };
                alternate.Controls.Add(automaticPrivate);
                alternate.Controls.Add(custom);
                // Seven label/box pairs are placed 37 px apart on the alternate tab. For example,
                // index 2 (默认网关) puts its label at y 155 and its box at y 150.
                for (int index = 0; index < names.Length; index++) {
                    TextAt(alternate, names[index], 20, 81 + index * 37);
                    boxes[index] = new IPv4AddressBox { AccessibleName = names[index], Text = Setting(environment, names[index], ""), Bounds = new Rectangle(185, 76 + index * 37, 208, 26) };
                    alternate.Controls.Add(boxes[index]);
                }
                // "用户配置" is preselected when any stored address is non-empty, and the boxes are
                // editable only while it is checked.
                custom.Checked = boxes.Any(delegate(IPv4AddressBox b) { return b.Text.Length > 0; });
                foreach (var box in boxes) box.Enabled = custom.Checked;
                custom.CheckedChanged += delegate { foreach (var box in boxes) box.Enabled = custom.Checked; };
                // Under "endaddress" a change of the manual radio sets the boxes' enabled state to
                // match it. In any other environment the expression is always true, so the change
                // enables every box.
                manual.CheckedChanged += delegate { foreach (var box in boxes) box.Enabled = question.environment != "endaddress" || manual.Checked; };
                TextAt(general, "自动获得 DNS 服务器地址", 25, 158);
            } else {
                var ip = new TextBox { AccessibleName = "IPv6 地址", Bounds = new Rectangle(176, 108, 211, 28), Text = Setting(environment, "IPv6 地址", "") };
                TextAt(general, "IPv6 地址", 38, 110);
                general.Controls.Add(ip);
                TextAt(general, "子网前缀长度", 38, 148);
                general.Controls.Add(prefix);
                general.Controls.Add(validation);
                // Manual is preselected when either stored IPv6 value is non-empty, and both
                // fields follow that radio's state from then on.
                manual.Checked = prefix.Text.Length > 0 || ip.Text.Length > 0;
                ip.Enabled = prefix.Enabled = manual.Checked;
                manual.CheckedChanged += delegate { ip.Enabled = prefix.Enabled = manual.Checked; };
                // The tag lets the confirm handler find this branch-local textbox again among the
                // general tab's controls.
                ip.Tag = "IPv6 地址";
            }
            // Nothing is stored until confirm. For IPv4, each box is saved with its text if manual
            // or 用户配置 is checked, otherwise as blank. The prefix and IPv6 address are saved blank
            // unless manual is checked. For example, IPv4 with 用户配置 on and manual off saves every
            // box's text and an empty prefix.
            AddDialogButtons(dialog, "确定", delegate {
                Set(environment, "退出时验证设置", validation.Checked ? "是" : "否");
                if (ipv4 && names.Length > 0) foreach (var box in boxes) Set(environment, box.AccessibleName, manual.Checked || (custom != null && custom.Checked) ? box.Text : "");
                // In the IPv4 case no tagged textbox exists, so ip is null and the stored IPv6
                // address is left untouched.
                var ip = general.Controls.OfType<TextBox>().FirstOrDefault(delegate(TextBox candidate) { return Equals(candidate.Tag, "IPv6 地址"); });
                Set(environment, "子网前缀长度", manual.Checked ? prefix.Text : "");
                if (ip != null) Set(environment, "IPv6 地址", manual.Checked ? ip.Text : "");
                dialog.Close();
            }, "取消");
            dialog.ShowDialog(owner);
        }
    }

    /// <summary>
    /// The view is cleared and rebuilt on each call. body is added before nav, so the left-docked
    /// nav takes its 318 px first and the fill-docked body takes the remaining space.
    /// </summary>
    private void ShowQualemexNetwork(Panel view, bool imported) {
        Clear(view);
        if (imported) Text = QualemexSettingsTitle;
        QualemexScrollChrome.MatchWindowBorder(Handle);
        var nav = new Panel { Dock = DockStyle.Left, Width = 318, BackColor = Color.FromArgb(229, 229, 229), Name = "network-navigation" };
        var body = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
        view.Controls.Add(body);
        view.Controls.Add(nav);
        var rail = new Panel { Dock = DockStyle.Top, Height = 103, BackColor = Color.White };
        // All per-page state shared by the navigation callbacks (window, view, panels, rail, rows)
        // is collected in this one object.
        var navigation = new NetworkNavigation { window = this, view = view, imported = imported, nav = nav, body = body, rail = rail, rows = new List<Button>() };
        AddQualemexSettingsBack(nav, "返回设置", navigation.ReturnToLauncher);
        QualemexLauncherRow(nav, "主页", null, "\uE80F", new Rectangle(0, 49, 318, 47), nav.BackColor, Color.Black, navigation.ReturnToLauncher);
        AddQualemexLauncherSearch(nav, new Rectangle(11, 104, 291, 32), new string[0], new Action<string>(delegate { }));
        TextAt(nav, "网络和 Internet", 11, 159).Font = new Font(Font, FontStyle.Bold);
        AddQualemexSettingsBack(rail, "返回", navigation.GoBack);
        var home = ButtonAt(rail, "\uE80F", new Rectangle(8, 48, 32, 32), Color.White, Color.Black, navigation.ReturnToLauncher);
        home.Font = new Font("Segoe MDL2 Assets", 16);
        home.Padding = Padding.Empty;
        home.AccessibleName = "主页";
        Heading(rail, "网络", 54, 47);
        // The subpage title label is found as the rail's last Label, which relies on the heading
        // having just been added there.
        navigation.subpageTitle = rail.Controls.OfType<Label>().Last();
        navigation.networkPages = QualemexSettings.Pages("qualemex-network");
        // Single throws unless exactly one ethernet page is titled "编辑 IP 设置".
        navigation.ipPage = QualemexSettings.Pages("qualemex-ethernet").Single(page => page.title == "编辑 IP 设置");
        // These delegates must be assigned before the actions array below is built, because that
        // array copies the delegate values at creation time.
        navigation.open = navigation.OpenPage; navigation.profile = navigation.ShowProfile; navigation.overview = navigation.profileBack = navigation.ShowEthernet; navigation.status = navigation.ShowStatus; navigation.vpnOverview = navigation.ShowVpn;
        navigation.dataUsage = navigation.ShowDataUsage; navigation.usageDetails = navigation.ShowUsageDetailsPage; navigation.dial = navigation.ShowDial; navigation.select = navigation.SelectEntry; navigation.reset = navigation.ResetBody;
        nav.Disposed += navigation.DisposeRail;
        string[] titles = { "状态", "以太网", "拨号", "VPN", "数据使用量", "代理" };
        string[] icons = { "\uE968", "\uE839", "\uE717", "\uE705", "\uE916", "\uE774" };
        Action[] actions = { navigation.status, navigation.overview, navigation.dial, navigation.vpnOverview, navigation.dataUsage, navigation.ShowProxy };
        Action ethernet = navigation.ShowOverviewFromProfile;
        // Six rows are built 48 px apart from y 201; for example, index 3 "VPN" sits at y 345. Row
        // 1 uses ShowOverviewFromProfile instead of the plain overview. Each row gets a
        // NavigationMarker paint handler keyed by its title and is recorded in navigation.rows.
        for (int index = 0; index < titles.Length; index++) {
            Action action = actions[index];
            if (index == 1) action = ethernet;
            string name = titles[index];
            var row = QualemexLauncherRow(nav, name, null, icons[index], new Rectangle(0, 201 + index * 48, 318, 48), nav.BackColor, Color.Black, action);
            row.Paint += new NavigationMarker { navigation = navigation, name = name }.Paint;
            navigation.rows.Add(row);
        }
        // The first page shown is Ethernet when the environment is "qualemex-ethernet", and Status
        // otherwise.
        if (question.environment == "qualemex-ethernet") navigation.overview(); else navigation.status();
    }

    /// <summary>
    /// The add tile sits at top 0, and a tile for the stored connection follows at top 60 when
    /// vpnName is not blank. In the "vpn" environment that tile toggles a hidden edit/delete panel
    /// at y 116; elsewhere it runs the advanced action.
    /// </summary>
    private void AddVpnOverview(Panel content, Action add, Action advanced, Action edit, Action refresh) {
        AddVpnTile(content, "添加 VPN 连接", true, 0, add);
        string existing = ReadQualemexSetting("vpnName");
        bool hasExisting = !string.IsNullOrWhiteSpace(existing);
        if (hasExisting) {
            if (question.environment == "vpn") {
                Panel actions = new Panel { Bounds = new Rectangle(18, 116, 379, 35), Visible = false };
                content.Controls.Add(actions);
                AddVpnTile(content, existing, false, 60, delegate { actions.Visible = !actions.Visible; });
                DisplayButton(actions, "编辑连接", 0, 0, edit);
                // Deleting blanks every vpn* key once confirmed, which the blank check above treats as no
                // connection. The overview is rebuilt, or the window closes when there is no
                // refresh action.
                DisplayButton(actions, "删除连接", 101, 0, new VpnRemoval { window = this, refresh = refresh ?? new Action(Close) }.Remove);
            } else AddVpnTile(content, existing, false, 60, advanced);
        }
        // With an existing connection every advanced item moves down 60 px. For example, the
        // heading goes from 119 to 179 and the roaming toggle from 250 to 310.
        int advancedTop = hasExisting ? 119 + 60 : 119;
        DisplayCaption(content, "高级选项", 18, advancedTop, true);
        DisplayCaption(content, "允许通过按流量计费的网络进行 VPN 连接", 18, advancedTop + 43);
        DisplayToggle(content, "允许通过按流量计费的网络进行 VPN 连接", "vpnMeter", 18, advancedTop + 66, "关");
        DisplayCaption(content, "允许漫游时进行 VPN 连接", 18, advancedTop + 108);
        DisplayToggle(content, "允许漫游时进行 VPN 连接", "vpnRoam", 18, advancedTop + 131, "关");
        AddEthernetRelated(content);
    }

    /// <summary>
    /// Each tile is an empty-text button whose symbol and title are painted on it. The symbol font
    /// is created once per tile and disposed with the tile, while brushes are created and disposed
    /// on each paint.
    /// </summary>
    private void AddVpnTile(Panel content, string title, bool add, int top, Action click) {
        var tile = ButtonAt(content, "", new Rectangle(18, top, 379, 60), Color.White, Color.Black, click);
        tile.AccessibleName = title;
        tile.FlatAppearance.MouseOverBackColor = Color.FromArgb(240, 240, 240);
        var symbolFont = new Font(add ? Font.FontFamily : new FontFamily("Segoe MDL2 Assets"), add ? 27f : 22f);
        tile.Disposed += delegate { symbolFont.Dispose(); };
        tile.Paint += delegate(object sender, PaintEventArgs e) {
            var button = (Button)sender;
            using (SolidBrush symbolBrush = new SolidBrush(WindowsBlue)) e.Graphics.DrawString(add ? "+" : "\uE839", symbolFont, symbolBrush, add ? 19 : 20, 15);
            // The title rectangle starts at x 56 or 58 and is button width minus 70 wide. A 379 px
            // tile therefore gives the text 309 px, wrapping within 40 px of height.
            using (SolidBrush titleBrush = new SolidBrush(Color.Black)) e.Graphics.DrawString(title, button.Font, titleBrush, new Rectangle(add ? 56 : 58, 10, button.Width - 70, 40));
        };
    }

    private void ShowVpnConnectionEditor(Panel body, QualemexSettingPage page, Action close, bool editing = false) {
        var fields = BlueNetworkEditor(body, 651);
        var editor = new VpnEditor { fields = fields, window = this, close = close, editing = editing };
        // saved turns a missing stored value into "", so every field starts with text rather than
        // null.
        Func<string, string> saved = key => editor.Stored(key) ?? "";
        BlueDialogText(fields, editing ? "编辑 VPN 连接" : "添加 VPN 连接", 0, 8, 18);
        var provider = VpnEditorChoice(fields, page, "vpnProvider", 58);
        // When editing, the provider selector is forced to its first option.
        if (editing) provider.SelectedIndex = 0;
        var name = BlueNetworkInput(fields, "连接名称", saved("vpnName"), 140, false, 340);
        name.Name = "field-vpnName";
        var host = BlueNetworkInput(fields, "服务器名称或地址", saved("vpnHost"), 225, false, 340);
        host.Name = "field-vpnHost";
        var typeRow = new Panel { Bounds = new Rectangle(0, 310, 344, 60) };
        fields.Controls.Add(typeRow);
        var type = VpnEditorChoice(typeRow, page, "vpnType", 0);
        var stored = saved("vpnType");
        // Short stored type names are mapped to the option labels shown in the list. For example,
        // "PPTP" selects "点对点隧道协议(PPTP)". Any value that matches no option leaves SelectedIndex at
        // -1 and falls back to the first option.
        if (stored == "PPTP") stored = "点对点隧道协议(PPTP)";
        else if (stored == "SSTP") stored = "安全套接字隧道协议(SSTP)";
        else if (stored == "L2TP/IPsec 与证书") stored = "使用证书的 L2TP/IPsec";
        type.SelectedItem = stored ?? "自动";
        if (type.SelectedIndex < 0) type.SelectedIndex = 0;
        // The key, login and account panels get a size but no position; their placement is left to
        // ArrangeFields, which runs from the update handler.
        var keyRow = new Panel { Size = new Size(344, 56) };
        fields.Controls.Add(keyRow);
        var key = BlueNetworkInput(keyRow, "预共享秘钥", saved("vpnKey"), 0, true, 340);
        var loginRow = new Panel { Size = new Size(344, 60) };
        fields.Controls.Add(loginRow);
        var login = VpnEditorChoice(loginRow, page, "vpnLogin", 0);
        login.SelectedItem = saved("vpnLogin") ?? "用户名和密码";
        if (login.SelectedIndex < 0) login.SelectedIndex = 0;
        var account = new Panel { Size = new Size(344, 141) };
        fields.Controls.Add(account);
        var user = BlueNetworkInput(account, "用户名(可选)", saved("vpnUser"), 0, false, 340);
        var password = BlueNetworkInput(account, "密码(可选)", saved("vpnPass"), 84, true, 340);
        user.Name = "field-vpnUser"; password.Name = "field-vpnPass";
        // In the "vpn" environment the two account fields get the accessible names "用户名" and "密码".
        if (question.environment == "vpn") { user.AccessibleName = "用户名"; password.AccessibleName = "密码"; }
        var remember = BlueNetworkRemember(fields, 565, saved("vpnRemember") == "开");
        var footer = new Panel { Size = new Size(624, 36) };
        fields.Controls.Add(footer);
        // The editor's fields are filled before Save is wired and before update runs, since both
        // read them.
        editor.provider = provider; editor.name = name; editor.host = host; editor.typeRow = typeRow; editor.type = type; editor.keyRow = keyRow; editor.key = key;
        editor.loginRow = loginRow; editor.login = login; editor.account = account; editor.user = user; editor.password = password; editor.remember = remember; editor.footer = footer;
        AddBlueNetworkEditorButtons(footer, 0, editor.Save, close);
        // The key field is enabled only when the connection type text contains "预共享". The account
        // panel is shown only for the "用户名和密码" sign-in choice, and the layout is then rearranged
        // around the visible rows.
        EventHandler update = delegate {
            key.Enabled = type.SelectedIndex >= 0 && type.Text.Contains("预共享");
            account.Visible = login.SelectedIndex >= 0 && login.Text == "用户名和密码";
            editor.ArrangeFields(fields, EventArgs.Empty);
        };
        provider.SelectedIndexChanged += update;
        type.SelectedIndexChanged += update;
        login.SelectedIndexChanged += update;
        // Running update once at the start makes the initial enabled and visible states match the
        // stored values before any selection changes.
        update(fields, EventArgs.Empty);
    }

    private ComboBox VpnEditorChoice(Control parent, QualemexSettingPage page, string key, int top) {
        // Single throws unless the page defines exactly one field with this key. The field's label
        // is drawn at top, and the combo box is placed 22 px below it with the Name "field-" plus
        // the key.
        var field = page.fields.Single(candidate => candidate.key == key);
        BlueDialogText(parent, field.label, 0, top, 10);
        var choice = new QualemexDateComboBox(true, false) {
            Bounds = new Rectangle(0, top + 22, 340, 32),
            ClosedSelectionHeight = 24,
            AccessibleName = field.label,
            Name = "field-" + key,
            RepaintClosedSelection = true
        };
        choice.Items.AddRange(field.options);
        parent.Controls.Add(choice);
        return choice;
    }

    private static Label NetworkDescription(string text, int size) {
        // The bottom margin of 12 spaces consecutive descriptions inside a top-down stack.
        return new Label { Text = text, Font = new Font("Microsoft YaHei UI", size), AutoSize = true, Margin = new Padding(0, 0, 0, 12) };
    }

    /// <summary>
    /// The stack lays children out in one vertical column without wrapping and scrolls when they
    /// overflow; its first child is the title at size 24.
    /// </summary>
    private static FlowLayoutPanel NetworkStack(Control host, string title) {
        var stack = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(23, 12, 20, 12), BackColor = Color.White };
        host.Controls.Add(stack);
        stack.Controls.Add(NetworkDescription(title, 24));
        return stack;
    }

    /// <summary>
    /// The panel is kept covering the host below its top 72 px, for example a 400×600 host gives
    /// bounds (0, 72, 400, 528). It is re-placed whenever the host or the fields resize, and both
    /// handlers are removed when the panel is disposed.
    /// </summary>
    private static void PlaceNetworkPanel(Panel host, Panel panel, Control fields) {
        host.Controls.Add(panel);
        panel.BringToFront();
        Action place = delegate { panel.Bounds = new Rectangle(0, 72, host.Width, host.Height - 72); };
        EventHandler resize = delegate { place(); };
        host.SizeChanged += resize;
        fields.SizeChanged += resize;
        panel.Disposed += delegate { host.SizeChanged -= resize; fields.SizeChanged -= resize; };
        place();
    }
}
