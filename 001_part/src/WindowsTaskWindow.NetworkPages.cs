/*
 * Drives the network section of a simulated Windows settings window, and holds small state objects
 * for the VPN editor, centred dialogs, the desktop background, colour palettes and a background
 * slideshow. Each NetworkNavigation page method follows the same pattern: it calls reset, may
 * select a rail entry, sets returnToOverview as the back target, and then asks the window to build
 * the page. Nested helper classes keep an owner back-reference, so their methods can be handed to
 * the window as callbacks that navigate again. The background classes share one BackgroundState,
 * which owns the preview bitmaps and decides which panels are visible from its selectedMode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

internal sealed partial class WindowsTaskWindow : Form
{
    private sealed partial class NetworkNavigation
    {
        /// <summary>
        /// Back navigation goes to profileBack, which the overview and status entry points set
        /// before calling profile. The page is named "network-profile" because OpenPage and
        /// IpEditor.Close look it up by that name in body.Controls.
        /// </summary>
        public void ShowProfile()
        {
            reset(false);
            returnToOverview = profileBack;
            subpageTitle.Text = "网络";
            QualemexScrollPanel page = new QualemexScrollPanel { Dock = DockStyle.Fill, Name = "network-profile", BackColor = Color.White, AutoScrollMinSize = new Size(0, 1130) };
            body.Controls.Add(page);
            body.Controls.Add(rail);
            window.ShowEthernetProfileDetails(page, OpenIpSettings, dataUsage);
        }

        /// <summary>
        /// A new VpnPages is built on each call to capture the add and advanced pages. Single
        /// throws if networkPages has no page with that title or has more than one.
        /// </summary>
        public void ShowVpn()
        {
            VpnPages pages = new VpnPages();
            pages.owner = this;
            reset(true);
            select("VPN");
            returnToOverview = overview;
            Panel page = window.SystemPreferencesBody(body, "VPN", 425);
            pages.add = networkPages.Single(p => p.title == "添加 VPN 连接");
            pages.advanced = networkPages.Single(p => p.title == "VPN 高级选项");
            window.AddVpnOverview(page, pages.OpenAdd, pages.OpenAdvanced, pages.EditConnection, vpnOverview);
        }

        /// <summary>
        /// Handles three cases. The IP page is matched by reference to ipPage; the casts to object
        /// force reference comparison. The add-VPN page is matched by title. Every other page is
        /// drawn as a generic settings stack under the rail.
        /// </summary>
        public void OpenPage(QualemexSettingPage page)
        {
            bool isIp = (object)page == (object)ipPage;
            bool isAddVpn = page.title == "添加 VPN 连接";
            if (isIp)
            {
                IpEditor editor = new IpEditor();
                editor.owner = this;
                // Requires the profile page to be currently shown. If body holds no control named
                // "network-profile", the indexer yields null and the next line throws.
                QualemexScrollPanel profilePanel = (QualemexScrollPanel)body.Controls["network-profile"];
                // Single requires exactly one button on the profile page with this accessible
                // name.
                Button edit = profilePanel.Controls.OfType<Button>().Single(button => button.AccessibleName == "编辑 IP 设置");
                // The edit button is scrolled into view first so that the recorded offset is the
                // one the user sees. AutoScrollPosition reads back negative coordinates, so
                // negating it gives the positive value that IpEditor.Close assigns later.
                profilePanel.ScrollControlIntoView(edit);
                editor.scrollOffset = -profilePanel.AutoScrollPosition.Y;
                DimNetworkEditorBackground(profilePanel);
                // The rail stays disabled while the editor overlay is open; IpEditor.Close enables
                // it again.
                rail.Enabled = false;
                Panel panel = new Panel { Width = 379, BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle, Name = "ip-editor" };
                Panel footer = new Panel { Dock = DockStyle.Bottom, Height = 57, BackColor = Color.White };
                QualemexScrollPanel scroll = new QualemexScrollPanel { Dock = DockStyle.Fill, BackColor = Color.White };
                // editor.Close is passed as the close callback, so finishing the editor rebuilds
                // the profile page and restores the scroll position.
                FlowLayoutPanel fields = QualemexSettings.ControlsFor(page, 348, window.ReadQualemexSetting, window.SaveQualemexSettings, editor.Close, footer, true, false, false);
                fields.Location = new Point(18, 0);
                fields.Padding = Padding.Empty;
                scroll.Controls.Add(fields);
                Label title = NetworkDescription("编辑 IP 设置", 14);
                title.AutoSize = false;
                title.Dock = DockStyle.Top;
                title.Height = 56;
                title.Padding = new Padding(17, 18, 0, 0);
                panel.Controls.Add(scroll);
                panel.Controls.Add(footer);
                panel.Controls.Add(title);
                PlaceNetworkPanel(body, panel, fields);
            }
            else if (isAddVpn)
            {
                reset(false);
                returnToOverview = vpnOverview;
                // Passes false here, where VpnPages.EditConnection passes true to the same editor.
                window.ShowVpnConnectionEditor(body, page, vpnOverview, false);
            }
            else
            {
                reset(true);
                // Picks the rail entry from the title. "数据用量" selects "数据用量", "VPN 高级选项" selects
                // "VPN", any title containing "代理" selects "代理", and every other title falls
                // through to "拨号".
                select(page.title == "数据用量" ? "数据用量" : page.title == "VPN 高级选项" ? "VPN" : page.title.Contains("代理") ? "代理" : "拨号");
                // The same callback serves as both the back target and the close action of the
                // generated controls. The advanced VPN options return to the VPN overview;
                // everything else returns to the general overview.
                Action back = page.title == "VPN 高级选项" ? vpnOverview : overview;
                returnToOverview = back;
                FlowLayoutPanel stack = NetworkStack(body, page.title);
                stack.Controls.Add(QualemexSettings.ControlsFor(page, 525, window.ReadQualemexSetting, window.SaveQualemexSettings, back, null, true, false, false));
            }
        }

        public void ShowDataUsage()
        {
            reset(true);
            select("数据使用量");
            // Re-enables nav, which EditDataLimit disables while the limit editor is open.
            nav.Enabled = true;
            Panel page = window.SystemPreferencesBody(body, "数据使用量", 541);
            window.ShowNetworkUsage(page, usageDetails, EditDataLimit);
        }

        /// <summary>
        /// Back returns to the data usage page.
        /// </summary>
        public void ShowUsageDetailsPage()
        {
            reset(false);
            returnToOverview = dataUsage;
            subpageTitle.Text = "使用量详细信息";
            QualemexScrollPanel page = new QualemexScrollPanel { Dock = DockStyle.Fill, BackColor = Color.White, AutoScrollMinSize = new Size(0, 375) };
            body.Controls.Add(page);
            body.Controls.Add(rail);
            window.ShowUsageDetails(page, usageDetails);
        }

        public void ShowProxy()
        {
            reset(true);
            select("代理");
            window.ShowProxySettings(window.SystemPreferencesBody(body, "代理", 815));
        }

        public void ShowDial()
        {
            DialConnection connection = new DialConnection();
            connection.owner = this;
            reset(true);
            select("拨号");
            // Null clears any back target left over from an earlier subpage.
            returnToOverview = null;
            Panel page = window.SystemPreferencesBody(body, "拨号", 220);
            connection.dialName = window.ReadQualemexSetting("dialName");
            // The connection card is drawn only when a non-blank dial name is stored. The "设置新连接"
            // link then moves down 126 px to sit below the card; otherwise it sits at the top, at
            // 0.
            bool hasConnection = !string.IsNullOrWhiteSpace(connection.dialName);
            if (hasConnection)
                window.AddDialConnectionCard(page, connection.dialName, dialConnected, connection.ToggleConnection, connection.EditConnection, connection.RemoveConnection);
            window.DisplayLink(page, "设置新连接", 18, hasConnection ? 126 : 0, connection.CreateConnection);
            Panel related = window.QualemexSettingsRightPanel(page);
            related.Height = 324;
            window.DisplayCaption(related, "相关的设置", 0, 4, false, 0, false);
            window.DisplayLink(related, "更改适配器选项", 0, 24, window.OpenConnections);
            // These two links get a null action.
            window.DisplayLink(related, "网络和共享中心", 0, 63, null);
            window.DisplayLink(related, "Windows 防火墙", 0, 102, null);
            window.AddQualemexSettingsHelp(related, 175, 269);
        }

        /// <summary>
        /// Resets profileBack so that a later visit to the profile returns to the overview instead
        /// of the status page.
        /// </summary>
        public void ShowOverviewFromProfile()
        {
            profileBack = overview;
            overview();
        }

        public void OpenProfileFromOverview()
        {
            profileBack = overview;
            profile();
        }

        public void OpenIpSettings()
        {
            open(ipPage);
        }

        /// <summary>
        /// Dims the body but keeps it enabled so the editor works, and disables nav until
        /// ShowDataUsage runs again. dataUsage is the callback that rebuilds the page after
        /// editing.
        /// </summary>
        public void EditDataLimit()
        {
            DimNetworkEditorBackground(body);
            body.Enabled = true;
            nav.Enabled = false;
            window.ShowDataLimitEditor(body, dataUsage);
        }

        internal sealed class StatusPage
        {
            public NetworkNavigation owner;
            public Panel content;

            public void OpenProfile()
            {
                // Sets the back target to the status page before opening the profile, so back from
                // the profile returns here.
                owner.profileBack = owner.status;
                owner.profile();
            }

            public void ShowProperties()
            {
                owner.reset(false);
                owner.returnToOverview = owner.status;
                owner.subpageTitle.Text = "查看网络属性";
                QualemexScrollPanel page = new QualemexScrollPanel { Dock = DockStyle.Fill, Name = "network-properties", BackColor = Color.White, AutoScrollMinSize = new Size(0, 650) };
                owner.body.Controls.Add(page);
                owner.body.Controls.Add(owner.rail);
                owner.window.ShowNetworkPropertiesPage(page);
            }

            public void OpenAdapters()
            {
                // The legacy adapter list is drawn inside content only when the environment is
                // "adapter" and wz2026 is false; every other case opens the connections view.
                if (owner.window.question.environment == "adapter" && !owner.window.question.wz2026) owner.window.ShowLegacyAdapterConnections(content, owner.status);
                else owner.window.OpenConnections();
            }
        }

        internal sealed class VpnPages
        {
            public NetworkNavigation owner;
            public QualemexSettingPage add;
            public QualemexSettingPage advanced;

            public void EditConnection()
            {
                // Reuses the add page with true, where OpenPage passes false for a new connection;
                // vpnOverview is where the editor returns.
                owner.reset(false);
                owner.window.ShowVpnConnectionEditor(owner.body, add, owner.vpnOverview, true);
            }

            public void OpenAdd()
            {
                owner.open(add);
            }

            public void OpenAdvanced()
            {
                owner.open(advanced);
            }
        }

        internal sealed class IpEditor
        {
            public NetworkNavigation owner;
            public int scrollOffset;

            /// <summary>
            /// profile() creates a new "network-profile" panel, so the saved offset can only be
            /// applied after that call. Setting it earlier would change the panel that is about to
            /// be replaced.
            /// </summary>
            public void Close()
            {
                owner.profile();
                ((QualemexScrollPanel)owner.body.Controls["network-profile"]).AutoScrollPosition = new Point(0, scrollOffset);
                owner.rail.Enabled = true;
            }
        }

        internal sealed class DialConnection
        {
            public NetworkNavigation owner;
            public string dialName;

            public void ToggleConnection()
            {
                // dialConnected lives on NetworkNavigation, so it survives the rebuild that dial()
                // performs, and the new card shows the flipped state.
                owner.dialConnected = !owner.dialConnected;
                owner.dial();
            }

            public void EditConnection()
            {
                owner.reset(false);
                owner.window.ShowDialConnectionEditor(owner.body, dialName, owner.dial);
            }

            public void RemoveConnection()
            {
                // When this returns false, the state and the page stay unchanged.
                if (!owner.window.RemoveDialConnection()) return;
                owner.dialConnected = false;
                owner.dial();
            }

            public void CreateConnection()
            {
                // When the wizard returns false, nothing is rebuilt; otherwise the new connection
                // starts disconnected.
                if (!owner.window.ShowDialWizard()) return;
                owner.dialConnected = false;
                owner.dial();
            }
        }
    }

    private sealed class NavigationMarker
    {
        public NetworkNavigation navigation;
        public string name;

        /// <summary>
        /// Draws a 4 × 23 px blue bar at y 12, only on the marker whose name equals the currently
        /// selected rail entry.
        /// </summary>
        public void Paint(object sender, PaintEventArgs e)
        {
            if (navigation.selected == name)
            {
                using (SolidBrush brush = new SolidBrush(WindowsBlue))
                {
                    e.Graphics.FillRectangle(brush, 0, 12, 4, 23);
                }
            }
        }
    }

    private sealed class VpnRemoval
    {
        public WindowsTaskWindow window;
        public Action refresh;

        public void Remove()
        {
            // Without a Yes answer nothing changes. On Yes, all nine VPN keys are saved as empty
            // strings rather than removed, and refresh redraws the overview.
            if (MessageBox.Show(window, "删除此 VPN 连接？", "VPN", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            string[] fields = { "vpnProvider", "vpnName", "vpnHost", "vpnType", "vpnLogin", "vpnKey", "vpnUser", "vpnPass", "vpnRemember" };
            window.SaveQualemexSettings(fields.ToDictionary(key => key, key => ""));
            refresh();
        }
    }

    private sealed class VpnActions
    {
        public VpnRemoval removal;
        public Panel actions;

        public void ToggleActions()
        {
            actions.Visible = !actions.Visible;
        }
    }

    private sealed class VpnTile
    {
        public Font symbolFont;
        public WindowsTaskWindow window;
        public string title;
        public bool add;

        /// <summary>
        /// The tile owns symbolFont and releases it through this handler.
        /// </summary>
        public void DisposeFont(object sender, EventArgs e) { symbolFont.Dispose(); }

        public void PaintTile(object sender, PaintEventArgs e)
        {
            // Draws a 40 px square at (11, 10): grey with "+" for the add tile, blue with a glyph
            // in the symbol font otherwise. The title starts at x 61, to the right of the square,
            // and is cut with an ellipsis.
            Rectangle area = new Rectangle(11, 10, 40, 40);
            using (SolidBrush brush = new SolidBrush(add ? Color.FromArgb(0xCC, 0xCC, 0xCC) : WindowsBlue))
            {
                e.Graphics.FillRectangle(brush, area);
            }
            TextRenderer.DrawText(e.Graphics, add ? "+" : "\uE705", symbolFont, area, add ? Color.DimGray : Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            TextRenderer.DrawText(e.Graphics, title, window.Font, new Rectangle(61, 14, 307, 24), Color.Black, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
        }
    }

    private sealed class VpnEditor
    {
        public Panel fields;
        public ComboBox provider;
        public TextBox name;
        public TextBox host;
        public Panel typeRow;
        public ComboBox type;
        public Panel keyRow;
        public TextBox key;
        public Panel loginRow;
        public ComboBox login;
        public Panel account;
        public TextBox user;
        public TextBox password;
        public CheckBox remember;
        public Panel footer;
        public WindowsTaskWindow window;
        public Action close;
        public bool editing;

        /// <summary>
        /// A new connection gets null for every field so the form starts empty; only in editing
        /// mode are the saved values read.
        /// </summary>
        public string Stored(string setting) { return editing ? window.ReadQualemexSetting(setting) : null; }

        public void Save()
        {
            // Validation runs in order: provider, name, host, then the key when the pre-shared-key
            // type is chosen. The first failing field gets focus and nothing is saved.
            if (provider.SelectedIndex < 0) provider.Focus();
            else if (string.IsNullOrWhiteSpace(name.Text)) name.Focus();
            else if (string.IsNullOrWhiteSpace(host.Text)) host.Focus();
            else
            {
                bool presharedKey = type.Text == "使用预共享秘钥的 L2TP/IPsec";
                if (presharedKey && string.IsNullOrWhiteSpace(key.Text)) key.Focus();
                else
                {
                    bool hasAccount = login.Text == "用户名和密码";
                    // The provider is always stored as the built-in value. Key, user and password
                    // are blanked when their rows do not apply, and remember is stored as "开" or
                    // "关".
                    window.SaveQualemexSettings(new Dictionary<string, string> {
                        {"vpnProvider", "Windows（内置）"}, {"vpnName", name.Text.Trim()}, {"vpnHost", host.Text.Trim()}, {"vpnType", type.Text}, {"vpnLogin", login.Text}, {"vpnKey", presharedKey ? key.Text : ""},
                        {"vpnUser", hasAccount ? user.Text.Trim() : ""}, {"vpnPass", hasAccount ? password.Text : ""}, {"vpnRemember", remember.Checked ? "开" : "关"}});
                    close();
                }
            }
        }

        public void ArrangeFields(object sender, EventArgs e)
        {
            bool hasProvider = provider.SelectedIndex >= 0;
            bool presharedKey = hasProvider && type.Text == "使用预共享秘钥的 L2TP/IPsec";
            bool hasAccount = login.Text == "用户名和密码";
            // Each optional row adds 84 px. With no provider, bottom is 313, the login row sits at
            // 313 and remember at 397. With a provider, a pre-shared key and an account, bottom is
            // 481, remember is at 481 + 252 = 733, the footer at 773, and fields grows to the
            // footer's bottom plus 10.
            int bottom = 313 + (hasProvider ? 84 : 0) + (presharedKey ? 84 : 0);
            typeRow.Visible = hasProvider;
            keyRow.Top = 394;
            keyRow.Visible = presharedKey;
            loginRow.Top = bottom;
            login.Enabled = hasProvider;
            account.Top = bottom + 84;
            account.Visible = hasAccount;
            remember.Top = bottom + (hasAccount ? 252 : 84);
            footer.Top = remember.Top + 40;
            fields.Height = footer.Bottom + 10;
        }
    }

    private sealed class DateChoiceState
    {
        public QualemexDateComboBox choice;
        public string key;

        /// <summary>
        /// Used as a predicate to find the field whose key this state tracks.
        /// </summary>
        public bool Matches(QualemexSettingField field) { return field.key == key; }
        public void InvalidateChoice(object sender, EventArgs e) { choice.Invalidate(); }
    }

    private sealed class DialogPlacement
    {
        public Action place;
        public EventHandler resize;
        public Panel host;
        public Panel panel;
        public Control fields;

        public void Place()
        {
            // The height is fields plus 123, at least 177, and capped at the host height minus 30,
            // never below 177. For example, fields 400 in a 450 px host gives min(523, 420) = 420.
            // The panel is then centred in the host.
            panel.Height = Math.Min(Math.Max(177, fields.Height + 123), Math.Max(177, host.ClientSize.Height - 30));
            panel.Location = new Point((host.ClientSize.Width - panel.Width) / 2, (host.ClientSize.Height - panel.Height) / 2);
        }

        public void OnResize(object sender, EventArgs e) { place(); }

        /// <summary>
        /// Unsubscribing works only if resize is the same delegate instance that was attached to
        /// both controls.
        /// </summary>
        public void Detach(object sender, EventArgs e) { host.SizeChanged -= resize; fields.SizeChanged -= resize; }
    }

    /// <summary>
    /// Owns three bitmaps: wallpaper is the chosen image, generated is rendered on demand from
    /// preset artwork when no wallpaper exists, and slide is the current slideshow image.
    /// selectedMode takes the values "图片", "纯色" or "幻灯片放映".
    /// </summary>
    private sealed class BackgroundState
    {
        public string selectedMode;
        public Dictionary<string, string> defaults;
        public Panel preview;
        public string selectedImage;
        public Bitmap wallpaper;
        public Bitmap generated;
        public Bitmap slide;
        public List<Button> tiles;
        public Action<string, Bitmap> showImage;
        public Action<string> choosePreset;
        public FlowLayoutPanel choices;
        public FlowLayoutPanel colors;
        public Action refreshAlbum;
        public FlowLayoutPanel album;
        public Control fitRow;
        public Panel related;
        public EventHandler placeRelated;
        public WindowsTaskWindow window;
        public Panel content;
        public bool legacy;
        public Action<string> navigate;

        /// <summary>
        /// Takes ownership of image and disposes the previous wallpaper. It also drops any
        /// generated preview so the next paint renders artwork for the new name. Tiles whose Tag
        /// equals name get a blue border; the others get grey.
        /// </summary>
        public void ShowImage(string name, Bitmap image)
        {
            if (wallpaper != null) wallpaper.Dispose();
            wallpaper = image;
            if (generated != null)
            {
                generated.Dispose();
                generated = null;
            }
            selectedImage = name;
            foreach (Button tile in tiles)
            {
                tile.FlatAppearance.BorderColor = (string)tile.Tag == name ? WindowsBlue : Color.Gainsboro;
            }
            preview.Invalidate();
        }

        public void ChoosePreset(string name)
        {
            // Passes a null image so the preview is regenerated from the preset artwork.
            showImage(name, null);
            window.SaveQualemexSetting(BackgroundImageKey, name);
        }

        public void DisposeImages(object sender, EventArgs e)
        {
            if (wallpaper != null) wallpaper.Dispose();
            if (generated != null) generated.Dispose();
            if (slide != null) slide.Dispose();
        }

        public void PaintPreview(object sender, PaintEventArgs args)
        {
            Rectangle rect = preview.ClientRectangle;
            Graphics graphics = args.Graphics;
            if (selectedMode == "纯色")
            {
                graphics.Clear(PracticeBackgroundColor(window.ReadQualemexSetting("bgcolor")));
            }
            else
            {
                if (wallpaper == null && generated == null)
                {
                    // IndexOf returns -1 for a name that is not a preset, such as a browsed file
                    // path, so index falls back to the first artwork.
                    int index = Math.Max(0, Array.IndexOf(BackgroundPresets, selectedImage));
                    generated = new Bitmap(640, 400);
                    using (Graphics gallery = Graphics.FromImage(generated))
                    {
                        PaintThemePreview(gallery, new Rectangle(0, 0, 640, 400), BackgroundArtwork[index], false);
                    }
                }
                // Only slideshow mode uses the slide; otherwise, or when no slide is loaded, the
                // wallpaper wins, then the generated preview.
                Bitmap image = (selectedMode == "幻灯片放映" ? slide : null) ?? wallpaper ?? generated;
                PaintPracticeBackgroundImage(graphics, rect, image, window.ReadQualemexSetting("fit"));
            }
        }

        public void BrowseImage(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "选择模拟桌面背景",
                Filter = "图片|*.jpg;*.jpeg;*.png;*.bmp;*.gif|所有文件|*.*",
                CheckFileExists = true,
                RestoreDirectory = true
            })
            {
                if (dialog.ShowDialog(window) != DialogResult.OK) return;
                Bitmap image = LoadPracticeBackgroundImage(dialog.FileName);
                // A null result means the file could not be loaded; the user is told and the
                // previous image is kept.
                if (image == null) { MessageBox.Show(window, "无法读取所选图片。", "浏览图片"); return; }
                showImage(dialog.FileName, image);
                window.SaveQualemexSetting(BackgroundImageKey, dialog.FileName);
            }
        }

        public bool IsSlideshow() { return selectedMode == "幻灯片放映"; }

        /// <summary>
        /// Takes ownership of the new slide and disposes the old one; a null argument just clears
        /// the slide.
        /// </summary>
        public void ShowSlide(Bitmap image)
        {
            if (slide != null) slide.Dispose();
            slide = image;
            preview.Invalidate();
        }

        /// <summary>
        /// "background" is answered from the in-memory mode. Other keys come from stored settings,
        /// falling back to defaults, and to null if the key has no default.
        /// </summary>
        public string Read(string key)
        {
            if (key == "background") return selectedMode;
            string fallback;
            defaults.TryGetValue(key, out fallback);
            return window.ReadQualemexSetting(key) ?? fallback;
        }

        public void Save(IDictionary<string, string> updates)
        {
            string updatedMode;
            if (updates.TryGetValue("background", out updatedMode))
            {
                // The mode is updated before saving so that the visibility switches below use the
                // new value; legacy mode also mirrors it into practiceSettings.
                selectedMode = updatedMode;
                if (legacy) window.practiceSettings["个性化/背景"] = updatedMode;
            }
            window.SaveQualemexSettings(updates);
            choices.Visible = selectedMode == "图片"; colors.Visible = selectedMode == "纯色"; album.Visible = selectedMode == "幻灯片放映";
            // The album is rebuilt only when the mode, interval or shuffle setting changed.
            if (updates.ContainsKey("background") || updates.ContainsKey("interval") || updates.ContainsKey("shuffle")) refreshAlbum();
            // Solid colour disables the fit row; FitRowState turns that into hiding it.
            if (fitRow != null) fitRow.Enabled = selectedMode != "纯色";
            preview.Invalidate();
        }

        public void OpenColors()
        {
            navigate("颜色");
        }

        public void OpenLockScreen()
        {
            navigate("锁屏界面");
        }

        public void LayoutRelated(object sender, EventArgs e)
        {
            // Hidden below 695 px. Otherwise it sits 24 px from the right edge, but no further
            // right than 690. For example, width 900 with a 250 px panel gives min(626, 690) =
            // 626.
            related.Visible = content.ClientSize.Width >= 695;
            related.Left = Math.Min(content.ClientSize.Width - related.Width - 24, 690);
        }

        public void DetachRelated(object sender, EventArgs e)
        {
            content.ClientSizeChanged -= placeRelated;
        }
    }

    private sealed class PresetTile
    {
        public BackgroundState state;
        public string name;
        public string artwork;
        public Button tile;

        public void PaintTile(object sender, PaintEventArgs args)
        {
            // The 3 px inset leaves room for the tile's border colour.
            PaintThemePreview(args.Graphics, new Rectangle(3, 3, tile.Width - 6, tile.Height - 6), artwork, false);
        }

        public void Choose(object sender, EventArgs e) { state.choosePreset(name); }
    }

    private sealed class FitRowState
    {
        public BackgroundState state;
        public Control row;

        /// <summary>
        /// Mirrors Enabled onto Visible.
        /// </summary>
        public void SyncVisibility(object sender, EventArgs e) { row.Visible = row.Enabled; }
    }

    private sealed class PaletteState
    {
        public FlowLayoutPanel panel;
        public FlowLayoutPanel grid;
        public ToolTip tip;
        public Action<string> choose;
        public WindowsTaskWindow window;
        public string key;
        public string initial;
        public string[] names;
        public int[] values;
        public Control preview;

        public void DisposeTip(object sender, EventArgs e) { tip.Dispose(); }

        /// <summary>
        /// panel.Text holds the selected value, and each swatch compares it in PaintCheck.
        /// Invalidate(true) repaints the swatches so the check mark moves.
        /// </summary>
        public void Choose(string value)
        {
            panel.Text = value;
            window.SaveQualemexSetting(key, value);
            grid.Invalidate(true);
            preview.Invalidate();
        }

        public void PickCustom(object sender, EventArgs e)
        {
            using (ColorDialog dialog = new ColorDialog())
            {
                // Starts from the current value. If that cannot be resolved, it uses the initial
                // value's colour, itself falling back to the first palette value. The mask drops
                // the alpha channel.
                dialog.Color = PaletteColor(panel.Text, names, values, PaletteColor(initial, names, values, values[0]).ToArgb() & 0xffffff);
                dialog.FullOpen = true;
                // The picked colour is stored as "#" plus six upper-case hex digits.
                if (dialog.ShowDialog(window) == DialogResult.OK) choose("#" + (dialog.Color.ToArgb() & 0xffffff).ToString("X6"));
            }
        }
    }

    private sealed class PaletteSwatch
    {
        public PaletteState palette;
        public string name;
        public Color color;

        public void PaintCheck(object sender, PaintEventArgs args)
        {
            if (palette.panel.Text != name) return;
            // Draws the check in black on light swatches (brightness above 0.6) and in white on
            // darker ones.
            using (Pen pen = new Pen(color.GetBrightness() > .6f ? Color.Black : Color.White, 2))
                args.Graphics.DrawLines(pen, new Point[] {new Point(12, 22), new Point(19, 29), new Point(31, 14)});
        }

        public void Choose(object sender, EventArgs e) { palette.choose(name); }
    }

    private sealed class SlideshowState
    {
        public string folder;
        public Label caption;
        public Timer timer;
        public string[] files;
        public string[] extensions;
        public int index;
        public Random random;
        public Action display;
        public Action update;
        public WindowsTaskWindow window;
        public Func<bool> active;
        public Action<Bitmap> show;

        public void DisposeTimer(object sender, EventArgs e)
        {
            timer.Dispose();
        }

        public void Display()
        {
            // Tries each file at most once, starting at index and skipping unreadable ones, so
            // index ends on the image shown. With an empty list the loop does not run and
            // show(null) clears the slide.
            for (int attempt = 0; attempt < files.Length; attempt++)
            {
                Bitmap image = LoadPracticeBackgroundImage(files[index]);
                if (image != null) { show(image); return; }
                index = (index + 1) % files.Length;
            }
            show(null);
        }

        public void Advance(object sender, EventArgs e)
        {
            // With fewer than two files there is nothing to advance to; Refresh never starts the
            // timer in that case.
            if (files.Length < 2) return;
            // A shuffle step between 1 and Length − 1 never lands on the current image. For
            // example, with 5 files, index 3 and step 4 gives (3 + 4) % 5 = 2.
            int step = window.ReadQualemexSetting("shuffle") == "开" ? random.Next(1, files.Length) : 1;
            index = (index + step) % files.Length;
            display();
        }

        public void Refresh()
        {
            timer.Stop();
            caption.Text = string.IsNullOrEmpty(folder) ? "内置预览" : folder;
            // When the album is not active, the slide is cleared and the timer stays stopped.
            if (!active()) { show(null); return; }
            files = new string[0];
            if (Directory.Exists(folder))
            {
                try
                {
                    // Files are sorted by path without regard to case. I/O and access errors leave
                    // the list empty.
                    files = Directory.EnumerateFiles(folder).Where(IsImage).OrderBy(path => path, StringComparer.OrdinalIgnoreCase).ToArray();
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            index = 0;
            display();
            if (files.Length < 2) return;
            string selected = window.ReadQualemexSetting("interval") ?? "1 分钟";
            string[] labels = {"1 分钟", "10 分钟", "30 分钟", "1 小时", "6 小时", "1 天"};
            int[] delays = {1, 10, 30, 60, 360, 1440};
            // An unknown interval label falls back to the first delay, one minute. For example, "6
            // 小时" gives 360 × 60000 = 21,600,000 ms.
            timer.Interval = delays[Math.Max(0, Array.IndexOf(labels, selected))] * 60000;
            timer.Start();
        }

        public void BrowseFolder(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { Description = "选择幻灯片图片文件夹", ShowNewFolderButton = false })
            {
                if (Directory.Exists(folder)) dialog.SelectedPath = folder;
                if (dialog.ShowDialog(window) != DialogResult.OK) return;
                folder = dialog.SelectedPath;
                // The folder is saved before update runs, so the refresh reads the new path.
                window.SaveQualemexSetting("practiceBackgroundAlbum", folder);
                update();
            }
        }

        public bool IsImage(string path)
        {
            // Path.GetExtension includes the leading dot, so the entries in extensions must
            // include it too; the match ignores case.
            return extensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
        }
    }
}
