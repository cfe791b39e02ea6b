/*
 * Nested state classes hold the controls, keys and owner window that a settings page needs, and
 * their methods serve as event handlers or callbacks. Most of them write a value back through
 * owner.Set(environment, label, value) or owner.SaveQualemexSetting(key, value), and a legacy flag
 * or null label picks which of the two stores is used. The font page state filters a built-in list
 * plus installed and private font families, and it copies dropped font files into a folder. The
 * virus protection pages move between views through Action fields, and exclusion edits call
 * exclusions to rebuild the list.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal sealed partial class WindowsTaskWindow : Form {
    /// <summary>
    /// The pages, read and owner fields must be set before either method runs, because both methods
    /// read them directly.
    /// </summary>
    sealed class WindowsPersonalizationDialogs {
        public QualemexSettingPage[] pages;
        public Func<string, string> read;
        public WindowsTaskWindow owner;
        /// <summary>
        /// The page is found by matching the dialog's Text, so EditorDialog is expected to use the
        /// given title as the form text. Single throws if no page or more than one page matches.
        /// </summary>
        public void showSlideshowSettings() {
            Form dialog = owner.EditorDialog("高级幻灯片放映设置", new Size(460, 210));
            // A form shown with ShowDialog is not disposed when it closes, so the finally block
            // disposes it after the modal loop returns.
            try {
                QualemexSettingPage page = pages.Single(item => item.title == dialog.Text);
                dialog.Controls.Add(QualemexSettings.ControlsFor(page, 415, read, owner.SaveQualemexSettings, dialog.Close, null, false, false, false));
                dialog.ShowDialog(owner);
            } finally { if (dialog != null) dialog.Dispose(); }
        }
        public void showScreenSaverSettings() {
            // The page is looked up before the dialog is created, so a missing page throws before
            // there is any form to dispose.
            QualemexSettingPage page = pages.Single(item => item.title == "屏幕保护程序设置");
            Form dialog = owner.EditorDialog(page.title, new Size(460, 330));
            try {
                // The read delegate falls back only for "resume". When the stored setting is null,
                // it reads the legacy "taskbar" label with default "关". Every other missing key
                // yields null.
                FlowLayoutPanel panel = QualemexSettings.ControlsFor(page, 415, key =>
                    owner.ReadQualemexSetting(key) ?? (key == "resume" ? owner.Setting("taskbar", "在恢复时显示登录屏幕", "关") : null),
                    updates => {
                        // All updates are saved first, and then any resume value is mirrored into
                        // the legacy taskbar label so both stores agree.
                        owner.SaveQualemexSettings(updates);
                        string resume;
                        if (updates.TryGetValue("resume", out resume)) owner.Set("taskbar", "在恢复时显示登录屏幕", resume);
                    }, dialog.Close, null, false, false, false);
                dialog.Controls.Add(panel);
                dialog.ShowDialog(owner);
            } finally { if (dialog != null) dialog.Dispose(); }
        }
    }
    /// <summary>
    /// folderToggle is called once per folder with an increasing index. The save handler must then
    /// be given choices holding those toggles.
    /// </summary>
    sealed class WindowsStartFoldersState {
        public Panel group;
        public string[] selected;
        public NetworkToggle[] choices;
        public WindowsTaskWindow owner;
        public Panel view;
        public void back() { owner.ShowQualemexSettings(view, "开始", 0); }
        public void showLauncher() { owner.ShowQualemexSettingsLauncher(view, true); }
        /// <summary>
        /// Each row is 65 pixels tall, with the caption at i*65 and the toggle 23 pixels lower. For
        /// i = 2, the caption sits at y 130 and the toggle at y 153. The toggle starts checked when
        /// selected holds exactly this name.
        /// </summary>
        public NetworkToggle folderToggle(string name, int i) {
            owner.DisplayCaption(group, name, 0, i * 65, false, 0, false);
            // AccessibleName carries the folder name that Save reads back, so it must stay the
            // exact name.
            NetworkToggle toggle = new NetworkToggle { Bounds = new Rectangle(0, i * 65 + 23, 90, 28), BackColor = Color.White, AccessibleName = name, Checked = selected.Contains(name) };
            group.Controls.Add(toggle);
            return toggle;
        }
        /// <summary>
        /// Names of checked toggles are joined with "|" in choices order. If no toggle is checked,
        /// an empty string is stored.
        /// </summary>
        public void save(object sender, EventArgs e) {
            owner.SaveQualemexSetting("startFolders", string.Join("|", choices.Where(toggle => toggle.Checked).Select(toggle => toggle.AccessibleName)));
        }
    }
    /// <summary>
    /// The disposed method is meant as a Disposed handler, so the font lives as long as the control
    /// that uses it.
    /// </summary>
    sealed class WindowsGlyphFontState {
        public Font glyphFont;
        public void disposed(object sender, EventArgs e) { glyphFont.Dispose(); }
    }
    /// <summary>
    /// Both change handlers call update instead of apply, so the page decides what a refresh
    /// involves.
    /// </summary>
    sealed class WindowsNotificationOptionsState {
        public CheckBox show;
        public ComboBox count;
        public CheckBox notices;
        public CheckBox sounds;
        public CheckBox suggestions;
        public Action update;
        public Action<string> open;
        /// <summary>
        /// Count, notices and suggestions follow show, while sounds also needs notices. With show
        /// checked and notices unchecked, sounds stays disabled.
        /// </summary>
        public void apply() {
            count.Enabled = notices.Enabled = suggestions.Enabled = show.Checked;
            sounds.Enabled = show.Checked && notices.Checked;
        }
        public void showChanged(object sender, EventArgs e) { update(); }
        public void noticesChanged(object sender, EventArgs e) { update(); }
    }
    /// <summary>
    /// This pairs one destination with the shared open callback, so each link needs only its own
    /// instance.
    /// </summary>
    sealed class WindowsNotificationLinkState {
        public WindowsNotificationOptionsState options;
        public string destination;
        public void openDestination() { options.open(destination); }
    }
    sealed class WindowsTaskbarIconsState {
        public Font glyphFont;
        public Panel list;
        public WindowsTaskWindow owner;
        public void disposed(object sender, EventArgs e) { glyphFont.Dispose(); }
    }
    /// <summary>
    /// oldStorage picks the store: true writes the legacy taskbar label, and false writes the
    /// setting key. Either way the value is "开" or "关".
    /// </summary>
    sealed class WindowsTaskbarIconToggleState {
        public WindowsTaskbarIconsState icons;
        public string key;
        public string legacyName;
        public bool oldStorage;
        public NetworkToggle toggle;
        public void save(object sender, EventArgs e) {
            string value = toggle.Checked ? "开" : "关";
            if (oldStorage) icons.owner.Set("taskbar", legacyName, value); else icons.owner.SaveQualemexSetting(key, value);
        }
    }
    sealed class WindowsTaskbarIconsMasterState {
        public WindowsTaskbarIconsState icons;
        public CheckBox master;
        public Action update;
        /// <summary>
        /// A checked master disables every toggle in the list and greys every label whose BackColor
        /// isn't WindowsBlue. When the master is unchecked, a label whose Top mod 60 is 22 goes
        /// DimGray and the rest go black. For example, Top 82 gives 22, so DimGray, and Top 60
        /// gives 0, so black.
        /// </summary>
        public void apply() {
            foreach (NetworkToggle toggle in icons.list.Controls.OfType<NetworkToggle>()) toggle.Enabled = !master.Checked;
            foreach (Label label in icons.list.Controls.OfType<Label>().Where(item => item.BackColor != WindowsBlue))
                label.ForeColor = master.Checked ? SystemColors.GrayText : label.Top % 60 == 22 ? Color.DimGray : Color.Black;
        }
        public void masterChanged(object sender, EventArgs e) { update(); }
    }
    sealed class WindowsTaskbarToggleState {
        public NetworkToggle checkbox;
        public WindowsTaskWindow owner;
        public string key;
        public string legacyLabel;
        /// <summary>
        /// A null legacyLabel means the new store under key. Otherwise the value goes to the
        /// taskbar environment under that label.
        /// </summary>
        public void save(object sender, EventArgs e) {
            string value = checkbox.Checked ? "开" : "关";
            if (legacyLabel == null) owner.SaveQualemexSetting(key, value); else owner.Set("taskbar", legacyLabel, value);
        }
    }
    sealed class WindowsTaskbarChoiceState {
        public QualemexDateComboBox choice;
        public WindowsTaskWindow owner;
        public string key;
        public string label;
        public bool legacy;
        public void save(object sender, EventArgs e) {
            // The long display text "始终合并按钮" is stored as "始终合并". Any other item text is saved
            // unchanged.
            string value = choice.Text == "始终合并按钮" ? "始终合并" : choice.Text;
            if (legacy) owner.Set("taskbar", label, value); else owner.SaveQualemexSetting(key, value);
        }
    }
    /// <summary>
    /// chinese, families and samples are parallel arrays read with the same index. families and
    /// samples must be at least as long as chinese.
    /// </summary>
    sealed class WindowsMasterFontPageHandlerState {
        public InstalledFontCollection installed;
        public System.Drawing.Text.PrivateFontCollection privateFonts;
        public string fontFolder;
        public string[] chinese;
        public string[] families;
        public string[] samples;
        public Panel drop;
        public Label dropDetail;
        public TextBox search;
        public QualemexDateComboBox filter;
        public FlowLayoutPanel cards;
        public Action refresh;
        public string[] allowed;
        public WindowsTaskWindow owner;
        public Panel page;
        /// <summary>
        /// The dashed border is inset by one pixel, and the size is reduced by 3 so the right and
        /// bottom edges stay inside the panel.
        /// </summary>
        public void paint(object sender, PaintEventArgs e) {
            using (Pen pen = new Pen(Color.Gray) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                e.Graphics.DrawRectangle(pen, 1, 1, drop.Width - 3, drop.Height - 3);
        }
        public void fontSearchGotFocus(object sender, EventArgs e) {
            PracticeMailbox.Cue(search, "在此键入进行搜索。", true);
        }
        /// <summary>
        /// This disposes both font collections, so refreshCards must not run after the page has
        /// closed.
        /// </summary>
        public void closed(object sender, EventArgs e) {
            privateFonts.Dispose();
            installed.Dispose();
        }
        /// <summary>
        /// Filter index 0 shows the built-in list plus private families with a Chinese sample.
        /// Index 1 shows the built-in list plus all installed and private families. Index 2 shows
        /// only those installed and private families. An empty search matches every entry, because
        /// IndexOf with an empty string returns 0.
        /// </summary>
        public void refreshCards() {
            string filterText = search.Text.Trim();
            cards.SuspendLayout();
            Clear(cards);
            try {
                if (filter.SelectedIndex != 2) {
                    // A built-in entry matches on its Chinese name with culture rules or on its
                    // family name ordinally. Its family is resolved by either name and is null
                    // when not installed. The fifth entry reports 3 variants, and every other
                    // entry reports 1.
                    for (int i = 0; i < chinese.Length; i++)
                        if (chinese[i].IndexOf(filterText, StringComparison.CurrentCultureIgnoreCase) >= 0 || families[i].IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0)
                            owner.AddFontPreview(cards, chinese[i], installed.Families.FirstOrDefault(family => family.Name == families[i] || family.Name == chinese[i]), samples[i], i == 4 ? 3 : 1);
                }
                if (filter.SelectedIndex != 0) {
                    // Installed and private families are merged and sorted by name, ignoring case.
                    // A family that appears in both collections is listed twice.
                    foreach (FontFamily family in installed.Families.Concat(privateFonts.Families)
                        .OrderBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase).Where(f => f.Name.IndexOf(filterText, StringComparison.CurrentCultureIgnoreCase) >= 0))
                        owner.AddFontPreview(cards, family.Name, family, "The quick brown fox jumps over the lazy dog.", 1);
                } else {
                    foreach (FontFamily family in privateFonts.Families.Where(f => f.Name.IndexOf(filterText, StringComparison.CurrentCultureIgnoreCase) >= 0))
                        owner.AddFontPreview(cards, family.Name, family, "日出江花红胜火，春来江水绿如蓝。", 1);
                }
                // A placeholder text is added when no card matched, so the panel is never left
                // blank.
                if (cards.Controls.Count == 0) TextAt(cards, "找不到符合条件的字体。", 0, 0);
            } finally { cards.ResumeLayout(); }
            // This runs after ResumeLayout, so cards.Bottom reflects the new layout, and the page
            // keeps 15 pixels of scroll room below it.
            page.AutoScrollMinSize = new Size(0, cards.Bottom + 15);
        }
        public void searchChanged(object sender, EventArgs e) { refresh(); }
        public void filterChanged(object sender, EventArgs e) { refresh(); }
        /// <summary>
        /// The drag offers Copy if any dragged file has an allowed extension, compared
        /// case-insensitively. Non-file data gives null, which means None.
        /// </summary>
        public void fontDropDragOver(object sender, DragEventArgs e) {
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            e.Effect = files != null && files.Any(file => allowed.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase))
                ? DragDropEffects.Copy : DragDropEffects.None;
        }
        public void fontDropDragDrop(object sender, DragEventArgs e) {
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files == null) return;
            int added = 0;
            // Each file is first loaded into a throwaway collection, so a file that fails to load
            // throws before anything is copied. A file whose name already exists in fontFolder is
            // skipped and not counted. The four caught exception types skip only the failing file,
            // and the loop continues with the rest.
            foreach (string file in files.Where(file => allowed.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase))) {
                try {
                    using (System.Drawing.Text.PrivateFontCollection probe = new System.Drawing.Text.PrivateFontCollection()) probe.AddFontFile(file);
                    Directory.CreateDirectory(fontFolder);
                    string destination = Path.Combine(fontFolder, Path.GetFileName(file));
                    if (File.Exists(destination)) continue;
                    File.Copy(file, destination);
                    privateFonts.AddFontFile(destination);
                    added++;
                } catch (IOException) { } catch (UnauthorizedAccessException) { } catch (ArgumentException) { } catch (ExternalException) { }
            }
            // The message reports the count of files actually added. refresh then rebuilds the
            // cards so newly added private families appear.
            dropDetail.Text = added > 0
                ? "已添加 " + added + " 个模拟字体文件。"
                : "没有添加字体。请选择尚未添加的有效字体文件。";
            refresh();
        }
    }
    sealed class WindowsFontPreviewState {
        public Font font;
        public WindowsTaskWindow owner;
        public string caption;
        public string text;
        public int variants;
        public void disposed(object sender, EventArgs e) { font.Dispose(); }
        /// <summary>
        /// The sample text is wrapped inside a 137×92 box. The caption is clipped with an ellipsis
        /// at 140 pixels, and the variant count goes below it.
        /// </summary>
        public void paint(object sender, PaintEventArgs e) {
            e.Graphics.DrawString(text,font,Brushes.Black,new RectangleF(9,12,137,92));
            TextRenderer.DrawText(e.Graphics,caption,owner.Font,new Rectangle(9,111,140,22),WindowsBlue,TextFormatFlags.EndEllipsis);
            TextRenderer.DrawText(e.Graphics,variants+" 种字体",owner.Font,new Point(9,134),Color.DimGray);
        }
    }
    sealed class WindowsSettingFieldState {
        public ComboBox field;
        public WindowsTaskWindow owner;
        public string environment;
        public string label;
        /// <summary>
        /// The combo box's current text is stored as shown under the environment and label.
        /// </summary>
        public void save(object sender, EventArgs e) { owner.Set(environment, label, field.Text); }
    }
    sealed class WindowsSettingCheckState {
        public CheckBox box;
        public WindowsTaskWindow owner;
        public string environment;
        public string label;
        /// <summary>
        /// The check state is stored as "开" or "关" under the given environment and label.
        /// </summary>
        public void save(object sender, EventArgs e) { owner.Set(environment, label, box.Checked ? "开" : "关"); }
    }
    /// <summary>
    /// content's parent is the view these subpages redraw. back is passed to each Subpage call as
    /// its return action.
    /// </summary>
    sealed class WindowsSystemSubpagesState {
        public Action back;
        public WindowsTaskWindow owner;
        public Panel content;
        public string category;
        public string current;
        public void showGroup() {
            // content must be hosted directly in a Panel, or this cast throws.
            owner.ShowGroup((Panel)content.Parent, category, current);
        }
        /// <summary>
        /// The back action given to the power page re-shows this same group in the same view,
        /// keeping category and current.
        /// </summary>
        public void showPowerSettings() {
            Panel view = (Panel)content.Parent;
            owner.ShowSystemSettings(view, "电源和睡眠", () => owner.ShowGroup(view, category, current), "返回锁屏界面");
        }
        /// <summary>
        /// Each selector sits 80 pixels below the previous one, from y 125 to y 445, and all write
        /// to the "region" environment.
        /// </summary>
        public void showDateFormats() {
            owner.Subpage(content, "更改数据格式", back);
            owner.Selector(content, "region", "长日期", 125, new string[] { "2017年4月5日", "2017年4月5日，星期三", "2017/4/5" });
            owner.Selector(content, "region", "每周的第一天", 205, new string[] { "星期一", "星期日", "星期六" });
            owner.Selector(content, "region", "短日期", 285, new string[] { "2017/04/05", "2017/4/5", "2017-04-05" });
            owner.Selector(content, "region", "短时间", 365, new string[] { "H:mm", "HH:mm" });
            owner.Selector(content, "region", "长时间", 445, new string[] { "H:mm:ss", "HH:mm:ss" });
        }
        public void showSoundDevices() {
            owner.Subpage(content, "管理声音设备", back);
            TextAt(content, "输入设备", 24, 115);
            owner.Link(content, "麦克风", 156, showMicrophone);
        }
        public void showMicrophone() {
            owner.Subpage(content, "麦克风", back);
            string state = owner.Setting("system", "输入设备状态", "启用");
            // The button offers the opposite of the stored state. ActionAt receives an empty
            // action, and the real handler is attached below so it can read the button.
            Button action = ActionAt(content, state == "启用" ? "禁用" : "启用", 24, 150, () => { });
            // The button's text is stored as the new state and then flipped. For example, a stored
            // "启用" shows "禁用", and clicking it stores "禁用" and relabels the button "启用".
            action.Click += (sender, e) => {
                owner.Set("system", "输入设备状态", action.Text);
                action.Text = action.Text == "启用" ? "禁用" : "启用";
            };
        }
    }
    sealed class WindowsSnapOptionsState {
        public CheckBox snap;
        public CheckBox[] snapOptions;
        /// <summary>
        /// Every snap option is enabled only while snap itself is checked.
        /// </summary>
        public void apply(object sender, EventArgs e) {
            foreach (CheckBox option in snapOptions) option.Enabled = snap.Checked;
        }
    }
    /// <summary>
    /// This holds the form so that option handlers created before it was shown can close it. form
    /// must be set before apply runs.
    /// </summary>
    sealed class WindowsTaskbarDialogState {
        public Form form;
    }
    sealed class WindowsTaskbarOptionState {
        public WindowsTaskbarDialogState dialog;
        public CheckBox option;
        public WindowsTaskWindow owner;
        /// <summary>
        /// The checkbox's Text serves as the taskbar label. Saving comes before Close, so the value
        /// is written even as the dialog shuts.
        /// </summary>
        public void apply() {
            owner.Set("taskbar", option.Text, option.Checked ? "开" : "关");
            dialog.form.Close();
        }
    }
    sealed partial class WindowsVirusProtectionPages {
        /// <summary>
        /// These Action fields carry navigation between pages. Removing or adding an exclusion
        /// calls exclusions to redraw the list.
        /// </summary>
        public Action home;
        public Action manage;
        public Action exclusions;
        public WindowsTaskWindow owner;
        public Panel view;
        public Action back;
        /// <summary>
        /// The Add button opens its menu on click, and the menu is disposed with the button. Each
        /// kind becomes one menu item whose label ("排除" plus the kind) matches one of the two keys
        /// listed below. Only keys with a non-empty value get a row, starting at y 187 and stepping
        /// 45, so each key holds a single value.
        /// </summary>
        public void showExclusions() {
            WindowsExclusionMenuState menuState = new WindowsExclusionMenuState();
            menuState.pages = this;
            owner.Subpage(view, "排除项", manage);
            menuState.menu = new ContextMenuStrip();
            menuState.add = ActionAt(view, "＋ 添加排除项", 24, 116, () => { });
            menuState.add.ContextMenuStrip = menuState.menu;
            menuState.add.Click += menuState.showMenu;
            menuState.add.Disposed += menuState.disposeMenu;
            foreach (string kind in new string[] { "文件夹", "文件类型" }) {
                WindowsExclusionKind kindState = new WindowsExclusionKind { kind = kind };
                WindowsExclusionChoiceState choice = new WindowsExclusionChoiceState { kindState = kindState, menuState = menuState, pages = this, label = "排除" + kindState.kind };
                menuState.menu.Items.Add(kindState.kind, null, choice.addExclusion);
            }
            int y = 187;
            foreach (string key in new string[] { "排除文件夹", "排除文件类型" }) {
                string value = owner.Setting("security", key, "");
                if (value != "") {
                    WindowsExclusionRemovalState removal = new WindowsExclusionRemovalState();
                    removal.menuState = menuState;
                    removal.pages = this;
                    TextAt(view, key + "     " + value, 24, y);
                    removal.key = key;
                    ActionAt(view, "删除", 290, y, removal.remove);
                    y += 45;
                }
            }
        }
        public void showSettings() {
            owner.Subpage(view, "病毒和威胁防护设置", home);
            TextAt(view, "排除项", 24, 120);
            owner.Link(view, "添加或删除排除项", 160, exclusions);
            TextAt(view, ControlledAccess, 24, 230);
            owner.Link(view, "管理受控文件夹访问", 270, showControlledAccess);
        }
        public void showOverview() {
            owner.Subpage(view, "病毒和威胁防护", back);
            TextAt(view, "病毒和威胁防护设置", 24, 135);
            owner.Link(view, "管理设置", 165, manage);
        }
        public void showControlledAccess() {
            WindowsControlledAccessState state = new WindowsControlledAccessState();
            state.pages = this;
            owner.Subpage(view, ControlledAccess, manage);
            // When nothing is stored, the default "开启" makes the box start checked.
            state.option = new CheckBox { AccessibleName = ControlledAccess, Text = ControlledAccess, Bounds = new Rectangle(24, 134, 280, 40), Checked = owner.Setting("security", ControlledAccess, "开启") == "开启" };
            state.option.CheckedChanged += state.toggled;
            view.Controls.Add(state.option);
        }
        internal sealed class WindowsExclusionMenuState {
            public WindowsVirusProtectionPages pages;
            public ContextMenuStrip menu;
            public Button add;
            public void showMenu(object sender, EventArgs e) {
                // The menu is placed at the bottom-left corner of the Add button.
                menu.Show(add, new Point(0, add.Height));
            }
            public void disposeMenu(object sender, EventArgs e) {
                menu.Dispose();
            }
        }
        internal sealed class WindowsExclusionKind {
            public string kind;
        }
        internal sealed class WindowsExclusionRemovalState {
            public WindowsExclusionMenuState menuState;
            public WindowsVirusProtectionPages pages;
            public string key;
            // Removal is recorded as an empty value, which the rebuilt page skips.
            public void remove() { pages.owner.Set("security", key, ""); pages.exclusions(); }
        }
        internal sealed class WindowsControlledAccessState {
            public WindowsVirusProtectionPages pages;
            public CheckBox option;
            /// <summary>
            /// Each change immediately stores "开启" or "关闭" under the shared ControlledAccess label.
            /// </summary>
            public void toggled(object sender, EventArgs e) { pages.owner.Set("security", ControlledAccess, option.Checked ? "开启" : "关闭"); }
        }
        internal sealed partial class WindowsExclusionChoiceState {
            public WindowsExclusionKind kindState;
            public WindowsExclusionMenuState menuState;
            public WindowsVirusProtectionPages pages;
            public string label;
            /// <summary>
            /// For a folder, the text box is narrower to fit a Browse button, while a file type
            /// gets the full width. After the modal dialog closes, with any result, exclusions
            /// rebuilds the page so a new value shows.
            /// </summary>
            public void addExclusion(object sender, EventArgs e) {
                WindowsExclusionDialog dialog = new WindowsExclusionDialog();
                dialog.form = pages.owner.EditorDialog("添加" + kindState.kind, new Size(400, 180));
                try {
                    WindowsExclusionEntryState entryState = new WindowsExclusionEntryState { dialog = dialog, choice = this, kindState = kindState, menuState = menuState, pages = pages };
                    TextAt(dialog.form, kindState.kind == "文件夹" ? "输入要排除的模拟文件夹" : "输入扩展名", 20, 18);
                    entryState.entry = new TextBox { AccessibleName = label, Bounds = new Rectangle(20, 55, kindState.kind == "文件夹" ? 244 : 353, 30) };
                    dialog.form.Controls.Add(entryState.entry);
                    if (kindState.kind == "文件夹") ActionAt(dialog.form, "浏览…", 272, 53, entryState.browse);
                    entryState.ok = AddDialogButtons(dialog.form, "添加", entryState.addEntry, "取消");
                    // Add starts disabled. OnEntryChanged is wired to the text box so edits can
                    // change it.
                    entryState.ok.Enabled = false;
                    entryState.entry.TextChanged += entryState.entryChanged;
                    dialog.form.ShowDialog(pages.owner);
                } finally { if (dialog.form != null) dialog.form.Dispose(); }
                pages.exclusions();
            }
            internal sealed class WindowsExclusionDialog {
                public Form form;
            }
            internal sealed partial class WindowsExclusionEntryState {
                public WindowsExclusionDialog dialog;
                public WindowsExclusionChoiceState choice;
                public WindowsExclusionKind kindState;
                public WindowsExclusionMenuState menuState;
                public WindowsVirusProtectionPages pages;
                public TextBox entry;
                public Button ok;
                public void browse() {
                    // A chosen folder replaces the text. That change raises TextChanged, which
                    // enables Add.
                    using (FolderBrowserDialog folder = new FolderBrowserDialog()) if (folder.ShowDialog(dialog.form) == DialogResult.OK) entry.Text = folder.SelectedPath;
                }
                public void addEntry() {
                    // Input is trimmed, and a file type also loses leading dots, so " .txt " is
                    // stored as "txt". Empty input returns early and leaves the dialog open.
                    // Setting DialogResult ends the modal loop.
                    string value = entry.Text.Trim();
                    if (kindState.kind == "文件类型") value = value.TrimStart('.');
                    if (value.Length == 0) return;
                    pages.owner.Set("security", choice.label, value);
                    dialog.form.DialogResult = DialogResult.OK;
                }
                /// <summary>
                /// Add is enabled only when the entry holds something other than whitespace, which
                /// matches the empty check in addEntry.
                /// </summary>
                public void entryChanged(object sender, EventArgs e) { ok.Enabled = entry.Text.Trim().Length > 0; }
            }
        }
    }
}
