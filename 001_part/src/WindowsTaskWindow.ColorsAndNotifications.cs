/*
 * Builds the WinForms pages of a practice settings window: a colours page with a hand-drawn
 * preview, a settings shell with a side list of pages and a search box, a notifications page and a
 * per-sender notifications page. Every control takes its starting value from ReadQualemexSetting.
 * That method checks the practiceSettings drafts first, then the question's step values, and for
 * the "vpn" environment the legacy labels. Changes go through SaveQualemexSettings, which writes
 * the same places back. Handlers compare the new value with the current stored value (or the
 * control's default) and save only when they differ. Previews and rows repaint by re-reading
 * settings after Invalidate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

internal sealed partial class WindowsTaskWindow : Form {
    /// <summary>
    /// Fills content with the colour page. When a value is changed, the settings are saved and the
    /// preview is invalidated, and the preview then repaints from the stored settings. navigate is
    /// used only by the "调整桌面背景" link.
    /// </summary>
    private void ShowPracticeColors(Panel content, bool legacy, Action<string> navigate) {
        string mode = ReadQualemexSetting("mode");
        // TryGetValue sets mode to null when the key is absent, so the next line still supplies
        // "浅色". The legacy page also honours an older value stored under "个性化/颜色".
        if (legacy && mode == null) practiceSettings.TryGetValue("个性化/颜色", out mode);
        mode = mode ?? "浅色";
        // Every later control is placed relative to this panel, so the legacy top offset of 72
        // moves the whole page down. The panel is 416×176, which is the size PaintColorPreview
        // lays out for.
        Panel preview = new Panel { Bounds = new Rectangle(24, legacy ? 72 : 8, 416, 176), AccessibleName = "颜色效果预览" };
        FlowLayoutPanel modes = BackgroundOptions("外观");
        modes.Location = new Point(24, preview.Bottom + 18);
        modes.MinimumSize = new Size(430, 0);
        // ColorChoice attaches its own save-and-invalidate handler first, so the handler added
        // below runs after the new mode is already saved.
        ComboBox modeChoice = ColorChoice(modes, "mode", legacy ? "默认应用颜色" : "选择颜色", new[] { "浅色", "深色", "自定义" }, mode, preview);
        FlowLayoutPanel customModes = BackgroundOptions("自定义配色");
        customModes.Visible = mode == "自定义";
        // The defaults here, "深色" for the system area and "浅色" for app windows, match the
        // fallbacks the Paint handler uses. This keeps an unsaved box consistent with the preview.
        ComboBox surface = ColorChoice(customModes, "systemColorMode", "系统区域", new[] { "浅色", "深色" }, ReadQualemexSetting("systemColorMode") ?? "深色", preview);
        ComboBox app = ColorChoice(customModes, "appColorMode", "应用窗口", new[] { "浅色", "深色" }, ReadQualemexSetting("appColorMode") ?? "浅色", preview);
        modes.Controls.Add(customModes);
        modeChoice.SelectedIndexChanged += delegate {
            customModes.Visible = modeChoice.SelectedItem != null && modeChoice.SelectedItem.ToString() == "自定义";
            preview.Invalidate();
        };
        // With toggle set, ColorSwitch wraps the switch in its own titled group, instead of using
        // a plain checkbox labelled with the title.
        CheckBox transparency = ColorSwitch(modes, "transparent", "透明效果", preview, true);
        FlowLayoutPanel accent = BackgroundOptions("主题色");
        modes.Controls.Add(accent);
        CheckBox autoAccentSwitch = ColorSwitch(accent, "accentAuto", "从我的背景自动选择一种主题色", preview, false);
        FlowLayoutPanel palette = PracticeColorPalette("accent", "预设主题色", "Windows 颜色", "默认蓝色", AccentNames, AccentValues, preview);
        accent.Controls.Add(palette);
        FlowLayoutPanel locations = BackgroundOptions("应用主题色的位置");
        modes.Controls.Add(locations);
        CheckBox start = ColorSwitch(locations, "startAccent", "开始菜单、任务栏和操作中心", preview, false);
        CheckBox frame = ColorSwitch(locations, "frameAccent", "标题栏和窗口边框", preview, false);
        // Sampled once while the page is built, so a background changed later only shows up here
        // after the page is rebuilt.
        Color backgroundTheme = BackgroundAccent();
        // Settings are re-read on every paint. Start and frame come straight from their
        // checkboxes. Example: mode "自定义" with nothing stored for the two sub-modes gives darkApp
        // false (app default "浅色") and darkSurface true (system default "深色").
        preview.Paint += delegate (object s, PaintEventArgs e) {
            bool darkApp = (ReadQualemexSetting("mode") ?? mode) == "深色" || ((ReadQualemexSetting("mode") ?? mode) == "自定义" && (ReadQualemexSetting("appColorMode") ?? "浅色") == "深色");
            bool darkSurface = (ReadQualemexSetting("mode") ?? mode) == "深色" || ((ReadQualemexSetting("mode") ?? mode) == "自定义" && (ReadQualemexSetting("systemColorMode") ?? "深色") == "深色");
            Color preferred = PaletteColor(ReadQualemexSetting("accent") ?? "默认蓝色", AccentNames, AccentValues, 0x2367C9);
            // Only the exact value "开" turns on the automatic accent; a missing value falls back
            // to "关".
            bool autoAccent = (ReadQualemexSetting("accentAuto") ?? "关") == "开";
            Color previewAccent = autoAccent ? backgroundTheme : preferred;
            PaintColorPreview(e.Graphics, preview.ClientRectangle, previewAccent, darkApp, darkSurface, (ReadQualemexSetting("transparent") ?? "关") == "开", start.Checked, frame.Checked);
        };
        content.Controls.Add(preview); content.Controls.Add(modes);
        // The link sits at x 470, so it is shown only while content is at least 630 pixels wide.
        // The same check runs again on every resize.
        Button backgroundLink = DisplayLink(content, "调整桌面背景", 470, preview.Top + 12, delegate { navigate("背景"); });
        backgroundLink.Width = 140; backgroundLink.Visible = content.ClientSize.Width >= 630;
        EventHandler updateLinkVisibility = delegate { if (!backgroundLink.IsDisposed) backgroundLink.Visible = content.ClientSize.Width >= 630; };
        // Removing the resize handler when the link is disposed keeps content from calling into a
        // link that a later Clear has removed.
        content.ClientSizeChanged += updateLinkVisibility; backgroundLink.Disposed += delegate { content.ClientSizeChanged -= updateLinkVisibility; };
        // The legacy page also mirrors both switches into the "taskbar" settings under their
        // titles. ColorSwitch reads the same place when "startAccent" or "frameAccent" has no
        // value yet.
        if (legacy) {
            start.CheckedChanged += delegate { Set("taskbar", start.AccessibleName, start.Checked ? "开" : "关"); };
            frame.CheckedChanged += delegate { Set("taskbar", frame.AccessibleName, frame.Checked ? "开" : "关"); };
        }
}
    /// <summary>
    /// Adds a titled group holding a drop-down list to parent and returns the list. The selection
    /// is stored under key, and preview is invalidated on every change.
    /// </summary>
    private ComboBox ColorChoice(Control parent, string key, string title, string[] options, string initial, Control preview) {
        FlowLayoutPanel group = BackgroundOptions(title);
        ComboBox choice = new ComboBox { Width = 258, DropDownStyle = ComboBoxStyle.DropDownList, Name = "field-" + key, AccessibleName = title };
        choice.Items.AddRange(options);
        // IndexOf gives -1 when initial is not one of the options, and Math.Max turns that into
        // the first option. The index is set before the handler is attached, so building the box
        // never saves anything.
        choice.SelectedIndex = Math.Max(0, Array.IndexOf(options, initial));
        // Choosing the value that is already stored writes nothing, so Record is not called again
        // for it.
        choice.SelectedIndexChanged += delegate {
            // With nothing stored, the value is compared against the initial one the box showed.
            if ((choice.SelectedItem ?? options[0]).ToString() != (ReadQualemexSetting(key) ?? initial)) SaveQualemexSettings(new Dictionary<string, string> { { key, choice.SelectedItem.ToString() } });
            preview.Invalidate();
        };
        group.Controls.Add(choice); parent.Controls.Add(group);
        return choice;
    }

    /// <summary>
    /// Returns a switch bound to key, stored as "开" or "关". A toggle is a 90×28 NetworkToggle
    /// inside its own group titled title. Otherwise it is a plain auto-sized checkbox that shows
    /// title as its text.
    /// </summary>
    private CheckBox ColorSwitch(Control parent, string key, string title, Control preview, bool toggle = false) {
        if (toggle) {
            FlowLayoutPanel group = BackgroundOptions(title);
            parent.Controls.Add(group);
            parent = group;
        }
        CheckBox choice = toggle ? new NetworkToggle { Width = 90, Height = 28 } : new CheckBox { Text = title, AutoSize = true, Margin = new Padding(3, 5, 3, 9) };
        choice.Name = "field-" + key;
        choice.AccessibleName = title;
        string value = ReadQualemexSetting(key);
        // The two accent-location keys fall back to the "taskbar" setting under the same title,
        // with default "关".
        if (value == null && (key == "startAccent" || key == "frameAccent")) value = Setting("taskbar", title, "关");
        // Only "开" checks the box; null or any other value leaves it unchecked.
        choice.Checked = value == "开";
        choice.CheckedChanged += delegate {
            // The baseline is the stored value, else the value found at creation, else "关".
            // Example: "startAccent" unset and the taskbar setting "开" gives a checked box.
            // Unchecking it compares "关" with "开" and saves "关".
            if ((choice.Checked ? "开" : "关") != (ReadQualemexSetting(key) ?? value ?? "关")) SaveQualemexSettings(new Dictionary<string, string> { { key, choice.Checked ? "开" : "关" } });
            preview.Invalidate();
        };
        parent.Controls.Add(choice);
        return choice;
    }

    /// <summary>
    /// Picks one colour to stand for the current desktop background. A solid background ("纯色") uses
    /// its stored colour. A custom image that is not a preset gives its centre pixel. Everything
    /// else renders the matching preset artwork into a 24×24 bitmap and samples pixel (10, 12).
    /// </summary>
    private Color BackgroundAccent() {
        string kind = ReadQualemexSetting("background") ?? "";
        if (kind == "纯色") return PracticeBackgroundColor(ReadQualemexSetting("bgcolor"));
        string custom = ReadQualemexSetting(BackgroundImageKey);
        int preset = Array.IndexOf(BackgroundPresets, custom);
        if (custom != null && preset < 0) {
            // A using block accepts a null bitmap. When the image cannot be loaded, control falls
            // through to the preset sampling below.
            using (Bitmap source = LoadPracticeBackgroundImage(custom)) if (source != null) return source.GetPixel(source.Width / 2, source.Height / 2);
        }
        using (Bitmap sampleSource = new Bitmap(24, 24)) {
            // When no preset matches, index -1 becomes 0, so the first artwork is sampled.
            using (Graphics sampleGraphics = Graphics.FromImage(sampleSource)) PaintThemePreview(sampleGraphics, new Rectangle(0, 0, 24, 24), BackgroundArtwork[Math.Max(0, preset)], false);
            return sampleSource.GetPixel(10, 12);
        }
    }

    /// <summary>
    /// Draws the colour preview with fixed pixel positions meant for a 416×176 area. The layout is
    /// a gradient wallpaper, a 265×104 app window with a 22-pixel title bar, and a 326×25 taskbar
    /// at y 138. The title bar uses the accent only when frame is set, and the taskbar only when
    /// start is set.
    /// </summary>
    private static void PaintColorPreview(Graphics graphics, Rectangle bounds, Color accent, bool darkApp, bool darkSurface, bool transparency, bool start, bool frame) {
        Color appBack = darkApp ? Color.FromArgb(35, 43, 57) : Color.FromArgb(250, 252, 255);
        Color surfaceBack = darkSurface ? Color.FromArgb(31, 39, 53) : Color.FromArgb(228, 236, 249);
        using (LinearGradientBrush wallpaper = new LinearGradientBrush(bounds, Color.FromArgb(23, 44, 76), Color.FromArgb(104, 149, 183), 20f)) graphics.FillRectangle(wallpaper, bounds);
        using (SolidBrush body = new SolidBrush(appBack)) graphics.FillRectangle(body, 86, 21, 265, 104);
        using (SolidBrush title = new SolidBrush(frame ? accent : surfaceBack)) graphics.FillRectangle(title, 86, 21, 265, 22);
        // Transparency lowers the taskbar alpha from 255 to 166, so the wallpaper gradient shows
        // through it.
        using (SolidBrush taskbar = new SolidBrush(Color.FromArgb(transparency ? 166 : 255, start ? accent : surfaceBack))) graphics.FillRectangle(taskbar, 45, 138, 326, 25);
        using (SolidBrush sample = new SolidBrush(accent)) graphics.FillRectangle(sample, 104, 91, 64, 17);
        using (SolidBrush lines = new SolidBrush(darkApp ? Color.FromArgb(155, 169, 189) : Color.FromArgb(109, 124, 144))) {
            graphics.FillRectangle(lines, 104, 59, 130, 5);
            graphics.FillRectangle(lines, 104, 72, 211, 4);
        }
        // Four 7-pixel dots stand for taskbar icons, at x 177, 196, 215 and 234.
        using (SolidBrush white = new SolidBrush(Color.White)) for (int i = 0; i < 4; i++) graphics.FillEllipse(white, 177 + i * 19, 147, 7, 7);
    }

    /// <summary>
    /// Builds the settings shell in view. Three environments are routed to their own pages and
    /// return early. For the rest, a 324-wide left column holds the back button, home row, search
    /// box and page rows, and the right side holds a heading bar over a scrolling content panel.
    /// initial must be a page title or null, and scrollOffset restores the content scroll position.
    /// </summary>
    private void ShowQualemexSettings(Panel view, string initial = null, int scrollOffset = 0) {
        if (question.environment == "qualemex-system") {
            ShowSystemSettings(view, null, null, "返回锁屏界面");
            return;
        } else if (question.environment == "qualemex-devices") {
            ShowDeviceSettings(view, null, null, "返回声音");
            return;
        }
        QualemexSettingPage[] pages = QualemexSettings.Pages(question.environment);
        if (question.environment == "qualemex-ethernet" || question.environment == "qualemex-network") {
            ShowQualemexNetwork(view, true);
            return;
        }
        Clear(view);
        this.Text = QualemexSettingsTitle;
        QualemexScrollChrome.MatchWindowBorder(this.Handle);
        Panel layout = new Panel { Dock = DockStyle.Left, Width = 324, BackColor = Color.FromArgb(230, 230, 230) };
        QualemexScrollPanel side = new QualemexScrollPanel { Dock = DockStyle.Fill, BackColor = layout.BackColor, Name = "qualemex-settings-navigation" };
        Panel sideHeader = new Panel { Dock = DockStyle.Top, Height = 201, BackColor = layout.BackColor };
        layout.Controls.Add(side); layout.Controls.Add(sideHeader);
        Panel settingsBody = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
        QualemexScrollPanel content = new QualemexScrollPanel { Dock = DockStyle.Fill, BackColor = Color.White, Name = "qualemex-settings-content" };
        Panel itemHeader = new Panel { Dock = DockStyle.Top, Height = 80 };
        // WinForms docks controls in reverse order of adding. The Fill panels are added before the
        // Top or Left panels, so the header and the left column claim their edges first and the
        // Fill panel takes what is left.
        settingsBody.Controls.Add(content); settingsBody.Controls.Add(itemHeader); view.Controls.Add(settingsBody); view.Controls.Add(layout);
        AddQualemexSettingsBack(sideHeader, "返回设置", delegate { ShowQualemexSettingsLauncher(view, true); });
        // Passing null rebuilds the shell on the first page.
        QualemexLauncherRow(sideHeader, "主页", null, "\uE80F", new Rectangle(0, 49, 322, 43), side.BackColor, Color.Black, delegate { ShowQualemexSettings(view, null); }, -1);
        Label groupHeading = new Label { Text = pages[0].group, Font = new Font(Font, FontStyle.Bold), AutoSize = true, Location = new Point(15, 156) };
        sideHeader.Controls.Add(groupHeading);
        // ToDictionary throws if two pages share a title. The lookup with initial below also
        // throws when initial is not one of the titles.
        Dictionary<string, QualemexSettingPage> pagesByTitle = pages.ToDictionary(p => p.title);
        Action<QualemexSettingPage, QualemexSettingPage> navigate = null;
        List<Button> buttons = new List<Button>();
        QualemexSettingPage selectedPage = pages[0];
        QualemexSettingPage focusedPage = null;
        // navigator receives the buttons list while it is still empty. Rows are added to it
        // further down, and navigate invalidates them so their selection shading is redrawn.
        SettingsNavigator navigator = new SettingsNavigator { side = side, content = content, heading = itemHeader, pagesByTitle = pagesByTitle, buttons = buttons, owner = this, view = view };
        // Records the selected and focused pages for the row painters, then clears and redraws the
        // heading. ShowPage gets the focused page only when it differs from the selected one, so a
        // direct jump to a page passes null.
        navigate = navigator.navigate = delegate (QualemexSettingPage selected, QualemexSettingPage focused) {
            selectedPage = selected;
            focusedPage = focused;
            foreach (Button button in buttons) button.Invalidate();
            Clear(content); Clear(itemHeader);
            using (Graphics measure = side.CreateGraphics()) Heading(itemHeader, selected.title, 24, 31);
            navigator.ShowPage(selected, focused == selected ? null : focused);
        };
        string[] secondary = new[] { "桌面图标设置", "选择在开始菜单上显示的文件夹", "选择哪些图标显示在任务栏上", "打开或关闭系统图标", "更改数据格式", "语言选项" };
        // This list is built once, while selectedPage is still pages[0], so later navigation never
        // changes which rows appear. When the first page is titled "设置", the secondary titles are
        // dropped. When it is titled "个性化", the rows depend on the exercisePage member: for
        // "volume", "sounds" or "enhance" only secondary titles stay, otherwise only pages in the
        // first page's group stay.
        QualemexSettingPage[] results = pages.Where(p => (selectedPage.title != "设置" || !secondary.Contains(p.title)) && (selectedPage.title != "个性化" || ((exercisePage == "volume" || exercisePage == "sounds" || exercisePage == "enhance") && secondary.Contains(p.title)) || (exercisePage != "volume" && exercisePage != "sounds" && exercisePage != "enhance" && p.group == selectedPage.group))).ToArray();
        // The search offers only the filtered titles but resolves the chosen title against all
        // pages. It navigates with selected and focused equal, which reaches ShowPage as no focus.
        AddQualemexLauncherSearch(sideHeader, new Rectangle(16, 103, 290, 31), results.Select(p => p.title).ToArray(), delegate (string title) {
            QualemexSettingPage match = pages.FirstOrDefault(p => p.title == title);
            if (match != null) navigate(match, match);
        });
        // Glyphs are taken by row index modulo the array length. With the six-glyph set, a seventh
        // row would reuse the first glyph.
        string[] glyphs = pages[0].group == "个性化" ? new[] { "\uEB9F", "\uE790", "\uE7EF", "\uE7F4", "\uE770", "\uE8D2", "\uE8D3", "\uE7F4", "\uE713", "\uE7E7" } : new[] { "\uE7F4", "\uE767", "\uE7ED", "\uE708", "\uE7E8", "\uE8B7" };
        for (int i = 0; i < results.Length; i++) {
            QualemexSettingPage p = results[i];
            // Clicking a row rebuilds the whole shell for that title, not just the content.
            // scrollOffset is left at 0, so the content starts at the top.
            Button link = QualemexLauncherRow(side, p.title, null, glyphs[i % glyphs.Length], new Rectangle(0, i * 47, 306, 46), side.BackColor, Color.Black, delegate { ShowQualemexSettings(view, p.title); }, -1);
            link.Paint += delegate (object s, PaintEventArgs e) {
                // Only the selected page's row is decorated: a grey fill, a 4-pixel blue bar at x
                // 3, and a border that is 2 pixels wide when the row is also the focused page and
                // 1 otherwise.
                if (!p.Equals(selectedPage)) return;
                using (SolidBrush shade = new SolidBrush(Color.FromArgb(229, 229, 229))) e.Graphics.FillRectangle(shade, 0, 0, side.ClientSize.Width - 18, 46);
                using (Pen accent = new Pen(Color.FromArgb(0, 120, 212), 4)) e.Graphics.DrawLine(accent, 3, 36, 3, 11);
                using (Pen border = new Pen(Color.FromArgb(0, 120, 212), focusedPage == null || !p.Equals(focusedPage) ? 1 : 2)) e.Graphics.DrawRectangle(border, 0, 0, side.ClientSize.Width - 19, 45);
            };
            buttons.Add(link);
        }
        // Row widths follow the side panel's client width minus 18 pixels, the same width the
        // painters shade.
        side.Resize += delegate {
            if (side.Controls.Count > 0) side.Controls[0].Width = side.ClientSize.Width;
            foreach (Button button in buttons) button.Width = side.ClientSize.Width - 18;
        };
        navigate(initial == null ? pages[0] : pagesByTitle[initial], null);
        // Assigning AutoScrollPosition takes a positive offset even though reading it back gives
        // negative values.
        if (scrollOffset > 0) content.AutoScrollPosition = new Point(0, scrollOffset);
    }

    /// <summary>
    /// Adds a fixed 214×315 white column at x 750 of page for side notes and help links.
    /// </summary>
    private Panel QualemexSettingsRightPanel(Panel page) {
        Panel right = new Panel { Bounds = new Rectangle(750, 0, 214, 315), BackColor = Color.White };
        page.Controls.Add(right);
        return right;
    }
    /// <summary>
    /// Each caption sits at the given y, and its link sits 26 pixels below it.
    /// </summary>
    private void AddQualemexSettingsHelp(Panel right, int helpY, int feedbackY) {
        TextAt(right, "有疑问？", 0, helpY);
        QualemexSideLink(right, "获取帮助", helpY + 26, 0);
        TextAt(right, "让 Windows 变得更好", 0, feedbackY);
        QualemexSideLink(right, "提供反馈", feedbackY + 26, 0);
    }

    private void ShowQualemexDisplayNotes(Panel page) {
        Panel right = QualemexSettingsRightPanel(page);
        TextAt(right, "更优睡眠", 0, 0);
        right.Controls.Add(new Label { Text = "在晚间，夜间模式会显示较柔和的暖\r\n色，帮助你进入睡眠状态。选择“夜\r\n间模式设置”进行设置。", ForeColor = Color.DimGray, AutoSize = true, Location = new Point(0, 26) });
        AddQualemexSettingsHelp(right, 136, 231);
    }

    /// <summary>
    /// The action runs only when the link is clicked, so it is not called here.
    /// </summary>
    private static void AddSettingsLink(Control group, string text, Action action) {
        LinkLabel link = new LinkLabel { Text = text, AutoSize = true, Margin = new Padding(3, 6, 0, 3) };
        link.LinkClicked += delegate { action(); };
        group.Controls.Add(link);
    }

    /// <summary>
    /// Lookup order: the practiceSettings draft first, then the value of the first step with this
    /// key, then, only in the "vpn" environment, the legacy VPN setting under the mapped label.
    /// Otherwise the result is null.
    /// </summary>
    private string ReadQualemexSetting(string key) {
        string draft;
        if (practiceSettings.TryGetValue(key, out draft)) return draft;
        // A step matches when its key equals the key.
        int index = Array.FindIndex(question.steps, s => s.key == key);
        // An empty step value counts as unset and falls through to the next source.
        if (index >= 0 && !string.IsNullOrEmpty(values[index])) return values[index];
        string label;
        return question.environment == "vpn" && LegacyVpnLabels.TryGetValue(key, out label) ? Setting("vpn", label, null) : null;
    }

    /// <summary>
    /// Each update goes to practiceSettings, is recorded against the first step with the same key
    /// if one exists, and in the "vpn" environment is also mirrored to the legacy label. Afterwards
    /// ReadQualemexSetting returns the saved value from the draft.
    /// </summary>
    private void SaveQualemexSettings(IDictionary<string, string> updates) {
        foreach (KeyValuePair<string, string> update in updates) {
            practiceSettings[update.Key] = update.Value;
            int index = Array.FindIndex(question.steps, s => s.key == update.Key);
            if (index >= 0) Record(index, update.Value);
            string label;
            if (question.environment == "vpn" && LegacyVpnLabels.TryGetValue(update.Key, out label)) Set("vpn", label, update.Value);
        }
    }

    /// <summary>
    /// Fills content with the notifications page. The "notifications" toggle enables or disables
    /// the rest of the page. The sender row opens ShowNotificationSender with back, and focus is
    /// run by the "专注助手设置" link.
    /// </summary>
    private void ShowNotificationSettings(Panel content, Panel view, Action back, Action focus) {
        Panel headerBar = new Panel { Dock = DockStyle.Top, Height = 73, BackColor = Color.White };
        Heading(headerBar, "通知和操作", 17, 15);
        // A minimum scroll height of 895 keeps the sender row, which ends at y 785, reachable with
        // room below it.
        QualemexScrollPanel body = new QualemexScrollPanel { Dock = DockStyle.Fill, Name = "notice-scroll", BackColor = Color.White, AutoScrollMinSize = new Size(0, 895) };
        content.Controls.Add(body); content.Controls.Add(headerBar);
        Panel right = QualemexSettingsRightPanel(body);
        DisplayCaption(right, "获取你需要的通知", 0, 1, false, 0, false);
        DisplayCaption(right, "若要开始接收某个应用的通知，请转到“获取来自这些发送者的通知”，然后启用该应用。", 0, 28, false, 213, true);
        AddQualemexSettingsHelp(right, 137, 231);
        TextAt(body, "*其中某些设置已由组织隐藏或管理。", 17, 1).ForeColor = Color.FromArgb(210, 40, 27);
        DisplayCaption(body, "快速操作", 17, 40, true, 0, false);
        DisplayCaption(body, "你可以直接在操作中心添加、删除或重新排列快速操作。", 17, 89, false, 0, false);
        DisplayLink(body, "编辑快速操作", 17, 123);
        DisplayCaption(body, "通知", 17, 190, true, 0, false);
        DisplayCaption(body, GlobalNotifications, 17, 238, false, 0, false);
        CheckBox master = DisplayToggle(body, GlobalNotifications, "notifications", 18, 261, "开");
        DisplayCaption(body, "若要控制获取或不获取通知的时间，请试用专注助手。", 17, 302, false, 0, true);
        DisplayLink(body, "专注助手设置", 17, 315, focus);
        CheckBox lockScreen = NoticeCheck(body, "lockNotifications", "在锁屏界面上显示通知", 18, 359, true, 30);
        CheckBox calls = NoticeCheck(body, "lockCalls", "在锁屏界面上显示提醒和 VoIP 来电", 18, 391, true, 30);
        CheckBox sound = NoticeCheck(body, "allowNoticeSound", "允许通知播放声音", 18, 423, true, 30);
        NoticeCheck(body, "noticeWelcome", "更新后向我显示“欢迎 Windows”体验，并在我登录时突出显示\r\n更新内容和建议的内容", 18, 455, false, 43).Enabled = false;
        NoticeCheck(body, "noticeTips", "在使用 Windows 时获取提示、技巧和建议", 18, 498, false, 30).Enabled = false;
        DisplayCaption(body, "获取来自这些发送者的通知", 17, 584, true, 0, false);
        DisplayCaption(body, "选择发送者可查看更多设置。一些发送者还可能有其自己的通知设置。如果是这样，打开此发送者即可更改这些设置。", 17, 633, false, 428, false);
        DisplayCaption(body, "排序依据:", 17, 698, false, 0, true);
        DisplayCaption(body, "最新", 79, 698, false, 0, false);
        // Builds the sender status text. A missing value counts as on, because only "关" is
        // excluded. Example: enabled, "noticeBanner" set to "关" and "noticeSenderSound" unset
        // gives "开:声音".
        Func<bool, string> status = delegate (bool enabled) {
            if (!enabled) return "关";
            List<string> displayed = new List<string>();
            if (ReadQualemexSetting("noticeBanner") != "关") displayed.Add("横幅");
            if (ReadQualemexSetting("noticeSenderSound") != "关") displayed.Add("声音");
            return displayed.Count == 0 ? "开" : "开:" + string.Join("、", displayed);
        };
        Button senderRow = ButtonAt(body, "", new Rectangle(18, 725, 282, 60), Color.White, Color.Black, delegate { ShowNotificationSender(view, back); }); senderRow.AccessibleName = "设置发送者";
        CheckBox senderToggle = DisplayToggle(body, SenderNotifications, "settingsNotice", 314, 729, "开");
        senderRow.Paint += delegate (object s, PaintEventArgs e) {
            // The status is recomputed from stored settings on every paint, so invalidating the
            // row is enough to refresh it.
            using (SolidBrush textBrush = new SolidBrush(Color.FromArgb(32, 32, 32))) using (Font font = new Font(Font.FontFamily, 9.25F)) e.Graphics.DrawString(SenderNotifications + "\r\n" + status(ReadQualemexSetting("settingsNotice") != "关"), font, textBrush, 43, 14);
            using (SolidBrush bar = new SolidBrush(Color.FromArgb(207, 112, 0))) e.Graphics.FillRectangle(bar, 18, 12, 3, 37);
        };
        // Applies the stored master state to the page without saving anything. sync runs once at
        // the end of setup.
        Action sync = delegate {
            bool enabled = ReadQualemexSetting("notifications") != "关";
            foreach (Control control in body.Controls) if (control is CheckBox || control == senderRow || control is Button || control is LinkLabel) control.Enabled = enabled;
            // The master toggle is itself a CheckBox and was just disabled by the loop, so it is
            // switched back on.
            master.Enabled = true;
            // Only the last control in the right panel follows the master state.
            foreach (Control control in right.Controls) if (control == right.Controls[right.Controls.Count - 1]) control.Enabled = enabled;
        };
        master.CheckedChanged += delegate {
            bool enabled = master.Checked;
            foreach (Control control in body.Controls) if (control is CheckBox || control == senderRow || control is Button || control is LinkLabel) control.Enabled = enabled;
            master.Enabled = true;
            foreach (Control control in right.Controls) if (control == right.Controls[right.Controls.Count - 1]) control.Enabled = enabled;
            // The baseline is "开", so turning notifications on before anything is stored writes
            // nothing.
            if ((enabled ? "开" : "关") != (ReadQualemexSetting("notifications") ?? "开")) SaveQualemexSettings(new Dictionary<string, string> { { "notifications", enabled ? "开" : "关" } });
            senderRow.Invalidate();
        };
        senderToggle.CheckedChanged += delegate {
            if ((senderToggle.Checked ? "开" : "关") != (ReadQualemexSetting("settingsNotice") ?? "开")) SaveQualemexSettings(new Dictionary<string, string> { { "settingsNotice", senderToggle.Checked ? "开" : "关" } });
            senderRow.Invalidate();
        };
        sync();
    }

    /// <summary>
    /// Replaces the whole view, not just a content panel, with the per-sender page. Its back button
    /// runs back, and the home button rebuilds the settings shell on its first page.
    /// </summary>
    private void ShowNotificationSender(Panel view, Action back) {
        Clear(view);
        Panel header = new Panel { Dock = DockStyle.Top, Height = 104, BackColor = Color.White };
        AddQualemexSettingsBack(header, "返回通知和操作", back);
        Button home = ButtonAt(header, "\uE80F", new Rectangle(13, 46, 31, 32), Color.White, Color.Black, delegate { ShowQualemexSettings(view, null); }); home.Font = new Font("Segoe MDL2 Assets", 16F); home.Padding = Padding.Empty; home.AccessibleName = "主页";
        Heading(header, "设置", 56, 48);
        QualemexScrollPanel body = new QualemexScrollPanel { Dock = DockStyle.Fill, Name = "notice-sender", BackColor = Color.White, AutoScrollMinSize = new Size(0, 730) };
        view.Controls.Add(body); view.Controls.Add(header);
        DisplayCaption(body, "通知", 15, 3, false, 0, false);
        CheckBox master = DisplayToggle(body, SenderNotifications, "settingsNotice", 16, 27, "开");
        // The sender toggle can be used only while the global "notifications" setting is not "关".
        master.Enabled = ReadQualemexSetting("notifications") != "关";
        AddNotificationPreview(body, 16, false);
        AddNotificationPreview(body, 260, true);
        CheckBox banner = NoticeCheck(body, "noticeBanner", "显示通知横幅", 16, 230, true);
        CheckBox center = NoticeCheck(body, "noticeCenter", "在操作中心显示通知", 260, 230, true);
        DisplayCaption(body, HideNotice, 15, 288, false, 0, false);
        CheckBox hide = DisplayToggle(body, HideNotice, "hideNotice", 16, 313, "关");
        DisplayCaption(body, "当通知到达时播放声音", 15, 353, false, 0, false);
        CheckBox sound = DisplayToggle(body, "当通知到达时播放声音", "noticeSenderSound", 16, 378, "开");
        DisplayCaption(body, NoticeCount, 15, 418, false, 0, false);
        ComboBox count = DisplayPick(body, NoticeCount, "noticeCount", 16, 442, new[] { "1", "3", "5", "10", "20" }, "3"); count.Width = 269;
        DisplayCaption(body, "操作中心的通知的优先级", 15, 505, false, 0, false);
        // Labels and stored keys are parallel arrays, and the first label "顶部" is stored as "最高".
        string[] labels = { "顶部", "高", "普通" }, keys = { "最高", "高", "普通" }, descriptions = { "显示在操作中心的顶部", "现在是操作中心的普通优先级通知上方", "现在在操作中心的高优先级通知下方" };
        List<RadioButton> radios = new List<RadioButton>();
        for (int i = 0; i < labels.Length; i++) {
            // Rows are 69 pixels apart, at y 535, 604 and 673, and each description sits 28 pixels
            // under its radio.
            int y = 535 + i * 69;
            string key = keys[i];
            // With nothing stored, "最高" applies, so the first radio starts checked.
            RadioButton radio = new RadioButton { Text = labels[i], AccessibleName = labels[i], Bounds = new Rectangle(16, y, 260, 24), Checked = (ReadQualemexSetting("priority") ?? "最高") == key };
            PaintNoticeChoice(radio, () => radio.Checked, true);
            // Only the radio that becomes checked saves; the sibling being unchecked does nothing.
            radio.CheckedChanged += delegate { if (radio.Checked && (key != (ReadQualemexSetting("priority") ?? "最高"))) SaveQualemexSettings(new Dictionary<string, string> { { "priority", key } }); };
            body.Controls.Add(radio); radios.Add(radio);
            DisplayCaption(body, descriptions[i], 44, y + 28, false, 0, true);
        }
        Panel rightHelp = new Panel { Bounds = new Rectangle(1068, 3, 190, 60), BackColor = Color.White };
        body.Controls.Add(rightHelp);
        DisplayCaption(rightHelp, "有疑问？", 0, 0, false, 0, false);
        DisplayLink(rightHelp, "获取帮助", 0, 23);
        Action sync = delegate {
            bool enabled = ReadQualemexSetting("notifications") != "关";
            bool senderAlerts = ReadQualemexSetting("settingsNotice") != "关";
            master.Enabled = enabled;
            // Banner, action-centre and priority choices need both global and sender
            // notifications. Hiding, sound and count need only the global setting.
            banner.Enabled = center.Enabled = radios[0].Enabled = radios[1].Enabled = radios[2].Enabled = enabled && senderAlerts;
            hide.Enabled = sound.Enabled = count.Enabled = enabled;
        };
        master.CheckedChanged += delegate {
            if ((master.Checked ? "开" : "关") != (ReadQualemexSetting("settingsNotice") ?? "开")) SaveQualemexSettings(new Dictionary<string, string> { { "settingsNotice", master.Checked ? "开" : "关" } });
            sync();
        };
        sync();
    }

    /// <summary>
    /// Adds a custom-painted checkbox bound to key. initial is the default used both for the
    /// starting state and as the save baseline when nothing is stored.
    /// </summary>
    private CheckBox NoticeCheck(Panel body, string key, string caption, int x, int y, bool initial, int height = 30) {
        CheckBox box = new CheckBox { Text = caption, AccessibleName = caption, Bounds = new Rectangle(x, y, 440, height), Checked = (ReadQualemexSetting(key) ?? (initial ? "开" : "关")) == "开" };
        // At width 237 the banner box ends at x 253 when placed at x 16, clear of the
        // action-centre box at x 260.
        if (key == "noticeBanner") box.Width = 237;
        PaintNoticeChoice(box, () => box.Checked, false);
        // The invalidate redraws the custom tick that PaintNoticeChoice paints.
        box.CheckedChanged += delegate { if ((box.Checked ? "开" : "关") != (ReadQualemexSetting(key) ?? (initial ? "开" : "关"))) SaveQualemexSettings(new Dictionary<string, string> { { key, box.Checked ? "开" : "关" } }); box.Invalidate(); };
        body.Controls.Add(box);
        return box;
    }

    /// <summary>
    /// Paints its own indicator over the control, dark grey when enabled and grey when disabled,
    /// using the selected callback for the checked state. A radio gets a 21-pixel circle with an
    /// 11-pixel dot. A checkbox gets a vertically centred 15-pixel square, at y 7 for a 30-pixel
    /// height, with an 8-pixel fill 4 pixels inside it.
    /// </summary>
    private static void PaintNoticeChoice(ButtonBase control, Func<bool> selected, bool radio) {
        control.Paint += delegate (object sender, PaintEventArgs e) {
            using (Pen pen = new Pen(control.Enabled ? Color.FromArgb(51, 51, 51) : Color.Gray)) using (SolidBrush brush = new SolidBrush(control.Enabled ? Color.FromArgb(51, 51, 51) : Color.Gray)) {
                Rectangle box = radio ? new Rectangle(0, 0, 21, 21) : new Rectangle(1, (control.ClientSize.Height - 15) / 2, 15, 15);
                if (radio) e.Graphics.DrawEllipse(pen, box); else e.Graphics.DrawRectangle(pen, box);
                if (selected()) { if (radio) e.Graphics.FillEllipse(brush, 5, 5, 11, 11); else e.Graphics.FillRectangle(brush, 5, box.Y + 4, 8, 8); }
                // Text is redrawn only for checkboxes; radios get no text from this painter.
                string text = control is CheckBox ? control.Text : "";
                if (text.Length > 0) e.Graphics.DrawString(text, control.Font, brush, radio ? 31 : 29, 3);
            }
        };
    }

    /// <summary>
    /// Adds a 200×140 preview at x, y 82. Without center it shows a banner-style notification, a
    /// dark window from y 16 with an "操作" label. With center it shows the action-centre panel
    /// filling the frame with a "操作中心" header, and the notification card moves 22 pixels higher.
    /// </summary>
    private static void AddNotificationPreview(Panel parent, int x, bool center) {
        Panel frame = new Panel { Bounds = new Rectangle(x, 82, 200, 140), BackColor = Color.FromArgb(0, 97, 171) };
        frame.Paint += delegate (object sender, PaintEventArgs e) {
            using (SolidBrush window = new SolidBrush(center ? Color.FromArgb(15, 82, 145) : Color.FromArgb(29, 29, 29))) e.Graphics.FillRectangle(window, 0, center ? 0 : 16, center ? 200 : 150, center ? 140 : 132);
            using (SolidBrush white = new SolidBrush(Color.White)) e.Graphics.FillRectangle(white, center ? 138 : 25, center ? 8 : 42, center ? 55 : 105, 20);
            using (SolidBrush dark = new SolidBrush(Color.FromArgb(15, 37, 59))) using (Font heading = new Font("Microsoft YaHei UI", 9.25F)) e.Graphics.DrawString(center ? "操作中心" : "通知", heading, dark, center ? 143 : 30, center ? 11 : 45);
            using (SolidBrush grey = new SolidBrush(Color.FromArgb(242, 242, 242))) e.Graphics.FillRectangle(grey, 5, center ? 40 : 62, 190, 60);
            using (SolidBrush purple = new SolidBrush(Color.FromArgb(55, 71, 214))) e.Graphics.FillRectangle(purple, 19, center ? 52 : 74, 35, 35);
            using (SolidBrush black = new SolidBrush(Color.FromArgb(29, 29, 29))) using (Font bold = new Font("Microsoft YaHei UI", 8.5F, FontStyle.Bold)) using (Font text = new Font("Segoe UI", 8.5F)) using (Font small = new Font("Segoe UI", 8.25F)) using (Font action = new Font("Microsoft YaHei UI", 9.25F)) {
                e.Graphics.DrawString("Windows 10", bold, black, 65, center ? 51 : 73);
                e.Graphics.DrawString("Windows 已激活。", text, black, 65, center ? 66 : 88);
                e.Graphics.DrawString("现在", small, black, 116, center ? 50 : 72);
                e.Graphics.DrawString("立即激活 Windows。转到“设置”以激活\r\nWindows。", small, black, 65, center ? 83 : 105);
                if (!center) e.Graphics.DrawString("操作", action, black, 118, 25);
            }
        };
        parent.Controls.Add(frame);
    }
}
