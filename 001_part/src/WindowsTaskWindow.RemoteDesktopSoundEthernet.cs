/*
 * Builds simulated settings pages in WinForms for remote desktop, sound devices and volume, and
 * the Ethernet status, profile and properties views. Every persistent choice goes through
 * ReadQualemexSetting and SaveQualemexSetting under short string keys such as "rdp", "speaker",
 * "microphone", "profile" and "ipMode". A page is updated by clearing its container and calling
 * its builder again, which reads the stored values fresh. Navigation is done through Action
 * callbacks passed down from the caller, so a subpage's back button returns wherever the caller
 * chose. The microphone's disabled state is also mirrored into the "system" setting "输入设备状态".
 */
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal sealed partial class WindowsTaskWindow : Form
{
    /// <summary>
    /// Draws a heading over a 1-pixel silver rule at y+13 that spans 890 px. The label sits at y+3
    /// on a white background and is brought to the front, so the text masks the part of the rule
    /// behind it.
    /// </summary>
    void ClassicSystemSection(Control dialog, string text, int y)
    {
        Panel line = new Panel { Bounds = new Rectangle(220, y + 13, 890, 1), BackColor = Color.Silver };
        dialog.Controls.Add(line);
        Label label = TextAt(dialog, text, 219, y + 3); label.BackColor = Color.White; label.BringToFront();
    }

    /// <summary>
    /// Chooses the body height from the stored state: 585 when remote desktop is on, so the extra
    /// block fits, and 270 when it is off.
    /// </summary>
    void ShowRemoteDesktopSettings(Panel content, Panel view, Action back)
    {
        // Only the exact value "开" counts as on. A missing setting (null) or any other string
        // reads as off.
        bool enabled = ReadQualemexSetting("rdp") == "开";
        Panel body = SystemPreferencesBody(content, "远程桌面", enabled ? 585 : 270);
        AddQualemexSettingsHelp(QualemexSettingsRightPanel(body), 0, 94);
        DisplayCaption(body, "远程桌面允许你使用远程桌面客户端(适用于 Windows、Android、iOS 和 macOS)从远程设备连接到这台电脑并加以控制。这样，你就可以通过其他设备工作，如同直接在这台电脑上工作一样。", 17, 0, false, 420, false);
        DisplayCaption(body, "启用远程桌面", 17, 80, false);
        // With AutoCheck false, a click does not flip Checked by itself. The shown state comes
        // only from the stored setting when the page is rebuilt.
        NetworkToggle toggle = new NetworkToggle { Bounds = new Rectangle(18, 103, 94, 28), BackColor = Color.White, AccessibleName = "启用远程桌面", Checked = enabled, AutoCheck = false };
        body.Controls.Add(toggle);
        // The handler uses the enabled value captured at build time, saves its opposite, then
        // clears content and re-runs this method. For example, enabled true saves "关", and the
        // rebuild reads off and lays out the 270-high body without the extra block.
        toggle.Click += delegate { SaveQualemexSetting("rdp", enabled ? "关" : "开"); Clear(content); ShowRemoteDesktopSettings(content, view, back); };
        if (enabled)
        {
            // These checkboxes are shown but disabled, so their stored values cannot be changed
            // from this page.
            NoticeCheck(body, "rdpWake", "接通电源时，让我的电脑保持唤醒状态以进行连接", 18, 154, false).Enabled = false;
            NoticeCheck(body, "rdpDiscover", "使我的电脑在专用网络上可被发现，以支持从远程设备进\r\n行自我连接", 18, 211, true, 42).Enabled = false;
            // Advanced settings replaces the outer view rather than content, and it forwards back
            // unchanged so its arrow returns where the caller chose.
            DisplayLink(body, "高级设置", 17, 266, delegate { ShowRemoteDesktopAdvanced(view, back); });
            DisplayCaption(body, "如何连接到这台电脑", 17, 332, true); DisplayCaption(body, "使用这台电脑的名称从远程设备进行连接:", 17, 379); DisplayCaption(body, SimulatedComputerName, 17, 404, false, 0, true);
            DisplayLink(body, "远程设备上还未安装远程桌面客户端？", 17, 433, null);
        }
        // The account section moves with the layout: it sits at 503/541 when the enabled block
        // fills 154–433, and at 160/196 otherwise.
        DisplayCaption(body, "用户账户", 17, enabled ? 503 : 160, true); DisplayLink(body, "选择可远程访问这台电脑的用户", 17, enabled ? 541 : 196, null);
    }

    void ShowRemoteDesktopAdvanced(Panel view, Action back)
    {
        // Treats the last Panel in view as the header that SystemPreferencesBody just added. It
        // grows that panel to 108 and moves its first Label down to make room for the back arrow
        // and the caption above it.
        Clear(view); Panel body = SystemPreferencesBody(view, "高级设置", 500);
        Panel header = view.Controls.OfType<Panel>().Last(); header.Height = 108; Label heading = header.Controls.OfType<Label>().First(); heading.Location = new Point(61, 46);
        ButtonAt(header, "←", new Rectangle(12, 0, 37, 32), Color.White, Color.Black, back).AccessibleName = "返回远程桌面"; DisplayCaption(header, "设置", 61, 5); SoundGlyph(header, "\uE80F", 20, 52, 15);
        DisplayCaption(body, "配置网络级别身份验证", 21, 6, true);
        CheckBox nla = NoticeCheck(body, "nla", "需要计算机使用网络级别身份验证进行连接(建议)", 22, 50, true, 30);
        nla.AccessibleName = "需要使用网络级别身份验证";
        DisplayLink(body, "为何允许仅使用网络级别身份验证的连接？", 20, 100, null);
        DisplayCaption(body, "外部连接", 21, 167, true);
        DisplayLink(body, "了解如何允许来自你的本地网络外部的远程连接", 20, 205, null);
        DisplayCaption(body, "远程桌面接口", 21, 272, true);
        // The listening port is fixed text and is not read from any setting.
        DisplayCaption(body, "当前远程桌面", 21, 321); DisplayCaption(body, "3389", 128, 321, false, 0, true);
        DisplayLink(body, "了解如何更改远程桌面的侦听端口", 20, 335, null);
        // Moves the help panel to Left 1072, to the right of its default position from
        // QualemexSettingsRightPanel.
        Panel help = QualemexSettingsRightPanel(body); help.Left = 1072; AddQualemexSettingsHelp(help, 6, 100);
    }

    /// <summary>
    /// Returns true only when the effective value is "禁用". A per-key setting wins. If that setting
    /// is null, "microphone" falls back to the system setting "输入设备状态" (default "启用"), and every
    /// other key falls back to "启用". For example, with no "speaker" setting the result is false.
    /// </summary>
    bool AudioDisabled(string key)
    {
        return (ReadQualemexSetting(key) ?? (key == "microphone" ? Setting("system", "输入设备状态", "启用") : "启用")) == "禁用";
    }

    /// <summary>
    /// Creates a combo box holding just one item, preselected. No handler is attached, so the
    /// selection is display only and is never saved.
    /// </summary>
    ComboBox SoundChoice(Panel panel, string name, int x, int y, int width, string option)
    {
        ComboBox box = new QualemexDateComboBox(true, false) { ClosedSelectionHeight = 24, Bounds = new Rectangle(x, y, width, 33), AccessibleName = name, Font = new Font("Segoe UI", 10.0f) };
        box.Items.Add(option); box.SelectedIndex = 0; panel.Controls.Add(box); return box;
    }

    void SoundGlyph(Control panel, string glyph, int x, int y, int size)
    { TextAt(panel, glyph, x, y).Font = new Font("Segoe MDL2 Assets", size); }

    /// <summary>
    /// Builds a volume glyph, a slider and a numeric label placed at x+width+38. Each slider move
    /// updates the label and saves the value as a string under key. When enabled is false, the
    /// slider is greyed and shows initial.
    /// </summary>
    void SoundVolume(Panel panel, string key, string name, int x, int y, int width, int initial, bool enabled = true)
    {
        // Uses the stored value only when the slider is enabled and the text parses. For example,
        // a missing or "abc" value gives initial, and enabled false gives initial even if "70" is
        // stored.
        int value; if (!enabled || !int.TryParse(ReadQualemexSetting(key), out value)) value = initial;
        SoundGlyph(panel, enabled ? "\uE767" : "\uE74F", x - 27, y + 5, 14);
        Label number = TextAt(panel, value.ToString(), x + width + 38, y + 4); number.Font = new Font(Font.FontFamily, 14.0f); if (!enabled) number.ForeColor = Color.Gray;
        DisplayStrengthSlider slider = new DisplayStrengthSlider(0) { Bounds = new Rectangle(x, y, width, 31), Value = value, Enabled = enabled, AccessibleName = name };
        slider.ValueChanged += delegate { number.Text = slider.Value.ToString(); SaveQualemexSetting(key, slider.Value.ToString()); };
        panel.Controls.Add(slider);
    }

    void ShowSoundSettings(Panel content, Panel view, Action returnToSound)
    {
        // The scroll panel is added before the header. WinForms docks later-added controls first,
        // so the Top header claims its strip and the Fill area takes the space below.
        Panel header = new Panel { Dock = DockStyle.Top, Height = 57, BackColor = Color.White }; Heading(header, "声音", 16, 1);
        // A minimum height of 884 lets the scroll reach the advanced launcher row, which ends at
        // 787+61=848.
        QualemexScrollPanel scroll = new QualemexScrollPanel { Dock = DockStyle.Fill, Name = "sound-scroll", BackColor = Color.White, AutoScrollMinSize = new Size(0, 884) };
        content.Controls.Add(scroll); content.Controls.Add(header);
        Panel related = QualemexSettingsRightPanel(scroll); related.Height = 370; DisplayCaption(related, "相关的设置", 0, 0);
        DisplayLink(related, "蓝牙和其他设备", 0, 22, delegate { ShowDeviceSettings(view, "蓝牙和其他设备", returnToSound); }); DisplayLink(related, "声音控制面板", 0, 61, null); DisplayLink(related, "麦克风隐私设置", 0, 100, null); DisplayLink(related, "轻松访问音频设置", 0, 139, null); AddQualemexSettingsHelp(related, 212, 306);
        Action opener = delegate { ShowSoundSubpage(view, "管理声音设备", returnToSound); };
        // Runs twice: i=0 builds the output section at top 0 with key "speaker", and i=1 builds
        // the input section at top 383 with key "microphone". The device box shows NoAudioDevice
        // while that key is disabled.
        for (int i = 0; i < 2; i++)
        {
            bool input = i == 1; int top = input ? 383 : 0; string kind = input ? "输入" : "输出"; string key = input ? "microphone" : "speaker";
            DisplayCaption(scroll, kind, 16, top + 1, true); DisplayCaption(scroll, "选择" + kind + "设备", 16, top + 48); SoundChoice(scroll, "选择" + kind + "设备", 17, top + 74, 279, AudioDisabled(key) ? NoAudioDevice : input ? Microphone : Speaker);
            DisplayCaption(scroll, "某些应用可以设置使用与此处选择的声音设备不同的声音设备。请在高级声音选项中自定义应用音量和设备。", 16, top + 123, false, 420, true);
            // key is declared inside the loop body, so each Click handler keeps its own device key
            // and opens the property subpage for that device.
            Button properties = DisplayLink(scroll, "设备属性", 16, top + 165, null); properties.AccessibleName = kind + "设备属性"; properties.Click += delegate { ShowSoundSubpage(view, "设备属性", returnToSound, key); };
            // The troubleshoot and manage positions are absolute (280/313 or 650/692), not offsets
            // from top.
            Button troubleshoot = DisplayButton(scroll, "疑难解答", 17, input ? 650 : 280, delegate { }); troubleshoot.Width = 111;
            Button manage = DisplayLink(scroll, "管理声音设备", 16, input ? 692 : 313, opener); manage.AccessibleName = input ? "管理输入声音设备" : "管理输出声音设备";
        }
        // While the speaker is disabled, the master slider is greyed and shows 0. Otherwise it
        // shows the stored "masterVolume", or 50 when nothing valid is stored.
        DisplayCaption(scroll, "主音量", 16, 210, false); bool speakerEnabled = !AudioDisabled("speaker"); SoundVolume(scroll, "masterVolume", "主音量", 42, 236, 315, speakerEnabled ? 50 : 0, speakerEnabled);
        DisplayCaption(scroll, "测试麦克风", 16, 592, false); SoundGlyph(scroll, "\uE720", 16, 615, 16);
        // The 17-px blue fill is added to the grey bar only while the microphone is enabled.
        Panel meter = new Panel { Bounds = new Rectangle(39, 625, 384, 5), BackColor = Color.FromArgb(204, 204, 204) }; if (!AudioDisabled("microphone")) meter.Controls.Add(new Panel { Dock = DockStyle.Left, Width = 17, BackColor = WindowsBlue }); scroll.Controls.Add(meter);
        DisplayCaption(scroll, "高级声音选项", 16, 756, true); QualemexLauncherRow(scroll, AppSoundTitle, "自定义应用音量和扬声器或其使用的设备。", "\uE9E9", new Rectangle(17, 787, 429, 61), Color.White, Color.Black, delegate { ShowSoundSubpage(view, AppSoundTitle, returnToSound); });
    }

    /// <summary>
    /// Works in three modes. The title "管理声音设备" shows the device list. A non-null deviceKey shows
    /// one device with an enable/disable button. Any other title shows the per-app volume page.
    /// </summary>
    void ShowSoundSubpage(Panel view, string title, Action back, string deviceKey = null)
    {
        Clear(view); bool management = title == "管理声音设备"; Panel header = new Panel { Dock = DockStyle.Top, Height = management ? 87 : 115, BackColor = Color.White }; AddQualemexSettingsBack(header, "返回声音", back);
        // The home button returns to the settings home.
        Button home = ButtonAt(header, "\uE80F", new Rectangle(13, 45, 31, 32), Color.White, Color.Black, delegate { ShowHome(view); }); home.Font = new Font("Segoe MDL2 Assets", 16f); home.Padding = Padding.Empty; home.AccessibleName = "主页";
        Heading(header, title, 57, management ? 38 : 54);
        QualemexScrollPanel body = new QualemexScrollPanel { Dock = DockStyle.Fill, Name = "sound-subpage", BackColor = Color.White }; view.Controls.Add(body); view.Controls.Add(header);
        Panel help = new Panel { Bounds = new Rectangle(1068, 3, 218, 155), BackColor = Color.White }; body.Controls.Add(help); AddQualemexSettingsHelp(help, 0, 94);
        // Returns early, so the layout below applies only to the other two modes.
        if (management) { ShowManagedAudio(body); return; }
        if (deviceKey != null)
        {
            DisplayCaption(body, deviceKey == "speaker" ? Speaker : Microphone, 16, 8, false); bool disabled = AudioDisabled(deviceKey);
            // The button text reflects the current state. A click writes the inverse through
            // SetAudioDisabled and rebuilds this same subpage, so the label flips.
            DisplayButton(body, disabled ? "启用" : "禁用", 16, 45, delegate { SetAudioDisabled(deviceKey, !disabled); ShowSoundSubpage(view, title, back, deviceKey); });
            return;
        }
        DisplayCaption(body, "调整主音量以更改所有声音。你可以根据主音量按百分比调整特定应用和系统声音的音量。", 17, 24, false, 150, true);
        DisplayCaption(body, "主音量", 215, 8, false); DisplayCaption(body, "输出", 457, 8, false); DisplayCaption(body, "输入", 650, 8, false);
        // Here the master slider is disabled with initial 0, so it always shows 0 whatever
        // "masterVolume" holds. The system slider below is live, defaults to 100 and saves under
        // "systemVolume".
        SoundVolume(body, "masterVolume", "主音量", 246, 37, 121, 0, false); SoundChoice(body, "主输出", 458, 34, 180, NoAudioDevice); SoundChoice(body, "主输入", 651, 34, 180, NoAudioDevice);
        DisplayCaption(body, "应用", 17, 245, false, 0, true); DisplayCaption(body, "音量", 196, 245, false, 0, true); DisplayCaption(body, "输出", 509, 245, false, 0, true); DisplayCaption(body, "输入", 685, 245, false, 0, true);
        SoundGlyph(body, "\uE7F5", 17, 274, 16); DisplayCaption(body, "声音系统", 48, 277); SoundChoice(body, "应用输出", 511, 269, 163, "默认"); SoundChoice(body, "应用输入", 687, 269, 160, "默认");
        SoundVolume(body, "systemVolume", "声音系统音量", 245, 270, 160, 100, true); DisplayCaption(body, "重置为 Microsoft 推荐的默认值。", 17, 347, false, 0, true);
    }

    /// <summary>
    /// Caret glyphs for the expanded and collapsed rows in ShowManagedAudio.
    /// </summary>
    const string GlyphUp = "\u2303";
    const string GlyphDown = "\u2304";

    /// <summary>
    /// Writes "禁用" or "启用" under key. For the microphone it also writes the system setting, so
    /// AudioDisabled gives the same answer from either source.
    /// </summary>
    void SetAudioDisabled(string key, bool disabled)
    {
        string value = disabled ? "禁用" : "启用";
        SaveQualemexSetting(key, value);
        if (key == "microphone") Set("system", "输入设备状态", value);
    }

    /// <summary>
    /// The expanded flags live in a local array captured by render. They survive re-renders on this
    /// page but reset to collapsed whenever the page is built again.
    /// </summary>
    void ShowManagedAudio(Panel body)
    {
        DisplayCaption(body, "下面是你所有设备的列表。选择一个想要启用或禁用的设备。", 15, 3, false, 0, true);
        Panel list = new Panel { Bounds = new Rectangle(16, 57, 426, 440), BackColor = Color.White }; body.Controls.Add(list);
        // render is assigned null first so the anonymous method can call itself to redraw after a
        // click.
        bool[] expanded = new bool[2]; Action render = null;
        render = delegate
        {
            // Rebuilds every row from y=0. An expanded row takes 52 px and a collapsed row 43 px.
            // For example, with output expanded and input collapsed, the input row starts at 52.
            list.Controls.Clear(); int y = 0;
            for (int index = 0; index < 2; index++)
            {
                // A C# for-loop variable is shared across iterations. Without this copy, each
                // toggle would read index after the loop ends, which is 2.
                int current = index;
                bool microphone = index == 1;
                string kind = microphone ? "输入" : "输出";
                string active = AudioDisabled(microphone ? "microphone" : "speaker") ? "否" : "是";
                Panel group = new Panel { Bounds = new Rectangle(0, y, 426, expanded[index] ? 52 : 43), BackColor = Color.White }; list.Controls.Add(group);
                Label text = TextAt(group, kind, 16, 11); text.AccessibleName = kind; text.Cursor = Cursors.Hand; text.Width = 75;
                Label state = TextAt(group, active, 101, 11); state.AccessibleName = kind + "启用: " + active; state.Cursor = Cursors.Hand; state.Width = 60;
                Label caret = TextAt(group, expanded[index] ? GlyphUp : GlyphDown, 388, 11); caret.AccessibleName = kind; caret.Cursor = Cursors.Hand; caret.Width = 35;
                // All three labels share this handler, so clicking anywhere on a row flips only
                // that row and redraws the list.
                EventHandler toggle = delegate { expanded[current] = !expanded[current]; render(); };
                text.Click += toggle; state.Click += toggle; caret.Click += toggle;
                if (expanded[index])
                {
                    CheckBox box = NoticeCheck(group, microphone ? "Microphone" : "Speaker", "显示已禁用设备", 48, 38, false);
                    // Checked is set before the handler is attached, so the initial assignment
                    // saves nothing. Checked means disabled, and each change stores that state and
                    // redraws.
                    box.Checked = active == "否"; box.CheckedChanged += delegate { SetAudioDisabled(microphone ? "microphone" : "speaker", box.Checked); render(); };
                    y += 52;
                }
                else y += 43;
            }
        };
        render();
    }

    void ShowNetworkStatusPage(Panel content, Action profile, Action properties, Action connections)
    {
        DisplayCaption(content, "网络状态", 18, 10, true);
        Panel icon = new Panel { Bounds = new Rectangle(19, 60, 302, 91), BackColor = Color.White }; content.Controls.Add(icon);
        // Draws a line diagram with fixed pixel coordinates sized for this 302x91 panel. The pen
        // is disposed after each paint.
        icon.Paint += delegate(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics; g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(Color.Black, 1.8f))
            { g.DrawRectangle(pen, 7, 11, 34, 22); g.DrawPolygon(pen, new[] { new Point(7, 33), new Point(41, 33), new Point(47, 40), new Point(47, 43), new Point(1, 43), new Point(1, 40) }); g.DrawLine(pen, 54, 28, 116, 28); g.DrawRectangle(pen, 134, 11, 24, 34); g.DrawLines(pen, new[] { new Point(134, 23), new Point(140, 23), new Point(140, 35), new Point(151, 35), new Point(151, 23), new Point(158, 23) }); g.DrawLine(pen, 146, 46, 146, 52); g.DrawLine(pen, 178, 28, 240, 28); g.DrawEllipse(pen, 249, 5, 46, 46); g.DrawEllipse(pen, 261, 5, 22, 46); g.DrawLine(pen, 250, 21, 294, 21); g.DrawLine(pen, 250, 35, 294, 35); }
        };
        // Shows the private-network text only for "专用". A missing setting defaults to "公用" and
        // shows as public.
        Label name = new Label { Text = "以太网\r\n" + ((ReadQualemexSetting("profile") ?? "公用") == "专用" ? "专用网络" : "公用网络"), TextAlign = ContentAlignment.TopCenter, Bounds = new Rectangle(110, 53, 73, 37) }; icon.Controls.Add(name);
        DisplayCaption(content, "你已连接到 Internet", 17, 162, true); DisplayCaption(content, "如果你的流量套餐有限，则你可以将此网络设置为按流量计费的连接，或者更改其他属性。", 17, 194, false, 365, false);
        DisplayLink(content, "更改连接属性", 16, 237, profile); DisplayLink(content, "显示可用网络", 16, 286, null);
        DisplayCaption(content, "更改网络设置", 17, 346, true);
        QualemexLauncherRow(content, "更改适配器选项", "查看网络适配器并更改连接设置。", "\uE968", new Rectangle(18, 388, 330, 60), Color.White, Color.Black, connections);
        QualemexLauncherRow(content, "共享选项", "根据所连接到的网络，决定要共享的内容。", "\uE72D", new Rectangle(18, 448, 330, 60), Color.White, Color.Black, delegate { });
        QualemexLauncherRow(content, "网络疑难解答", "诊断并解决网络问题。", "\uE7BA", new Rectangle(18, 508, 330, 60), Color.White, Color.Black, delegate { });
        DisplayLink(content, "查看网络属性", 16, 569, properties); DisplayLink(content, "Windows 防火墙", 16, 608, null); DisplayLink(content, "网络和共享中心", 16, 647, null); DisplayLink(content, "网络重置", 16, 686, null);
        AddQualemexSettingsHelp(QualemexSettingsRightPanel(content), 10, 104);
    }

    void AddEthernetRelated(Panel content)
    {
        // The panel height of 371 leaves room for the help block that starts at 215.
        Panel related = QualemexSettingsRightPanel(content); related.Height = 371; DisplayCaption(related, "相关的设置", 0, 4);
        DisplayLink(related, "更改适配器选项", 0, 23, OpenConnections); DisplayLink(related, "更改高级共享设置", 0, 62, null); DisplayLink(related, "网络和共享中心", 0, 101, null); DisplayLink(related, "Windows 防火墙", 0, 140, null);
        AddQualemexSettingsHelp(related, 215, 309);
    }

    void ShowEthernetProfileDetails(Panel body, Action edit, Action dataUsage)
    {
        DisplayCaption(body, "网络配置文件", 8, 6, true);
        string[] values = { "公用", "专用" }; string[] notes = { "你的电脑对网络上的其他设备隐藏，不能用于打印机和文件共享。", "适用于你信任的网络，例如在家中或在工作单位。可以发现你的电脑，如经过设置，可以将其用于打印机和文件共享。" };
        for (int index = 0; index < values.Length; index++)
        {
            string value = values[index]; int y = 53 + index * 63;
            // A missing profile counts as "公用", so the first radio starts checked.
            RadioButton radio = new RadioButton { Text = value, AccessibleName = value, Bounds = new Rectangle(9, y, 190, 26), Checked = (ReadQualemexSetting("profile") ?? "公用") == value };
            // Passes a delegate rather than a value, so the painted state reads the setting each
            // time it is asked.
            PaintNoticeChoice(radio, delegate { return (ReadQualemexSetting("profile") ?? "公用") == value; }, true);
            // Switching radios fires CheckedChanged on both buttons. The guard makes only the
            // newly checked one save.
            radio.CheckedChanged += delegate { if (radio.Checked) SaveQualemexSetting("profile", value); };
            body.Controls.Add(radio); DisplayCaption(body, notes[index], 8, y + 31, false, 426, false);
        }
        AddNetworkDetailsHelp(body);
        DisplayLink(body, "配置防火墙和安全设置", 7, 188, null);
        DisplayCaption(body, "按流量计费的连接", 8, 258, true); DisplayCaption(body, "如果你的流量套餐有限，因此想要更好地控制数据使用量，可以将此连接设为按流量计费的网络。当你连接到此网络时，某些应用可能会改变工作方式，以减少数据使用量。", 8, 304, false, 437, false); DisplayCaption(body, "设为按流量计费的连接", 8, 383, false);
        DisplayToggle(body, "按流量计费的连接", "metered", 9, 408, "关", null);
        DisplayCaption(body, "如果设置流量上限，Windows 将为你进行按流量计费的连接设置，帮助你不超过上限。", 8, 449, false, 420, false);
        DisplayLink(body, "设置流量上限，以帮助控制在此网络上的数据使用量", 7, 504, dataUsage);
        DisplayCaption(body, "IP 设置", 8, 574, true);
        // Manual values appear only when ipMode is "手动" and ipv4 is "开". With manual mode but ipv4
        // not on, the assignment row says 手动 while the other fields stay blank.
        string mode = ReadQualemexSetting("ipMode"); bool manual = mode == "手动" && ReadQualemexSetting("ipv4") == "开";
        string ip = manual ? ReadQualemexSetting("ip") ?? "" : "";
        // Joins the DNS entries with "、" and skips null or empty ones. For example, dns1 set with
        // dns2 empty shows only dns1.
        string dns = manual ? string.Join("、", new[] { ReadQualemexSetting("dns1"), ReadQualemexSetting("dns2") }.Where(s => !string.IsNullOrEmpty(s))) : "";
        NetworkValueTable(body, 620, new[] { "IP 分配:", "IPv4 地址:", "IPv4 子网前缀长度:", "IPv4 网关:", "IPv4 DNS 服务器:" }, new[] { mode == "手动" ? "手动" : "自动(DHCP)", ip, manual ? ReadQualemexSetting("prefix") ?? "" : "", manual ? ReadQualemexSetting("gateway") ?? "" : "", dns });
        Button editButton = DisplayButton(body, "编辑", 9, 769, edit); editButton.AccessibleName = "编辑 IP 设置";
        DisplayCaption(body, "属性", 8, 859, true); AddNetworkProperties(body, 906, ip, dns);
    }

    /// <summary>
    /// Pairs names and values by index in rows 25 px apart. values must have at least as many
    /// entries as names.
    /// </summary>
    void NetworkValueTable(Panel body, int top, string[] names, string[] values)
    {
        for (int index = 0; index < names.Length; index++)
        {
            DisplayCaption(body, names[index], 11, top + index * 25, false); DisplayCaption(body, values[index], 161, top + index * 25, false, 0, true);
        }
    }

    void AddNetworkProperties(Panel body, int top, string ip, string dns)
    {
        string[] names = { "IPv4 地址:", "IPv4 DNS 服务器:", "主 DNS 后缀:", "制造商:", "描述:", "驱动程序版本:", "物理地址(MAC):" };
        // Every value except ip and dns is fixed text.
        string[] values = { ip, dns, "localdomain", "Intel Corporation", "Intel(R) 82574L Gigabit Network Connection", "12.17.10.8", "00-0C-29-E4-A8-F5" };
        NetworkValueTable(body, top, names, values);
        DisplayButton(body, "复制", 12, top + 173, delegate { CopyNetworkProperties(names, values); });
    }

    void ShowNetworkPropertiesPage(Panel properties)
    {
        DisplayCaption(properties, "属性", 8, 6, true); AddNetworkDetailsHelp(properties);
        // Uses the same manual rule as the profile page: mode "手动" and ipv4 "开".
        bool manual = ReadQualemexSetting("ipMode") == "手动" && ReadQualemexSetting("ipv4") == "开";
        string[] names = { "名称:", "描述:", "物理地址(MAC):", "状态:", "最大传输单元:", "连接速度(接收/传输):", "DHCP 已启用:", "DHCP 服务器:", "DHCP 租约获得时间:", "DHCP 租约到期时间:", "IPv4 地址:", "IPv6 地址:", "默认网关:", "DNS 服务器:", "DNS 域名:", "DNS 连接后缀:", "DNS搜索后缀列表:", "网络名称:", "网络类别:", "连接性(IPv4/IPv6)" };
        string ip = ReadQualemexSetting("ip") ?? ""; string prefix = ReadQualemexSetting("prefix");
        // Appends "/prefix" only when both parts are non-empty. For example, prefix "24" adds
        // "/24" to the stored address.
        if (ip.Length > 0 && !string.IsNullOrEmpty(prefix)) ip = ip + "/" + prefix;
        // This array matches names position by position, 20 entries each. In manual mode the DHCP
        // rows are blank. A missing profile shows as "公共".
        string[] values = { "以太网", "Intel(R) 82574L Gigabit Network Connection", "00:0c:29:e4:a8:f5", "可操作", "1500", "1000/1000(Mbps)", manual ? "否" : "是", manual ? "" : "192.168.1.1", manual ? "" : "2020年10月16日 12:00:00", manual ? "" : "2020年10月16日 12:00:00", manual ? ip : "192.168.1.1/24", "fe80::a55f:75cb:8d73:cdc4%11/64", manual ? ReadQualemexSetting("gateway") ?? "" : "192.168.1.1", manual ? string.Join("、", new[] { ReadQualemexSetting("dns1"), ReadQualemexSetting("dns2") }.Where(s => !string.IsNullOrEmpty(s))) : "192.168.1.1", "localdomain", "localdomain", "", "网络", ReadQualemexSetting("profile") == "专用" ? "专用" : "公共", "已连接到 Internet / 已连接到 未知网络" };
        NetworkValueTable(properties, 50, names, values);
        DisplayButton(properties, "复制", 9, 598, delegate { CopyNetworkProperties(names, values); });
    }

    static void CopyNetworkProperties(string[] names, string[] values)
    {
        // Produces one line per pair, with name and value separated by a tab, and places the text
        // on the clipboard.
        Clipboard.SetText(string.Join(Environment.NewLine, names.Select((name, index) => name + "\t" + values[index])));
    }

    void AddNetworkDetailsHelp(Panel body)
    {
        Panel help = new Panel { Bounds = new Rectangle(1060, 4, 210, 65), BackColor = Color.White }; body.Controls.Add(help); DisplayCaption(help, "有疑问？", 0, 4); DisplayLink(help, "获取帮助", 0, 25, null).Width = 195;
    }

    /// <summary>
    /// Disabling parent blocks input to all its descendants. The recursion then greys every Label
    /// and every Button that is not white, at all depths. Nothing here restores the original
    /// colours.
    /// </summary>
    static void DimNetworkEditorBackground(Control parent)
    {
        parent.Enabled = false;
        foreach (Control child in parent.Controls)
        {
            if (child is Label) child.ForeColor = Color.FromArgb(165, 165, 165);
            else if (child is Button && child.BackColor != Color.White) child.BackColor = Color.FromArgb(230, 230, 230);
            if (child.HasChildren) DimNetworkEditorBackground(child);
        }
    }

    string SimulatedComputerName
    {
        // A null "computer" setting falls back to DefaultSimulatedComputerName.
        get { return ReadQualemexSetting("computer") ?? DefaultSimulatedComputerName; }
    }
}
