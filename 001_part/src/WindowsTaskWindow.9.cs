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
    /// Toggle state is stored as "开" or "关". A missing value defaults to "关", and any value other
    /// than "开" reads as unchecked.
    /// </summary>
    private CheckBox QualemexSideToggle(Panel page, string name, int y, bool enabled) {
        var control = new NetworkToggle {
            AccessibleName = name,
            Bounds = new Rectangle(20, y, 88, 28),
            Enabled = enabled,
            Checked = Setting(UpdateSettings, name, "关") == "开",
            BackColor = Color.White
        };
        // Every change is written at once, without waiting for a confirm button.
        control.CheckedChanged += delegate { UpdateSetting(UpdateSettings, name, control.Checked ? "开" : "关", true); };
        page.Controls.Add(control);
        return control;
    }

    private void QualemexSideText(Panel page, string text, int y, bool secondary = false, int x = 20) {
        // A maximum width of 422 with height 0 makes AutoSize wrap at 422 px and grow downward.
        page.Controls.Add(new Label { Text = text, Location = new Point(x, y), AutoSize = true, MaximumSize = new Size(422, 0), ForeColor = secondary ? Color.DimGray : Color.Black });
    }

    private void QualemexSideHeading(Panel page, string text, int y) {
        page.Controls.Add(new Label { Text = text, Location = new Point(20, y), AutoSize = true, Font = new Font(Font.FontFamily, 14) });
    }

    private Button QualemexSideButton(Panel page, string name, int y, int width = 88) {
        // The click does nothing here, so callers attach behaviour to the returned button.
        return ButtonAt(page, name, new Rectangle(20, y, width, 31), Color.FromArgb(204, 204, 204), Color.Black, delegate {});
    }

    private LinkLabel QualemexSideLink(Panel page, string text, int y, int x = 20) {
        var link = new LinkLabel { Text = text, AutoSize = true, Location = new Point(x, y), LinkColor = WindowsBlue, LinkBehavior = LinkBehavior.HoverUnderline };
        page.Controls.Add(link);
        return link;
    }

    private void OpenConnections() {
        using (var connections = EditorDialog("网络连接", new Size(670, 385))) {
            connections.BackColor = Color.White;
            TextAt(connections, "←       控制面板   ›   网络和 Internet   ›   网络连接", 15, 17);
            var ethernet = ButtonAt(connections, "以太网", new Rectangle(20, 67, 242, 62), Color.AliceBlue, Color.Black, delegate {});
            // One status action serves both the click and the context menu item.
            Action status = delegate { Info("以太网 状态", "已连接" + Environment.NewLine + question.Message("IP address") + Environment.NewLine + "网关 " + question.Message("Gateway IP address") + Environment.NewLine + "IPv4 DNS " + question.Message("IPv4 DNS servers")); };
            ethernet.Click += delegate { status(); };
            var menu = new ContextMenuStrip();
            menu.Items.Add("状态", null, delegate { status(); });
            menu.Items.Add("属性", null, delegate { AdapterProperties(connections); });
            ethernet.ContextMenuStrip = menu;
            // The menu is disposed together with the button, so its lifetime ends with this
            // dialog.
            ethernet.Disposed += delegate { menu.Dispose(); };
            connections.ShowDialog(this);
        }
    }

    private void AdapterProperties(Form owner) {
        using (var f = EditorDialog("以太网 属性", new Size(433, 395))) {
            TextAt(f, "网络", 15, 16);
            TextAt(f, "此连接使用下列项目：", 18, 70);
            var protocols = new ListBox { AccessibleName = "网络协议", Bounds = new Rectangle(18, 102, 395, 154) };
            f.Controls.Add(protocols);
            protocols.Items.AddRange(new[] { "Microsoft 网络客户端", "Internet 协议版本 4 (TCP/IPv4)", "Internet 协议版本 6 (TCP/IPv6)" });
            var open = ActionAt(f, "属性", 280, 268, delegate {
                // SelectedItem is non-null here, because the button is enabled only while
                // SelectedIndex >= 0 and double-click goes through the same check.
                string item = protocols.SelectedItem.ToString();
                // Items are matched by substring. The network client item contains neither "IPv4"
                // nor "IPv6", so it falls to the message.
                if (item.Contains("IPv4")) ProtocolProperties(f, true);
                else if (item.Contains("IPv6")) ProtocolProperties(f, false);
                else Info("Microsoft 网络客户端", "已安装 Microsoft 网络客户端属性");
            });
            open.Enabled = false;
            protocols.SelectedIndexChanged += delegate { open.Enabled = protocols.SelectedIndex >= 0; };
            protocols.DoubleClick += delegate { if (open.Enabled) open.PerformClick(); };
            // OK only closes the dialog. Nothing is saved from this dialog.
            AddDialogButtons(f, "确定", f.Close, "取消");
            f.ShowDialog(owner);
        }
    }

    private void ProtocolProperties(Form owner, bool ipv4) {
        // "4" or "6" fills the title and labels, for example "Internet 协议版本 4 (TCP/IPv4) 属性".
        string name = ipv4 ? "4" : "6";
        using (var f = EditorDialog("Internet 协议版本 " + name + " (TCP/IPv" + name + ") 属性", new Size(470, 460))) {
            var tabs = new TabControl { Bounds = new Rectangle(8, 8, 454, 389) };
            var general = new TabPage("常规");
            tabs.TabPages.Add(general);
            f.Controls.Add(tabs);
            var auto = new RadioButton { Text = "自动获得 IPv" + name + " 地址", Bounds = new Rectangle(18, 25, 370, 30), Checked = true };
            var manual = new RadioButton { Text = "使用下面的 IPv" + name + " 地址", Bounds = new Rectangle(18, 60, 370, 30) };
            general.Controls.Add(auto);
            general.Controls.Add(manual);
            string[] names = { "IP 地址", "子网掩码", "默认网关", "首选 DNS", "备用 DNS", "首选 WINS", "备用 WINS" };
            // boxes stays all null in the IPv6 branch. The OK handler reads it only when ipv4 is
            // true.
            var boxes = new TextBoxBase[names.Length];
            // validation and prefix are created for both versions but shown only for IPv6. For
            // IPv4 the OK handler writes back the value that was loaded here.
            var validation = new CheckBox { Text = "退出时验证设置", AccessibleName = "退出时验证设置", Bounds = new Rectangle(20, 294, 300, 32), Checked = Setting("adapter", "退出时验证设置", "否") == "是" };
            var prefix = new TextBox { AccessibleName = "子网前缀长度", Bounds = new Rectangle(176, 146, 211, 28), Text = Setting("adapter", "子网前缀长度", "") };
            RadioButton custom = null;
            if (ipv4) {
                var alternate = new TabPage("备用配置");
                tabs.TabPages.Add(alternate);
                var auto6 = new RadioButton { Text = "自动专用 IP 地址", Bounds = new Rectangle(15, 7, 340, 26), Checked = true };
                custom = new RadioButton { Text = "用户配置", AccessibleName = "用户配置", Bounds = new Rectangle(15, 38, 330, 26) };
                alternate.Controls.Add(auto6);
                alternate.Controls.Add(custom);
                for (int index = 0; index < names.Length; index++) {
                    TextAt(alternate, names[index], 20, 81 + index * 37);
                    // Each row is 37 px lower than the last. Labels start at y 81 and boxes at y
                    // 76, so index 6 puts its label at 303 and its box at 298.
                    boxes[index] = new IPv4AddressBox { AccessibleName = names[index], Text = Setting("adapter", names[index], ""), Bounds = new Rectangle(185, 76 + index * 37, 208, 26) };
                    alternate.Controls.Add(boxes[index]);
                }
                // Custom configuration is preselected when any saved address is non-empty, which
                // restores the choice made before the last OK.
                custom.Checked = boxes.Any(delegate(TextBoxBase b) { return b.Text.Length > 0; });
                foreach (var box in boxes) box.Enabled = custom.Checked;
                custom.CheckedChanged += delegate { foreach (var box in boxes) box.Enabled = custom.Checked; };
                // In the endaddress environment the boxes follow manual. Elsewhere any change to
                // manual enables all of them.
                manual.CheckedChanged += delegate { foreach (var box in boxes) box.Enabled = question.environment != "endaddress" || manual.Checked; };
                TextAt(general, "自动获得 DNS 服务器地址", 25, 158);
            } else {
                var ip = new TextBox { AccessibleName = "IPv6 地址", Bounds = new Rectangle(176, 108, 211, 28), Text = Setting("adapter", "IPv6 地址", "") };
                TextAt(general, "IPv6 地址", 38, 110);
                general.Controls.Add(ip);
                TextAt(general, "子网前缀长度", 38, 148);
                general.Controls.Add(prefix);
                general.Controls.Add(validation);
                // Manual mode is restored when either saved IPv6 value is non-empty. Checking this
                // radio clears auto, since both share the tab.
                manual.Checked = prefix.Text.Length > 0 || ip.Text.Length > 0;
                // Enabled is set after manual is restored and before the handler is attached, so
                // the boxes start in the matching state.
                ip.Enabled = prefix.Enabled = manual.Checked;
                manual.CheckedChanged += delegate { ip.Enabled = prefix.Enabled = manual.Checked; };
                // The OK handler finds the IPv6 box by this Tag. For IPv4 no TextBox carries it,
                // so the IPv6 address is left untouched.
                ip.Tag = "IPv6 地址";
            }
            AddDialogButtons(f, "确定", delegate {
                UpdateSetting("adapter", "退出时验证设置", validation.Checked ? "是" : "否");
                // The boxes keep their text only when manual or custom is checked. Otherwise every
                // key is blanked, so on the next open no box has text and 用户配置 starts unchecked.
                if (ipv4 && names.Length > 0) foreach (var box in boxes) UpdateSetting("adapter", box.AccessibleName, manual.Checked || (custom != null && custom.Checked) ? box.Text : "", false);
                var ip = general.Controls.OfType<TextBox>().FirstOrDefault(delegate(TextBox candidate) { return Equals(candidate.Tag, "IPv6 地址"); });
                // For IPv4 the prefix box is never shown, so this keeps the loaded prefix when
                // manual is checked and blanks it otherwise.
                UpdateSetting("adapter", "子网前缀长度", manual.Checked ? prefix.Text : "");
                if (ip != null) UpdateSetting("adapter", "IPv6 地址", manual.Checked ? ip.Text : "");
                f.Close();
            }, "取消");
            f.ShowDialog(owner);
        }
    }

    private void ShowQualemexNetwork(Panel view, bool imported) {
        Clear(view);
        if (imported) Text = QualemexSettingsTitle;
        QualemexScrollChrome.MatchWindowBorder(Handle);
        var nav = new Panel { Dock = DockStyle.Left, Width = 318, BackColor = Color.FromArgb(229, 229, 229), Name = "network-navigation" };
        var body = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
        // Docking follows reverse z-order, and each Add puts the control at the back. Adding the
        // Fill body first means nav is docked first and takes the left 318 px, and body fills only
        // what remains.
        view.Controls.Add(body);
        view.Controls.Add(nav);
        var rail = new Panel { Dock = DockStyle.Top, Height = 103, BackColor = Color.White };
        Action returnToOverview = delegate { ShowQualemexNetwork(view, imported); };
        AddQualemexSettingsBack(nav, "返回设置", returnToOverview);
        QualemexLauncherRow(nav, "主页", null, "\uE80F", new Rectangle(0, 49, 318, 47), nav.BackColor, Color.Black, returnToOverview);
        AddQualemexLauncherSearch(nav, new Rectangle(11, 104, 291, 32), new string[0], new Action<string>(delegate { }));
        TextAt(nav, "网络和 Internet", 11, 159).Font = new Font(Font, FontStyle.Bold);
        AddQualemexSettingsBack(rail, "返回", delegate { ShowQualemexNetwork(view, imported); });
        var home = ButtonAt(rail, "\uE80F", new Rectangle(8, 48, 32, 32), Color.White, Color.Black, returnToOverview);
        home.Font = new Font("Segoe MDL2 Assets", 16);
        home.Padding = Padding.Empty;
        home.AccessibleName = "主页";
        Heading(rail, "网络", 54, 47);
        var subpageTitle = rail.Controls.OfType<Label>().Last();
        var networkPages = QualemexSettings.Pages("qualemex-network");
        var ip = QualemexSettings.Pages("qualemex-ethernet").Single(page => page.title == "编辑 IP 设置");
        // The page delegates are declared null first so their bodies can refer to one another, for
        // example dial refers to itself and open calls vpnOverview.
        Action<QualemexSettingPage> open = null;
        Action profile = null;
        Action overview = null;
        Action status = null;
        Action profileBack = null;
        Action vpnOverview = null;
        Action proxy = null;
        Action dataUsage = null;
        Action usageDetails = null;
        Action dial = null;
        bool dialConnected = false;
        var rows = new List<Button>();
        string selected = null;
        Action<string> select = null;
        Action<bool> reset = null;
        // select only changes the row highlight. It returns early for the page already selected
        // and otherwise clears every row before highlighting the one whose AccessibleName or Text
        // matches. The selected value is also read by the row Paint handlers.
        select = delegate(string page) {
            if (selected == page) return;
            reset(true);
            var row = rows.OfType<Button>().FirstOrDefault(candidate => candidate.AccessibleName == page || candidate.Text == page);
            if (row != null) {
                row.BackColor = WindowsBlue;
                row.ForeColor = Color.White;
            }
            selected = page;
        };
        // reset(false) also restores regular fonts. select always passes true, so fonts are kept.
        reset = delegate(bool highlight) {
            foreach (var row in rows) {
                row.BackColor = nav.BackColor;
                row.ForeColor = Color.Black;
                if (!highlight) row.Font = new Font(Font, FontStyle.Regular);
            }
        };
        // Records the finish time once, when the view is disposed, and only if the question was
        // started, has not passed and has no finish time yet.
        view.Disposed += delegate {
            if (!question.passed && question.startChecked && question.finishActual == null)
                question.finishActual = DateTime.Now;
        };
        status = delegate {
            select("状态");
            var content = body;
            Heading(content, "状态", 24, 38);
            var changeSettings = Link(content, "更改网络设置", content.Width - 279, 37, null);
            changeSettings.Enabled = false;
            AccessibleText(changeSettings, "链接", "更改网络设置");
            SettingDivider(content, 0, 80, 401, SystemColors.ControlLightLight);
            TextAt(content, "网络状态", 0, 116).Font = new Font(Font.FontFamily, 15);
            TextAt(content, "已连接", 0, 153).Font = new Font(Font.FontFamily, 20);
            TextAt(content, "网络", 0, 219).Font = new Font(Font.FontFamily, 15);
            TextAt(content, Read("Network profile"), 0, 256).Font = new Font(Font.FontFamily, 20);
            Link(content, "更改连接属性", 0, 318, null);
            LinkLabel activeLink;
            LinkLabel dataLink;
            // Outside qualemex-ethernet the page shows cellular placeholders with disabled links.
            // Only the Ethernet branch reads the SSID and link speed and makes the data usage link
            // open a page.
            if (question.environment != "qualemex-ethernet") {
                TextAt(content, "小区带宽", 0, 415).Font = new Font(Font.FontFamily, 15);
                TextAt(content, "将在激活设备后显示", 0, 452).Font = new Font(Font.FontFamily, 14);
                activeLink = Link(content, "启用", 0, 500, null);
                activeLink.Enabled = false;
                dataLink = Link(content, "数据使用量", 0, 540, null);
                dataLink.Enabled = false;
            } else {
                TextAt(content, "以太网", 0, 415).Font = new Font(Font.FontFamily, 15);
                Link(content, Read("Network name (SSID)"), 0, 452, null);
                TextAt(content, "传输速率 (接收/传输)", 0, 311).Font = new Font(Font.FontFamily, 15);
                TextAt(content, Read("Link speed (Receive link/Transmit link)"), 0, 348).Font = new Font(Font.FontFamily, 20);
                activeLink = Link(content, question.eth01Question ? "禁用" : "启用", 0, 500, null);
                dataLink = Link(content, "数据使用量", 0, 540, delegate { select("数据使用量"); DataUsagePage(nav, content, true); });
            }
            SetFontSize(content, 14);
        };
        overview = delegate {
            select("以太网");
            Heading(body, "以太网", 24, 38);
            TextAt(body, "网络连接", 0, 151);
            SettingDivider(body, 0, 329, 401, SystemColors.ControlLightLight);
            TextAt(body, "状态", 0, 404);
            TextAt(body, "已启用", 145, 403);
            Link(body, "禁用", 290, 401, null);
            TextAt(body, "吞吐量", 0, 477);
            SettingButton(body, "属性", 0, 508, null);
            Link(body, "查看状态", 96, 508, null);
            SetFontSize(body, 14);
        };
        profileBack = overview;
        profile = delegate {
            select(question.environment == "qualemex-ethernet" ? "编辑 IP 设置" : "Windows 10 网卡属性");
            // The alternate IP view is shown for the fourth Ethernet question, or outside
            // qualemex-ethernet when the adapter setting 备用设置 is "是".
            PlaceNetworkPanel(body, new QualemexEthernetPropertiesPanel { AltIp = question.eth04Question || (question.environment != "qualemex-ethernet" && Setting("adapter", "备用设置", "否") == "是") }, rail);
            rail.BringToFront();
            nav.Visible = false;
        };
        vpnOverview = delegate {
            select("VPN");
            // The three editor routes depend on the environment. "vpn" uses vpn pages 0, 4 and 3;
            // any other environment uses vpnadd[0], vpnedit[0] and vpnedit[1]. Each route returns
            // to this overview.
            AddVpnOverview(body, delegate { OpenVpnEditor(body, question.environment == "vpn" ? networkPages["vpn"][0] : networkPages["vpnadd"][0], vpnOverview); }, delegate { OpenVpnEditor(body, question.environment == "vpn" ? networkPages["vpn"][4] : networkPages["vpnedit"][0], vpnOverview); }, delegate { OpenVpnEditor(body, question.environment == "vpn" ? networkPages["vpn"][3] : networkPages["vpnedit"][1], vpnOverview); }, vpnOverview);
        };
        open = delegate(QualemexSettingPage page) {
            select(page.title);
            nav.Visible = false;
            if (subpageTitle != null) subpageTitle.Text = page.title;
            Panel providers = null;
            // The order of these tests matters. dialman, dialstatus and dialauto must be matched
            // before the general "dial" prefix, or they would get the plain back link.
            if (page.id == "appvpn") providers = ProviderChooser(body, page);
            else if (page.id.StartsWith("vpn") || page.id == "lanip") AddQualemexSettingsBack(body, page.id == "vpn" ? "返回网络" : "返回 VPN", delegate { if (page.id == "vpn") vpnOverview(); else OpenVpnEditor(body, networkPages["vpnedit"][0], vpnOverview); });
            else if (page.id == "dialman") AddQualemexSettingsBack(body, "返回拨号", delegate { if (dial != null) dial(); });
            else if (page.id == "dialstatus") AddQualemexSettingsBack(body, "返回拨号", delegate { if (dial != null) dial(); });
            else if (page.id == "dialauto") AddQualemexSettingsBack(body, "拨号和虚拟专用网络设置", delegate { var manage = networkPages["dialman"]; OpenVpnPage(body, manage[0], manage, delegate { open(manage[0]); }, ReadQualemexSetting); });
            else if (page.id.StartsWith("dial")) AddQualemexSettingsBack(body, "返回拨号", delegate { if (dial != null) dial(); });
            else AddQualemexSettingsBack(body, "返回网络和 Internet", delegate { vpnOverview(); });
            // Only dialstatus uses the dial-up panel. Every other page uses the base panel.
            QualemexSettingPanel panel = page.id == "dialstatus" ? new QualemexDialUpPanel() : new QualemexSettingPanel();
            panel.Dock = DockStyle.Fill;
            panel.Cards = new[] { page };
            panel.Setting = ReadQualemexSetting;
            panel.Save = SaveQualemexSetting;
            // The panel starts on the first field's key, or on the page title when the page has no
            // fields.
            panel.Selected = page.fields.Length == 0 ? page.title : page.fields[0].key;
            panel.ButtonFont = new Font("Microsoft YaHei UI", 10);
            panel.HeadingSize = 22f;
            panel.ActionOwner = this;
            panel.ActionSource = question.networkStudy ? "network-study" : page.endpoint;
            panel.DropDownButton = question.environment == "dialup" || question.environment == "vpn";
            if (question.environment == "dialup") panel.DialTones = QualemexSettings.DialTones();
            if (question.environment == "busy") panel.BusyCell = true;
            if (question.environment == "dialup") panel.DialNetwork = true;
            if (question.environment == "endaddress") panel.Instant = true;
            if (question.environment == "vpn" && page.id != "dial") panel.HideFieldTitle = true;
            if (page.id.StartsWith("vpn") && page.id != "dial") panel.PreviewField = false;
            if (page.id == "appvpn") {
                if (providers != null) {
                    panel.ChoiceParent = body;
                    // When the provider is chosen, the chooser panel is removed from body and
                    // disposed.
                    panel.ProviderHidden = delegate { body.Controls.Remove(providers); providers.Dispose(); };
                }
            }
            PlaceNetworkPanel(body, panel, rail);
            // Runs only in the endaddress environment and not for the eighth question. The fifth,
            // sixth and seventh questions get the marker string instead of "24".
            if (question.environment == "endaddress" && !question.eighthQuestion) SetSubnetDefault(panel.Controls, question.environment == "endaddress" && (question.fifthQuestion || question.sixthQuestion || question.seventhQuestion) ? "░" : "24");
        };
        dataUsage = delegate { DataUsagePage(nav, body); };
        usageDetails = delegate { UsageDetailsPage(nav, body); };
        proxy = delegate { ProxyPage(body); };
        dial = delegate {
            select("拨号");
            nav.Visible = false;
            Heading(body, "拨号", 24, 38);
            var grid = new TableLayoutPanel { Bounds = new Rectangle(0, 77, 424, 340), ColumnCount = 4, RowCount = 3, Margin = Padding.Empty };
            // Four absolute columns of 106 px make 424 px, which matches the grid width.
            for (int column = 0; column < 4; column++) grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 106));
            var configuration = DialUpOptions.Instance.Configuration;
            // Takes configuration slots 0, 1 and 3, drops empty names, and groups them by KeyFor,
            // shortening the key 中国移动 to 移动. ToLookup keeps duplicate names under the same key.
            var names = new[] { configuration[0], configuration[1], configuration[3] }.Where(name => !string.IsNullOrEmpty(name)).ToLookup(name => DialUpOptions.Instance.KeyFor(name) == "中国移动" ? "移动" : DialUpOptions.Instance.KeyFor(name));
            var cell = new QualemexCellularPanel(names);
            cell.ConnectionState = DialUpOptions.Instance.State;
            cell.Select += delegate { DialUpOptions.Instance.SaveCellular(cell.ConnectionState, cell.Provider, cell.Country, cell.City); };
            cell.ToggleConnection = delegate(DialUpConnectionState state) {
                // An Error state is returned to the panel but never saved, so the stored state
                // keeps the last non-error value.
                if (state != DialUpConnectionState.Error) DialUpOptions.Instance.SaveCellular(state, cell.Provider, cell.Country, cell.City);
                return state;
            };
            cell.Financial = DialUpOptions.Instance.Financial;
            cell.FinancialChanged = value => DialUpOptions.Instance.Financial = value;
            cell.Panels = new[] { "state", "financial" };
            body.Controls.Add(cell);
            dialConnected = question.environment == "dialup";
            // Link adds the label to body, and adding it to grid moves it, since a control has
            // only one parent. The grid layout then places it and the given coordinates no longer
            // apply.
            grid.Controls.Add(Link(body, "拨号和 VPN 设置", 424, 23, delegate { OpenVpnEditor(body, networkPages["dialman"][0], dial); }));
            grid.Controls.Add(Link(body, "更改适配器选项", 424, 48, delegate { PlaceNetworkPanel(body, new QualemexVerificationPanel { LabelText = "相关设置" }, rail); rail.BringToFront(); nav.Visible = false; }));
            // Controls[0] and [1] are the two links in the order they were added. Each spans two
            // columns, or 212 px.
            grid.SetColumnSpan(grid.Controls[0], 2); grid.SetColumnSpan(grid.Controls[1], 2);
            body.Controls.Add(grid);
            if (question.environment == "dialup") AddEthernetRelated(body, false, 0);
        };
        string[] titles = { "状态", "以太网", "拨号", "VPN", "数据使用量", "代理" };
        string[] icons = { "\uE968", "\uE839", "\uE717", "\uE705", "\uE916", "\uE774" };
        // The array copies the delegate values as they are now, so it has to be built after every
        // page delegate above is assigned. If it were built earlier it would hold nulls.
        Action[] actions = { status, overview, dial, vpnOverview, dataUsage, proxy };
        Action ethernet = delegate { overview(); };
        for (int index = 0; index < titles.Length; index++) {
            Action action = actions[index];
            if (index == 1) action = ethernet;
            // A for loop shares one index variable across iterations, so each Paint handler
            // captures its own copy of the title. Capturing index would leave every handler
            // reading 6.
            string name = titles[index];
            // Rows are stacked 48 px apart from y 201. For example, 代理 (index 5) sits at y 441.
            var row = QualemexLauncherRow(nav, name, null, icons[index], new Rectangle(0, 201 + index * 48, 318, 48), nav.BackColor, Color.Black, action);
            row.Paint += delegate(object sender, PaintEventArgs e) {
                if (selected != name) return;
                // Draws a 4x24 accent bar in the row's ForeColor, which select sets to white on
                // the highlighted row.
                using (var accent = new SolidBrush(((Control)sender).ForeColor)) e.Graphics.FillRectangle(accent, 0, 12, 4, 24);
            };
            rows.Add(row);
        }
        // The first page shown depends on the environment.
        if (question.environment == "qualemex-ethernet") overview(); else status();
    }

    private void AddVpnOverview(Panel content, Action add, Action advanced, Action edit, Action refresh) {
        AddVpnTile(content, "添加 VPN 连接", true, 0, add);
        string existing = ReadQualemexSetting("vpnName");
        bool hasExisting = !string.IsNullOrWhiteSpace(existing);
        if (hasExisting) {
            if (question.environment == "vpn") {
                // The edit and delete buttons start hidden, and clicking the connection tile
                // toggles them.
                Panel actions = new Panel { Bounds = new Rectangle(18, 116, 379, 35), Visible = false };
                content.Controls.Add(actions);
                AddVpnTile(content, existing, false, 60, delegate { actions.Visible = !actions.Visible; });
                DisplayButton(actions, "编辑连接", 0, 0, edit);
                // Deleting stores an empty name, which the blank check above treats as no
                // connection. The overview is rebuilt, or the window closes when there is no
                // refresh action.
                DisplayButton(actions, "删除连接", 101, 0, delegate { SaveQualemexSetting("vpnName", ""); if (refresh != null) refresh(); else Close(); });
            } else AddVpnTile(content, existing, false, 60, advanced);
        }
        // The advanced section moves down by one 60 px tile when a saved connection is shown, to y
        // 179 instead of 119.
        int advancedTop = hasExisting ? 119 + 60 : 119;
        DisplayCaption(content, "高级选项", 18, advancedTop, true);
        DisplayCaption(content, "允许通过按流量计费的网络进行 VPN 连接", 18, advancedTop + 43);
        DisplayToggle(content, "允许通过按流量计费的网络进行 VPN 连接", "vpnMeter", 18, advancedTop + 66);
        DisplayCaption(content, "允许漫游时进行 VPN 连接", 18, advancedTop + 108);
        DisplayToggle(content, "允许漫游时进行 VPN 连接", "vpnRoam", 18, advancedTop + 131);
        AddEthernetRelated(content);
    }

    private void AddVpnTile(Panel content, string title, bool add, int top, Action click) {
        var tile = ButtonAt(content, "", new Rectangle(18, top, 379, 60), Color.White, Color.Black, click);
        tile.AccessibleName = title;
        tile.FlatAppearance.MouseOverBackColor = Color.FromArgb(240, 240, 240);
        var symbolFont = new Font(add ? Font.FontFamily : new FontFamily("Segoe MDL2 Assets"), add ? 27f : 22f);
        // The tile owns the symbol font and disposes it with itself.
        tile.Disposed += delegate { symbolFont.Dispose(); };
        tile.Paint += delegate(object sender, PaintEventArgs e) {
            var button = (Button)sender;
            e.Graphics.DrawString(add ? "+" : "\uE839", symbolFont, new SolidBrush(WindowsBlue), add ? 19 : 20, 15);
            DrawText(e.Graphics, title, button.Font, new SolidBrush(Color.Black), new Rectangle(add ? 56 : 58, 10, button.Width - 70, 40));
        };
    }

    private void ShowVpnConnectionEditor(Panel body, QualemexSettingPage page, Action close, bool editing = false) {
        var fields = BlueNetworkEditor(body, 651);
        // Missing keys read as empty strings, so every field starts with text rather than null.
        Func<string, string> saved = key => ReadQualemexSetting(key) ?? "";
        BlueDialogText(fields, editing ? "编辑 VPN 连接" : "添加 VPN 连接", 0, 8, 18);
        var provider = VpnEditorChoice(fields, page, "vpnProvider", 58);
        if (editing) provider.SelectedIndex = 0;
        var name = BlueNetworkInput(fields, "连接名称", saved("vpnName"), 140, false, 340);
        name.Name = "field-vpnName";
        var host = BlueNetworkInput(fields, "服务器名称或地址", saved("vpnHost"), 225, false, 340);
        host.Name = "field-vpnHost";
        var typeRow = new Panel { Bounds = new Rectangle(0, 310, 344, 60) };
        fields.Controls.Add(typeRow);
        var type = VpnEditorChoice(typeRow, page, "vpnType", 0);
        var stored = saved("vpnType");
        // Short stored type names are mapped to the option labels. The update handler applies the
        // reverse mapping when it fills the checkpoint.
        if (stored == "PPTP") stored = "点对点隧道协议(PPTP)";
        else if (stored == "SSTP") stored = "安全套接字隧道协议(SSTP)";
        else if (stored == "L2TP/IPsec 与证书") stored = "使用证书的 L2TP/IPsec";
        type.SelectedItem = stored ?? "自动";
        // A stored type that matches no option falls back to the first option.
        if (type.SelectedIndex < 0) type.SelectedIndex = 0;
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
        if (question.environment == "vpn") { user.AccessibleName = "用户名"; password.AccessibleName = "密码"; }
        var remember = BlueNetworkRemember(fields, 565, saved("vpnRemember") == "开");
        var footer = new Panel { Size = new Size(624, 36) };
        fields.Controls.Add(footer);
        // The combo boxes save their display text, so vpnType is saved as the full label. The
        // mapping above also accepts the short forms.
        AddBlueNetworkEditorButtons(footer, 0, delegate {
            SaveQualemexSetting("vpnName", name.Text);
            SaveQualemexSetting("vpnRemember", remember.Checked ? "开" : "关");
            SaveQualemexSetting("vpnHost", host.Text);
            SaveQualemexSetting("vpnType", type.Text);
            SaveQualemexSetting("vpnKey", key.Text);
            SaveQualemexSetting("vpnLogin", login.Text);
            SaveQualemexSetting("vpnUser", user.Text);
            SaveQualemexSetting("vpnPass", password.Text);
            close();
        }, close);
        EventHandler update = delegate {
            // The pre-shared key is editable only for types whose label contains 预共享.
            key.Enabled = type.SelectedIndex >= 0 && type.Text.Contains("预共享");
            account.Visible = login.SelectedIndex >= 0 && login.Text == "用户名和密码";
            if (question.environment == "vpn") {
                var network = body.Controls.OfType<VpnNetworkPanel>().FirstOrDefault();
                var settings = network == null ? null : network.Controls.OfType<VpnConnectionPanel>().FirstOrDefault();
                VpnCheckpoint found = null;
                // When several checkpoints share the host, the last one in the history wins.
                foreach (VpnCheckpoint checkpoint in QualemexSettings.VpnHistory) if (checkpoint.Host == host.Text) found = checkpoint;
                if (found == null) found = new VpnCheckpoint { Provider = provider.Text, Filled = true };
                found.Host = host.Text;
                found.Name = name.Text;
                // Filled is recomputed here and replaces the initial true.
                found.Filled = name.Text.Length > 0 || host.Text.Length > 0;
                found.Type = type.Text == "点对点隧道协议(PPTP)" ? "PPTP" : type.Text == "安全套接字隧道协议(SSTP)" ? "SSTP" : type.Text == "使用证书的 L2TP/IPsec" ? "L2TP/IPsec 与证书" : "自动";
                var keyField = keyRow.Controls.OfType<TextBox>().FirstOrDefault();
                found.Shared = keyField == null ? "" : keyField.Text;
                found.Login = login.Text;
                found.Authentication = account.Visible ? 1 : 0;
                found.User = user.Text;
                found.Password = password.Text;
                found.Remember = remember.Checked;
                if (settings != null) {
                    settings.Provider = provider.Text;
                    settings.Configuration.UpToDate = true;
                    settings.Name.Text = name.Text;
                    settings.Gateway.Text = host.Text;
                    settings.Shared.Text = found.Shared;
                    settings.Username.Text = user.Text;
                    settings.Password.Text = password.Text;
                }
            }
        };
        provider.SelectedIndexChanged += update;
        type.SelectedIndexChanged += update;
        login.SelectedIndexChanged += update;
        // Runs once so the initial state matches the loaded values. Only the three combo boxes
        // re-run it, so text edits alone do not.
        update(fields, EventArgs.Empty);
    }

    private ComboBox VpnEditorChoice(Control parent, QualemexSettingPage page, string key, int top) {
        // Single requires the page to define exactly one field with this key, otherwise it throws.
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
        // Acts only when the choice sits inside a VpnConnectionPanel. An app VPN provider sets the
        // preview to its first word, or to empty for the built-in Windows provider.
        choice.SelectedIndexChanged += delegate {
            var vpn = parent.Parent as VpnConnectionPanel;
            if (vpn != null && key == "vpnProvider") ChangeVpnProvider(vpn, choice.Text);
            else if (vpn != null && key == "appVpnProvider") vpn.Preview.Text = choice.Text == "Windows (内置)" ? "" : choice.Text.Split(' ')[0];
        };
        parent.Controls.Add(choice);
        return choice;
    }

    private static Label NetworkDescription(string text, int size) {
        return new Label { Text = text, Font = new Font("Microsoft YaHei UI", size), AutoSize = true, Margin = new Padding(0, 0, 0, 12) };
    }

    private static FlowLayoutPanel NetworkStack(Control host, string title) {
        // A top-down flow without wrapping keeps every item in one column and scrolls vertically.
        var stack = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(23, 12, 20, 12), BackColor = Color.White };
        host.Controls.Add(stack);
        stack.Controls.Add(NetworkDescription(title, 24));
        return stack;
    }

    /// <summary>
    /// Fits the panel under a 72 px band at the top of host. For example, an 800x600 host gives
    /// bounds (0, 72, 800, 528). It refits whenever host or fields changes size.
    /// </summary>
    private static void PlaceNetworkPanel(Panel host, Panel panel, Control fields) {
        host.Controls.Add(panel);
        // The newest panel is brought to the front, so it covers any panel placed earlier in the
        // same host.
        panel.BringToFront();
        Action place = delegate { panel.Bounds = new Rectangle(0, 72, host.Width, host.Height - 72); };
        EventHandler resize = delegate { place(); };
        host.SizeChanged += resize;
        fields.SizeChanged += resize;
        // Both handlers are removed when the panel is disposed, so host and fields stop resizing a
        // panel that no longer exists.
        panel.Disposed += delegate { host.SizeChanged -= resize; fields.SizeChanged -= resize; };
        place();
    }
}
