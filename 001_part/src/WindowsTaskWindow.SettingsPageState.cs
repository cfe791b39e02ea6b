/*
 * Event-handler and painter holder classes for a Qualemex settings window nested in
 * WindowsTaskWindow. Each holder keeps references to the controls it touches and to the owning
 * window. Most handlers write a setting through owner.Set or owner.SaveQualemexSetting, using
 * "开"/"关" for check boxes, and then invalidate a preview. SettingsNavigator.ShowPage routes each
 * page by its group and title to the owner's page builders and falls back to a generic control
 * list. PageContext and the small link classes carry the current and parent page, so back links
 * and related links can call the navigate delegate again. The painter classes draw custom rows,
 * check boxes, radio buttons and notification previews.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed partial class WindowsTaskWindow : Form
{
    private sealed partial class LauncherRowPainter
    {
        /// <summary>
        /// The layout depends on whether detail is set. With detail, the icon column is 51 px tall,
        /// the title sits in the top 29 px and the detail fills the rest. Without detail, the icon
        /// and title are centred on the full row height.
        /// </summary>
        public void PaintRow(object sender, PaintEventArgs e)
        {
            int textHeight = detail == null ? row.Height : 29;
            // The icon's top edge is half the column height minus 16, which centres a 32 px
            // symbol. With detail, 51 / 2 - 16 = 9 (integer division); with a 40 px row and no
            // detail, it is 4. If the symbol helper returns false, a fallback icon is drawn
            // instead.
            if (!DrawQualemexSettingsSymbol(e.Graphics, symbol, new Rectangle(12, (detail == null ? row.Height : 51) / 2 - 16, 32, 32)))
            {
                // The "Cortana" row gets a 20×20 ring drawn in the icon colour. Every other row
                // falls back to its glyph text.
                if (title == "Cortana")
                {
                    using (Pen ring = new Pen(icon, 2))
                        e.Graphics.DrawEllipse(ring, 20, 15, 20, 20);
                }
                else
                {
                    // The glyph is drawn at 12 pt in compact rows and at 17 pt when a detail line
                    // is present, inside the same 30 px column.
                    using (Font glyphFont = new Font("Segoe MDL2 Assets", detail == null ? 12F : 17F))
                        TextRenderer.DrawText(e.Graphics, glyph, glyphFont, new Rectangle(14, 0, 30, detail == null ? row.Height : 51), icon, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                }
            }
            // The title starts at x = 55, just past the icon column, and is cut with an ellipsis
            // when it is wider than the row.
            TextRenderer.DrawText(e.Graphics, title, owner.Font, new Rectangle(55, 0, row.Width - 55, textHeight), Color.Black, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            // The detail box starts at textHeight - 2 = 27, so it slightly overlaps the title
            // area. It is 4 px narrower than the title box on the right.
            if (detail != null)
                TextRenderer.DrawText(e.Graphics, detail, owner.Font, new Rectangle(55, textHeight - 2, row.Width - 59, row.Height - textHeight), Color.FromArgb(96, 96, 96), TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);

        }
    }
    private sealed class ColorPage
    {
        public ComboBox modeChoice; public FlowLayoutPanel customModes; public ComboBox surface; public ComboBox app; public CheckBox transparency; public CheckBox auto; public FlowLayoutPanel palette; public CheckBox start; public CheckBox frame; public Color backgroundTheme; public Button back; public EventHandler position; public WindowsTaskWindow owner; public Panel content; public bool legacy; public Panel preview; public Action<string> navigate;
        /// <summary>
        /// The custom sub-panel is shown only when the mode text is exactly "自定义". In legacy mode
        /// the chosen text is also stored in practiceSettings under the colour page key.
        /// </summary>
        public void ModeChanged(object sender, EventArgs e) { customModes.Visible = modeChoice.Text == "自定义"; if (legacy) owner.practiceSettings["个性化/颜色"] = modeChoice.Text; }
        /// <summary>
        /// The check box's AccessibleName is used as the setting name under "taskbar", so it must
        /// match the stored label.
        /// </summary>
        public void StartAccentChanged(object sender, EventArgs e) { owner.Set("taskbar", start.AccessibleName, start.Checked ? "开" : "关"); }
        public void FrameAccentChanged(object sender, EventArgs e) { owner.Set("taskbar", frame.AccessibleName, frame.Checked ? "开" : "关"); }
        /// <summary>
        /// In custom mode, apps and surface read their own combos; otherwise both follow the
        /// overall mode. For example, mode "深色" makes both dark whatever the sub-combos say. The
        /// accent comes from backgroundTheme when auto is checked; otherwise it is looked up from
        /// the palette text with 0x2367C9 passed as the fallback.
        /// </summary>
        public void PaintPreview(object sender, PaintEventArgs args) { string mode = modeChoice.Text; bool darkApps = mode == "自定义" ? app.Text == "深色" : mode == "深色"; bool darkSurface = mode == "自定义" ? surface.Text == "深色" : mode == "深色"; Color accent = auto.Checked ? backgroundTheme : PaletteColor(palette.Text, AccentNames, AccentValues, 0x2367C9); PaintColorPreview(args.Graphics, preview.ClientRectangle, accent, darkApps, darkSurface, transparency.Checked, start.Checked, frame.Checked); }
        public void OpenBackground() { navigate("背景"); }
        /// <summary>
        /// The back button appears only once the content area is at least 630 px wide.
        /// </summary>
        public void UpdateBackVisibility(object sender, EventArgs e) { back.Visible = content.ClientSize.Width >= 630; }
        /// <summary>
        /// This removes the same delegate instance held in position. Removing a different instance
        /// would leave the resize handler attached.
        /// </summary>
        public void DetachResize(object sender, EventArgs e) { content.ClientSizeChanged -= position; }
    }
    private sealed class DateChoice { public ComboBox choice; public WindowsTaskWindow owner; public string key; public Control preview;
        /// <summary>
        /// The preview is invalidated after saving so that it repaints from the new value.
        /// </summary>
        public void ChoiceChanged(object sender, EventArgs e) { owner.SaveQualemexSetting(key, choice.Text); preview.Invalidate(); }
    }
    private sealed class DateToggle { public CheckBox choice; public WindowsTaskWindow owner; public string key; public Control preview;
        public void ToggleChanged(object sender, EventArgs e) { owner.SaveQualemexSetting(key, choice.Checked ? "开" : "关"); preview.Invalidate(); }
    }
    private sealed class SettingsNavigator
    {
        /// <summary>
        /// pagesByTitle is indexed directly throughout, so every title looked up here must exist or
        /// the dictionary throws KeyNotFoundException.
        /// </summary>
        public QualemexScrollPanel side; public QualemexScrollPanel content; public Panel heading; public System.Collections.Generic.Dictionary<string, QualemexSettingPage> pagesByTitle; public System.Collections.Generic.List<Button> buttons; public QualemexSettingPage selectedPage; public Action<QualemexSettingPage, QualemexSettingPage> navigate; public string[] secondary; public WindowsTaskWindow owner; public Panel view;
        public void BackToLauncher() { owner.ShowQualemexSettingsLauncher(view, true); }
        public void CloseToLauncher() { owner.ShowQualemexSettingsLauncher(view, true); }
        /// <summary>
        /// The page is rebuilt from scratch on every call. The side highlight, scroll position,
        /// heading and content are all reset before the page-specific builder runs.
        /// </summary>
        public void ShowPage(QualemexSettingPage page, QualemexSettingPage parent)
        {
            // The context captures this page and its parent so the link handlers created below
            // know where to return.
            PageContext context = new PageContext { navigator = this, current = page, parent = parent };
            // A sub-page keeps its parent's side button highlighted. For example, opening "语言选项"
            // with parent "语言" highlights "语言".
            selectedPage = parent ?? page;
            // Side buttons are matched to pages by AccessibleName against the page title.
            foreach (Button row in buttons) row.BackColor = row.AccessibleName == selectedPage.title ? Color.FromArgb(204, 204, 204) : side.BackColor;
            // The scroll position is reset before clearing so the new page starts at the top.
            // AutoScrollMinSize is cleared because only the date page sets it, to 668.
            content.AutoScrollPosition = Point.Empty; Clear(content); content.AutoScrollMinSize = Size.Empty;
            Clear(heading); Heading(heading, page.title, 20, 19);
            // The branches are tested in order and the first group/title match wins. Any page
            // without a dedicated builder falls through to the generic field list in the final
            // else.
            if (page.group == "时间和语言" && page.title == "日期和时间")
            {
                content.AutoScrollMinSize = new Size(0, 668);
                owner.ShowQualemexDateTimePage(content, view, page, context.OpenRegion);
            } 
            else if (page.group == "时间和语言" && page.title == "区域") { RegionFormatsLink region = new RegionFormatsLink { context = context, navigator = this, formats = pagesByTitle["更改数据格式"] }; owner.ShowQualemexRegionPage(content, page, region.formats, region.Open); }
            else if (page.group == "时间和语言" && page.title == "更改数据格式") owner.ShowQualemexRegionFormats(view, page);
            else if (page.group == "时间和语言" && page.title == "语言") owner.ShowQualemexLanguagePage(content, context.OpenLanguageOptions, context.OpenRegionFromLanguage, context.OpenTyping);
            else if (page.title == "背景" && page.group == "个性化") owner.ShowPracticeBackground(content, false, context.OpenFromBackground);
            else if (page.title == "颜色" && page.group == "个性化") owner.ShowPracticeColors(content, false, context.OpenFromColors);
            else if (page.title == "主题" && page.group == "个性化") owner.ShowPersonalizationTheme(content, view, context.OpenFromTheme, context.Reopen, pagesByTitle["桌面图标设置"]);
            else if (page.title == "字体" && page.group == "个性化") owner.ShowPersonalizationFonts(content);
            else if (page.title == "开始" && page.group == "个性化") owner.ShowPersonalizationStart(content, context.OpenStartFolders);
            else if (page.title == "任务栏" && page.group == "个性化") owner.ShowPersonalizationTaskbar(content, page, context.OpenTaskbarIcon, false);
            else
            {
                // The display page gets extra notes added to content ahead of the generic
                // controls.
                if (page.group == "系统" && page.title == "显示") owner.ShowQualemexDisplayNotes(content);
                // The control width is the content width minus 44, clamped to 400–640. For
                // example, 500 gives 456, 300 gives 400 and 800 gives 640.
                FlowLayoutPanel controls = QualemexSettings.ControlsFor(page, Math.Min(640, Math.Max(400, content.ClientSize.Width - 44)), owner.ReadQualemexSetting, owner.SaveQualemexSettings, context.Refresh, null, false, false, false);
                controls.Padding = new Padding(0, 6, 14, 12); controls.Location = new Point(20, 0); content.Controls.Add(controls);
                // Only the lock screen page gets these two extra links, placed before any back or
                // related links.
                if (page.title == "锁屏界面") { AddSettingsLink(controls, "屏幕超时设置", context.OpenScreenTimeout); AddSettingsLink(controls, "屏幕保护程序设置", context.OpenScreenSaver); }
                // A "返回…" link is added only when the page was opened with a parent.
                if (parent != null) AddSettingsLink(controls, "返回" + parent.title, context.ReturnToParent);
                // A null links array is treated as empty. Each related link opens its target with
                // this page as parent, so the target shows a link back here.
                foreach (string related in page.links ?? new string[0])
                {
                    RelatedLink link = new RelatedLink { context = context, navigator = this, target = pagesByTitle[related] };
                    AddSettingsLink(controls, "打开" + link.target.title, link.Open);
                }
            }
        }
        /// <summary>
        /// A page is primary unless its title appears in secondary. A null secondary array makes
        /// Enumerable.Contains throw.
        /// </summary>
        public bool IsPrimary(QualemexSettingPage page) { return !System.Linq.Enumerable.Contains(secondary, page.title); }
        public void OpenByTitle(string title) { navigate(pagesByTitle[title], null); }
        /// <summary>
        /// The width is assigned only when it differs, which avoids extra layout passes on every
        /// resize.
        /// </summary>
        public void FitButtons(object sender, EventArgs e) { int width = side.ClientSize.Width; foreach (Button row in buttons) if (row.Width != width) row.Width = width; }
        internal sealed class PageContext
        {
            public SettingsNavigator navigator; public QualemexSettingPage current; public QualemexSettingPage parent;
            public void OpenRegion() { navigator.navigate(navigator.pagesByTitle["区域"], null); }
            /// <summary>
            /// Language options open with the current page as parent, so they get a back link and
            /// keep "语言" highlighted. The region links below open with no parent.
            /// </summary>
            public void OpenLanguageOptions() { navigator.navigate(navigator.pagesByTitle["语言选项"], current); }
            public void OpenRegionFromLanguage() { navigator.navigate(navigator.pagesByTitle["区域"], null); }
            public void OpenTyping() { navigator.owner.OpenTypingFromLanguage(navigator.view, ReturnToLanguage); }
            public void OpenFromBackground(string title) { navigator.navigate(navigator.pagesByTitle[title], null); }
            public void OpenFromColors(string title) { navigator.navigate(navigator.pagesByTitle[title], null); }
            public void OpenFromTheme(string title) { navigator.navigate(navigator.pagesByTitle[title], null); }
            /// <summary>
            /// Reopen rebuilds the current page without a parent, so no back link is shown.
            /// </summary>
            public void Reopen() { navigator.navigate(current, null); }
            /// <summary>
            /// The folder list comes from the options of the first field of that page, so the page
            /// must have at least one field.
            /// </summary>
            public void OpenStartFolders() { navigator.owner.ShowPersonalizationStartFolders(navigator.view, navigator.pagesByTitle["选择在开始菜单上显示的文件夹"].fields[0].options, null, null); }
            public void OpenTaskbarIcon(string title) { navigator.owner.ShowTaskbarIconPage(navigator.view, title, ReturnToTaskbar, ReturnToLauncher, false); }
            /// <summary>
            /// For a sub-page, Refresh navigates to the parent rather than redrawing the sub-page
            /// itself.
            /// </summary>
            public void Refresh() { navigator.navigate(parent ?? current, null); }
            /// <summary>
            /// AutoScrollPosition.Y is negative while scrolled, so it is negated to a positive
            /// distance. Scrolled down 120 px gives Y = -120 and offset 120, which is handed back
            /// when returning from the power page.
            /// </summary>
            public void OpenScreenTimeout() { ScrollReturn back = new ScrollReturn { context = this, navigator = navigator, offset = -navigator.content.AutoScrollPosition.Y }; navigator.owner.ShowSystemSettings(navigator.view, "电源和睡眠", back.Return, "返回锁屏界面"); }
            public void OpenScreenSaver() { navigator.navigate(navigator.pagesByTitle["屏幕保护程序设置"], current); }
            /// <summary>
            /// This is only wired up when parent is non-null. With a null parent, navigate would
            /// receive null as the page.
            /// </summary>
            public void ReturnToParent() { navigator.navigate(parent, null); }
            public void ReturnToLanguage() { navigator.owner.ShowQualemexSettings(navigator.view, "语言", 0); }
            public void ReturnToTaskbar() { navigator.owner.ShowQualemexSettings(navigator.view, "任务栏", 0); }
            public void ReturnToLauncher() { navigator.owner.ShowQualemexSettingsLauncher(navigator.view, true); }
            internal sealed class ScrollReturn
            {
                public PageContext context; public SettingsNavigator navigator; public int offset;
                /// <summary>
                /// The page is reopened by title at the saved scroll offset, through the owner
                /// rather than the navigate delegate.
                /// </summary>
                public void Return() { navigator.owner.ShowQualemexSettings(navigator.view, context.current.title, offset); }
            }
        }
        internal sealed class RegionFormatsLink
        {
            public PageContext context; public SettingsNavigator navigator; public QualemexSettingPage formats;
            public void Open() { navigator.owner.ShowQualemexRegionFormats(navigator.view, formats); }
        }
        internal sealed class RelatedLink
        {
            public PageContext context; public SettingsNavigator navigator; public QualemexSettingPage target;
            /// <summary>
            /// The target opens with the current page as its parent, so the target shows a "返回"
            /// link back here.
            /// </summary>
            public void Open() { navigator.navigate(target, context.current); }
        }
    }
    private sealed class SideEntry
    {
        public SettingsNavigator navigator; public QualemexSettingPage page;
        public void Open() { navigator.navigate(page, null); }
        public void PaintMarker(object sender, PaintEventArgs e)
        {
            // The marker is drawn only for the selected page, compared by reference. It is a 4×22
            // bar at the left edge.
            if (navigator.selectedPage != page) return;
            using (SolidBrush blue = new SolidBrush(WindowsBlue)) e.Graphics.FillRectangle(blue, 0, 12, 4, 22);
        }
    }
    private sealed class LinkAction { public Action action;
        /// <summary>
        /// This adapts a plain Action to LinkLabel.LinkClicked and ignores the event arguments.
        /// </summary>
        public void Clicked(object sender, LinkLabelLinkClickedEventArgs e) { action(); }
    }
    private sealed class KeyMatch { public string key;
        /// <summary>
        /// Criteria are matched by exact, case-sensitive key equality.
        /// </summary>
        public bool Matches(Criterion criterion) { return criterion.key == key; }
    }
    private sealed class UpdateMatch { public System.Collections.Generic.KeyValuePair<string, string> update;
        /// <summary>
        /// This matches on the key of the stored pair only; the value is ignored.
        /// </summary>
        public bool Matches(Criterion criterion) { return criterion.key == update.Key; }
    }
    private sealed class NotificationPage
    {
        public CheckBox master; public CheckBox lockScreen; public CheckBox calls; public CheckBox sound; public Func<bool, string> status; public Button senderTile; public CheckBox senderToggle; public Action sync; public WindowsTaskWindow owner; public Panel view; public Action back;
        public void OpenSender() { owner.ShowNotificationSender(view, back); }
        public void PaintSender(object s, PaintEventArgs e)
        {
            // The sender tile is a 40×40 blue square at (11, 9) with a white glyph centred in it.
            using (SolidBrush blue = new SolidBrush(WindowsBlue)) e.Graphics.FillRectangle(blue, 11, 9, 40, 40);
            using (Font glyph = new Font("Segoe MDL2 Assets", 17)) TextRenderer.DrawText(e.Graphics, "\uE713", glyph, new Rectangle(11, 9, 40, 40), Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            // The status line comes from the status delegate given the toggle state, so it changes
            // whenever the tile is invalidated.
            TextRenderer.DrawText(e.Graphics, "设置", owner.Font, new Point(62, 11), Color.Black); TextRenderer.DrawText(e.Graphics, status(senderToggle.Checked), owner.Font, new Point(62, 30), Color.Gray);
        }
        /// <summary>
        /// The dependent toggles are enabled only while master is checked. The tile is invalidated
        /// so its status text repaints.
        /// </summary>
        public void Sync() { lockScreen.Enabled = calls.Enabled = sound.Enabled = senderToggle.Enabled = master.Checked; senderTile.Invalidate(); }
        public void ToggleChanged(object sender, EventArgs e) { sync(); }
        public void SenderChanged(object sender, EventArgs e) { senderTile.Invalidate(); }
    }
    private sealed class SenderPage
    {
        public CheckBox master; public CheckBox banner; public CheckBox center; public CheckBox hide; public CheckBox sound; public ComboBox count; public System.Collections.Generic.List<RadioButton> radios; public Action sync; public WindowsTaskWindow owner; public Panel view;
        public void GoHome() { owner.ShowHome(view); }
        /// <summary>
        /// Dependents need master to be both enabled and checked, so a disabled master also
        /// disables every option and priority radio.
        /// </summary>
        public void Sync() { bool on = master.Enabled && master.Checked; banner.Enabled = center.Enabled = hide.Enabled = sound.Enabled = count.Enabled = on; foreach (RadioButton priority in radios) priority.Enabled = on; }
        public void ToggleChanged(object sender, EventArgs e) { sync(); }
    }
    private sealed class PriorityChoice
    {
        public SenderPage state; public RadioButton radio; public string key;
        public bool IsSelected() { return radio.Checked; }
        /// <summary>
        /// RadioButton raises CheckedChanged on both the button losing and the button gaining the
        /// check. Saving only when checked writes the setting once.
        /// </summary>
        public void Changed(object sender, EventArgs e) { if (radio.Checked) state.owner.SaveQualemexSetting("priority", key); }
    }
    private sealed class ToggleChoice { public CheckBox box; public WindowsTaskWindow owner; public string key;
        public bool IsSelected() { return box.Checked; }
        public void Changed(object sender, EventArgs e) { owner.SaveQualemexSetting(key, box.Checked ? "开" : "关"); }
    }
    private sealed class ChoicePainter { public ButtonBase control; public Func<bool> selected; public bool radio;
        public void Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics; g.Clear(Color.White);
            // Multi-line text pins the box 4 px from the top; otherwise it is centred. For a 40 px
            // control, (40 - 20) / 2 = 10.
            int y = control.Text.Contains("\n") ? 4 : (control.Height - 20) / 2;
            Rectangle box = new Rectangle(1, y + 1, 18, 18);
            // The ink is blue when selected, dark grey when not, and light grey when disabled
            // whatever the selection.
            Color ink = control.Enabled ? (selected() ? WindowsBlue : Color.FromArgb(50, 50, 50)) : Color.FromArgb(155, 155, 155);
            using (Pen pen = new Pen(ink, 2))
            {
                if (radio)
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.DrawEllipse(pen, box);
                    if (selected())
                        using (SolidBrush fill = new SolidBrush(control.Enabled ? Color.FromArgb(48, 48, 48) : ink))
                            g.FillEllipse(fill, 5, y + 5, 10, 10);
                }
                else
                {
                    // A checked, enabled box is filled in the ink colour with a white check mark.
                    // A checked, disabled box stays outlined with the check drawn in grey ink.
                    if (selected() && control.Enabled) g.FillRectangle(pen.Brush, 0, y, 20, 20); else g.DrawRectangle(pen, box);
                    if (selected()) using (Pen check = new Pen(control.Enabled ? Color.White : ink, 1.7F)) g.DrawLines(check, new[] {new Point(3, y + 10), new Point(8, y + 15), new Point(17, y + 5)});
                }
            }
            // The label starts at x = 28, clear of the 20 px indicator, and turns grey when
            // disabled.
            TextRenderer.DrawText(g, control.Text, control.Font, new Rectangle(28, 0, control.Width - 28, control.Height), control.Enabled ? Color.Black : Color.Gray, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            // The focus rectangle surrounds only the text area and is drawn only for focused
            // controls that are tab stops.
            if (control.Focused && control.TabStop) ControlPaint.DrawFocusRectangle(g, new Rectangle(26, 1, control.Width - 27, control.Height - 2));
        }
    }
    private sealed class NotificationPreviewPainter { public bool center;
        public void Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            using (SolidBrush blue = new SolidBrush(Color.FromArgb(0, 77, 135)))
            {
                // Seven tiles are laid out in two columns: i % 2 picks the column and i / 2 the
                // row. For example, i = 5 gives x = 23 and y = 38.
                for (int i = 0; i < 7; i++) g.FillRectangle(blue, 6 + i % 2 * 17, 6 + i / 2 * 16, 9, 12);
                if (center) g.FillRectangle(blue, 132, 0, 68, 131);
            }
            g.FillRectangle(Brushes.Black, 0, 131, 200, 9);
            g.FillRectangle(Brushes.DimGray, 4, 134, 4, 4);
            g.FillRectangle(Brushes.DimGray, 192, 134, 4, 4);
            // With the action centre shown there are five stacked cards; otherwise there is a
            // single card at y = 108 above the taskbar strip.
            int[] cardTops = center ? new[] {13, 32, 51, 89, 108} : new[] {108};
            foreach (int y in cardTops) { g.FillRectangle(Brushes.Silver, 140, y, 52, 16); g.FillRectangle(Brushes.Gainsboro, 143, y + 3, 10, 10); g.FillRectangle(Brushes.Gainsboro, 156, y + 3, 11, 2); g.FillRectangle(Brushes.Gainsboro, 156, y + 7, 33, 2); g.FillRectangle(Brushes.Gainsboro, 156, y + 11, 21, 2); }
        }
    }
    private sealed class FocusChoice { public string mode; public RadioButton choice; public WindowsTaskWindow owner;
        public bool IsSelected() { return choice.Checked; }
        public void Changed(object sender, EventArgs e) { if (choice.Checked) owner.SaveQualemexSetting("focus", mode); }
    }
    private sealed class DurationChoice { public string key; public QualemexDateComboBox choice; public WindowsTaskWindow owner;
        /// <summary>
        /// A space is inserted before a two-character "分钟" or "小时" suffix, so "30分钟" is saved as
        /// "30 分钟". Other values are saved unchanged.
        /// </summary>
        public void Changed(object sender, EventArgs e) { string value = choice.Text; if (value.EndsWith("分钟") || value.EndsWith("小时")) value = value.Insert(value.Length - 2, " "); owner.SaveQualemexSetting(key, value); }
    }
    private sealed class StorageLink { public WindowsTaskWindow owner; public Panel view; public Action back;
        public void Open() { owner.ShowStorageConfiguration(view, back); }
    }
    private sealed class StoragePage { public QualemexScrollPanel body; public CheckBox storage; public ComboBox frequency; public Label tick; public Label result; public WindowsTaskWindow owner; public Panel view;
        public void GoHome() { owner.ShowHome(view); }
        public void StorageToggled(object sender, EventArgs e) { frequency.Enabled = storage.Checked; }
        /// <summary>
        /// The tick and result are shown first so the panel can scroll the now-visible result into
        /// view.
        /// </summary>
        public void ShowResult() { tick.Visible = result.Visible = true; body.ScrollControlIntoView(result); }
    }
    private sealed class LoginChoice { public string[] loginValues; public string[] legacy; public bool builtIn; public QualemexDateComboBox login; public WindowsTaskWindow owner;
        /// <summary>
        /// Both arrays are indexed by SelectedIndex, so they must line up item for item with the
        /// combo's entries.
        /// </summary>
        public void Changed(object sender, EventArgs e) { if (builtIn) owner.Set("system", "当我登录时", legacy[login.SelectedIndex]); else owner.SaveQualemexSetting("signMode", loginValues[login.SelectedIndex]); }
    }
    private sealed class MultitaskingPage { public CheckBox snap; public CheckBox[] options; public Action update; public CheckBox timelineToggle; public WindowsTaskWindow owner;
        /// <summary>
        /// Every extra snap option is enabled only while snap is checked.
        /// </summary>
        public void Sync() { foreach (CheckBox option in options) option.Enabled = snap.Checked; }
        /// <summary>
        /// This goes through the update delegate rather than calling Sync directly, so the caller
        /// decides what is refreshed.
        /// </summary>
        public void SnapChanged(object sender, EventArgs e) { update(); }
        public void TimelineChanged(object sender, EventArgs e) { owner.Set("system", "在时间线中显示建议", timelineToggle.Checked ? "开" : "关"); }
    }
    private sealed class MultitaskingToggle {
        public MultitaskingPage state; public string name; public CheckBox option;
        public void Changed(object sender, EventArgs e) { state.owner.Set("system", name, option.Checked ? "开" : "关"); }
    }
    private sealed class MultitaskingChoice {
        public MultitaskingPage state; public string label; public ComboBox choice;
        public void Changed(object sender, EventArgs e) { state.owner.Set("system", label, choice.Text); }
    }
    private sealed class LabelMatch { public string label;
        /// <summary>
        /// Criteria are matched by exact label equality. This is the same test as LabelFilter
        /// below.
        /// </summary>
        public bool Matches(Criterion criterion) { return criterion.label == label; }
    }
    private sealed class LabelFilter { public string label;
        public bool Matches(Criterion criterion) { return criterion.label == label; }
    }
    private sealed partial class BooleanToggleState { public CheckBox control; public WindowsTaskWindow owner; public string environment; public string label; public string caption; public string detail; public string icon; public bool stacked; }
}
