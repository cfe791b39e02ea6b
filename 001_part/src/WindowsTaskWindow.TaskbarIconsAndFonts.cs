/*
 * Builds pages and dialogs of a simulated Windows settings interface out of WinForms controls:
 * taskbar icon lists, toggle, choice and check helpers, a fonts page with drag-and-drop install,
 * several reference subpages, a virus protection view, blue settings dialogs and a classic System
 * window. Settings go through two stores: ReadQualemexSetting and SaveQualemexSetting by key, or
 * Setting and Set by environment and label, with on/off held as the strings 开 and 关. Most helpers
 * read the stored value into a control before attaching its change handler, so loading a page does
 * not write anything back. Layout uses fixed pixel positions throughout.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal sealed partial class WindowsTaskWindow : Form
{
    /// <summary>
    /// Shows one of two toggle lists on a subpage: the full notification-area icon list when the
    /// title matches the first literal, otherwise the system icon list. The legacy flag only
    /// affects storage for the full list.
    /// </summary>
    private void ShowTaskbarIconPage(Panel view, string title, Action back, Action home, bool legacy)
    {
        bool all = title == "选择哪些图标显示在任务栏上";
        // When the full-list title is passed, the page shows a differently worded caption; any
        // other title is shown as given.
        string caption = all ? "选择那些图标显示在任务栏上" : title;
        Panel page = PersonalizationSubpage(view, caption, "返回任务栏", back, home);
        // The labels, storage, glyphs and (for the full list) extras arrays are parallel and read
        // by the same index i, so each mode's arrays must keep the same length: six for the full
        // list, eleven for the system list.
        string[] labels = all ? new[] { "网络", "音量", "Windows 资源管理器", "Windows Security notification icon", "VMware Tools Core Service", "Microsoft OneDrive" }
                              : new[] { "时钟", "音量", "网络", "电源", "输入指示", "定位", "操作中心", "触摸键盘", "Windows Ink 工作区", "触摸板", "麦克风" };
        string[] storage = all ? new[] { "showNetwork", "showVolume", "showExplorer", "showSecurityIcon", "showVmware", "showOneDrive" }
                               : new[] { "clock", "systemVolumeIcon", "systemNetworkIcon", "systemPowerIcon", "inputIndicator", "location", "actionCenterIcon", "touchKeyboardIcon", "inkIcon", "touchpadIcon", "microphoneIcon" };
        string[] glyphs = all ? new[] { "\uE839", "\uE767", "\uE88E", "\uEA18", "\uE950", "\uE753" }
                              : new[] { "\uE917", "\uE767", "\uE774", "\uE83F", "\uE92E", "\uE81D", "\uE91C", "\uE765", "\uED60", "\uE7F4", "\uE720" };
        string[] extras = all
            ? new[] { "网络 Internet 访问", "扬声器: 79%", "安全删除硬件并弹出媒体", "Windows 安全中心 - 需要执行操作。", "VMware Tools", "OneDrive 未登录" }
            : null;
        // One glyph font is shared by every icon label on the page and disposed together with the
        // page.
        Font segoeGlyphFont = new Font("Segoe MDL2 Assets", 15f);
        page.Disposed += (sender, arguments) => segoeGlyphFont.Dispose();
        // In full-list mode the list starts at y 72, below the master toggle placed at y 11 whose
        // switch sits at 11 + 23 = 34 and is 28 high. Each row takes 60 pixels, so six rows give a
        // height of 360.
        Panel list = new Panel { Bounds = new Rectangle(14, all ? 72 : 12, 450, labels.Length * 60) };
        page.Controls.Add(list);
        for (int i = 0; i < labels.Length; i++)
        {
            string key = storage[i];
            string label = labels[i];
            // Only the security icon has a legacy setting name that differs from its visible
            // label.
            string legacyName = key == "showSecurityIcon" ? "Windows 安全中心" : label;
            int y = i * 60;
            list.Controls.Add(new Label { Text = glyphs[i], Font = segoeGlyphFont, ForeColor = Color.White, BackColor = WindowsBlue, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(3, y, 40, 40) });
            // Rows with a second line of text (full list) put the title 2 pixels down and the
            // extra line at 22; single-line rows centre the title at 10.
            TextAt(list, label, 54, y + (all ? 2 : 10));
            if (extras != null) TextAt(list, extras[i], 54, y + 22).ForeColor = Color.DimGray;
            // Legacy storage is used only for the full list; the system icons always use the keyed
            // store, whatever legacy says.
            bool oldStorage = legacy && all;
            // The toggle is checked only when the stored value is exactly 开; a missing legacy
            // value defaults to 关. Checked is set here, before CheckedChanged is attached, so the
            // initial state does not trigger a save.
            NetworkToggle toggle = new NetworkToggle { Bounds = new Rectangle(303, y + (all ? 1 : 8), 86, 27), BackColor = Color.White, AccessibleName = oldStorage ? legacyName : label, Name = "field-" + key, Checked = (oldStorage ? Setting("taskbar", legacyName, "关") : ReadQualemexSetting(key)) == "开" };
            // Each toggle gets its own handler object carrying its key, legacy name, storage
            // choice and the toggle itself, so the save does not depend on the loop variable.
            toggle.CheckedChanged += new WindowsTaskbarIconToggleState { icons = new WindowsTaskbarIconsState { owner = this }, key = key, legacyName = legacyName, oldStorage = oldStorage, toggle = toggle }.save;
            list.Controls.Add(toggle);
        }
        if (all)
        {
            // The master toggle is keyed taskbarAllIcons in the keyed store.
            CheckBox master = PersonalizationToggle(page, "taskbarAllIcons", "通知区域始终显示所有图标", 14, 11);
            // When the master is on, every per-icon toggle in the list is both disabled and
            // hidden; other list controls (glyphs and labels) stay visible.
            Action update = () => { foreach (Control control in list.Controls) if (control is NetworkToggle) { control.Enabled = !master.Checked; control.Visible = !master.Checked; } };
            master.CheckedChanged += (sender, arguments) => update();
            // Running update once applies the stored master state before the user touches
            // anything.
            update();
        }
        // Scroll height follows the list; for the full list it is 72 + 360 + 14 = 446.
        page.AutoScrollMinSize = new Size(0, list.Bottom + 14);
    }

    /// <summary>
    /// Draws a caption and a switch below it, and saves changes to the keyed store, or to the
    /// taskbar environment under legacyLabel when one is given. The return value lets callers link
    /// other controls to it.
    /// </summary>
    private CheckBox PersonalizationToggle(Panel parent, string key, string label, int x, int y, int wrapWidth = 0, string legacyLabel = null)
    {
        DisplayCaption(parent, label, x, y, false, wrapWidth);
        // A wrapped caption (wrapWidth not 0) takes two lines, so the switch drops to y + 42
        // instead of y + 23.
        NetworkToggle toggle = new NetworkToggle { Bounds = new Rectangle(x, y + (wrapWidth == 0 ? 23 : 42), 94, 28), BackColor = Color.White, AccessibleName = legacyLabel ?? label, Name = "field-" + key, Checked = (legacyLabel == null ? ReadQualemexSetting(key) : Setting("taskbar", legacyLabel, "关")) == "开" };
        // The store is chosen again on each change, but legacyLabel is fixed for the toggle, so it
        // always writes to the same store it was read from.
        toggle.CheckedChanged += (sender, arguments) => (legacyLabel == null ? (Action)(() => SaveQualemexSetting(key, toggle.Checked ? "开" : "关")) : () => Set("taskbar", legacyLabel, toggle.Checked ? "开" : "关"))();
        parent.Controls.Add(toggle);
        return toggle;
    }

    /// <summary>
    /// Creates a labelled drop-down whose selection is restored from either store and saved by a
    /// handler object holding the key, label and legacy flag.
    /// </summary>
    private ComboBox PersonalizationChoice(Panel parent, string key, string label, int y, int width, string[] options, string initial, bool legacy = false)
    {
        DisplayCaption(parent, label, 20, y, false);
        ComboBox choice = new QualemexDateComboBox(true, false) { ClosedSelectionHeight = 24, Bounds = new Rectangle(20, y + 24, width, 33), Name = "field-" + key, AccessibleName = label, SelectionColor = Color.FromArgb(168, 215, 245) };
        choice.Items.AddRange(options);
        // In legacy mode the label itself is the setting name, and initial is the default when
        // nothing is stored.
        string value = legacy ? Setting("taskbar", label, initial) : ReadQualemexSetting(key);
        // Two stored values are rewritten to the matching option text so they can be found in
        // options: 左侧 becomes 靠左 and 始终合并 becomes 始终合并按钮.
        if (value == "左侧") value = "靠左";
        if (value == "始终合并") value = "始终合并按钮";
        int index = Array.IndexOf(options, value);
        // An unknown stored value falls back to initial; if initial is not in options either,
        // IndexOf gives -1 and nothing is selected. The index is set before the handler is
        // attached, so restoring it does not save.
        choice.SelectedIndex = index >= 0 ? index : Array.IndexOf(options, initial);
        // The cast is valid because choice was created as a QualemexDateComboBox above.
        choice.SelectedIndexChanged += new WindowsTaskbarChoiceState { choice = (QualemexDateComboBox)choice, owner = this, key = key, label = label, legacy = legacy }.save;
        parent.Controls.Add(choice);
        return choice;
    }

    /// <summary>
    /// Builds the fonts page: a drop banner, a search box and a language filter feed one refresh
    /// routine that rebuilds the preview cards. Fonts come from the installed collection and from a
    /// private collection loaded from the 模拟字体 folder in the workspace.
    /// </summary>
    private void ShowPersonalizationFonts(Panel page)
    {
        Label drop;
        InstalledFontCollection installed = new InstalledFontCollection();
        PrivateFontCollection privateFonts = new PrivateFontCollection();
        string fontFolder = Path.Combine(workspace, "模拟字体");
        if (Directory.Exists(fontFolder))
            foreach (string file in Directory.GetFiles(fontFolder))
            {
                // A file that is not a usable font makes AddFontFile throw one of these
                // exceptions; it is skipped so the rest of the folder still loads.
                try { privateFonts.AddFontFile(file); }
                catch (ArgumentException) { }
                catch (ExternalException) { }
            }
        // chinese, families and samples are parallel: entry i gives a bundled family's Chinese
        // name, English family name and sample sentence.
        string[] chinese = { "仿宋", "黑体", "楷体", "宋体", "微软雅黑", "新宋体" };
        string[] families = { "FangSong", "SimHei", "KaiTi", "SimSun", "Microsoft YaHei", "NSimSun" };
        string[] samples = { "日出江花红胜火，春来江水绿如蓝。", "落霞与孤鹜齐飞，秋水共长天一色。", "潮水轻轻拍打着海岸。", "山间的小路通向远方。", "海浪的声音安抚了我的心灵。", "路漫漫其修远兮，吾将上下而求索。" };
        Action refresh = null;
        DisplayCaption(page, "添加字体", 20, 0, true);
        Panel banner = new Panel { Bounds = new Rectangle(20, 39, 465, 91), AllowDrop = true, AccessibleName = "拖放以安装字体" };
        banner.Paint += (sender, arguments) => ControlPaint.DrawBorder(arguments.Graphics, banner.ClientRectangle, Color.FromArgb(210, 210, 210), ButtonBorderStyle.Solid);
        page.Controls.Add(banner);
        drop = TextAt(banner, "拖放以安装", 19, 17);
        Label detail = TextAt(banner, "将字体文件从文件资源管理器或桌面拖放到此处。", 19, 40);
        detail.ForeColor = Color.Gray;
        DisplayLink(page, "在 Microsoft Store 中获取更多字体", 20, 142);
        DisplayCaption(page, "可用字体", 20, 207, true);
        TextBox search = new TextBox { Bounds = new Rectangle(20, 249, 394, 30), AccessibleName = "搜索字体" };
        search.HandleCreated += (sender, arguments) => PracticeMailbox.Cue(search, "在此键入进行搜索。", true);
        page.Controls.Add(search);
        QualemexDateComboBox filter = new QualemexDateComboBox(true, false) { Bounds = new Rectangle(83, 294, 150, 30), AccessibleName = "筛选字体" };
        filter.Items.AddRange(new[] { "中文(简体)", "所有语言", "英语" });
        filter.SelectedIndex = 0;
        TextAt(page, "筛选条件", 20, 298).ForeColor = Color.Gray;
        page.Controls.Add(filter);
        Panel settingsPanel = QualemexSettingsRightPanel(page);
        DisplayCaption(settingsPanel, "相关的设置", 0, 0, false);
        DisplayLink(settingsPanel, "调整 ClearType 文本", 0, 25);
        DisplayLink(settingsPanel, "下载所有语言的字体", 0, 65);
        AddQualemexSettingsHelp(settingsPanel, 128, 222);
        // Cards wrap within 682 pixels; with 155-pixel cards and a 14-pixel right margin that is
        // four per row (4 × 169 = 676).
        FlowLayoutPanel cards = new FlowLayoutPanel { Location = new Point(20, 335), AutoSize = true, MaximumSize = new Size(682, 0), WrapContents = true };
        // Both font collections live as long as the card panel, since the preview fonts are built
        // from their families.
        cards.Disposed += (sender, arguments) => { installed.Dispose(); privateFonts.Dispose(); };
        page.Controls.Add(cards);
        // refresh reads the search text and filter index each time it runs. Index 0 shows only
        // bundled fonts under Chinese names, 1 shows bundled fonts under English names plus
        // installed fonts, and 2 skips the bundled list.
        refresh = () =>
        {
            string query = search.Text.Trim().ToLowerInvariant();
            bool chineseFilter = filter.SelectedIndex == 0;
            bool englishOnly = filter.SelectedIndex == 2;
            cards.AccessibleName = chineseFilter ? "字体列表" : "字体列表，按字母顺序从最早到最新排序";
            // Layout is suspended while cards are cleared and re-added; the finally block resumes
            // it even when the Chinese filter returns early.
            cards.SuspendLayout(); cards.Controls.Clear();
            try
            {
                if (!englishOnly)
                    for (int i = 0; i < families.Length; i++)
                    {
                        // A bundled entry appears only if the private collection holds a family
                        // with that English name, compared without case. Fonts not yet dropped
                        // into the folder are therefore not shown.
                        FontFamily bundled = privateFonts.Families.FirstOrDefault(font => string.Equals(font.Name, families[i], StringComparison.OrdinalIgnoreCase));
                        // The query matches either the Chinese or the English name; an empty query
                        // matches every entry.
                        if ((query.Length == 0 || chinese[i].ToLowerInvariant().Contains(query) || families[i].ToLowerInvariant().Contains(query)) && bundled != null)
                            AddFontPreview(cards, chineseFilter ? chinese[i] : families[i], bundled, samples[i], 6);
                    }
                if (chineseFilter) return;
                foreach (FontFamily font in installed.Families)
                {
                    // A family with a Chinese name of its own, such as 宋体 for SimSun, counts as Chinese.
                    bool chineseFont = font.GetName(2052) != font.GetName(1033);
                    // For installed fonts the query is matched only against the family name, in
                    // lower case.
                    if (englishOnly == chineseFont || (query.Length > 0 && !font.Name.ToLowerInvariant().Contains(query))) continue;
                    string sample = font.IsStyleAvailable(FontStyle.Regular) ? font.GetName(0) : font.GetName(0);
                    // Families whose name contains Arial get six style squares and others four
                    // (see AddFontPreview).
                    AddFontPreview(cards, font.Name, font, sample, font.Name.Contains("Arial") ? 6 : 4);
                }
            }
            finally { cards.ResumeLayout(); }
        };
        search.TextChanged += (sender, arguments) => refresh();
        filter.SelectedIndexChanged += (sender, arguments) => refresh();
        // Only these three font extensions are accepted, compared without case.
        string[] allowed = { ".ttf", ".otf", ".ttc" };
        // The drag shows a copy cursor if at least one dropped path has an allowed extension;
        // other data or files with no font are refused.
        DragEventHandler dragEnter = (sender, arguments) =>
        {
            if (!arguments.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                arguments.Effect = DragDropEffects.None;
                return;
            }
            bool hasFont = ((string[])arguments.Data.GetData(DataFormats.FileDrop)).Any(path => allowed.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase));
            arguments.Effect = hasFont ? DragDropEffects.Copy : DragDropEffects.None;
        };
        DragEventHandler dragDrop = (sender, arguments) =>
        {
            if (!arguments.Data.GetDataPresent(DataFormats.FileDrop, false)) return;
            Directory.CreateDirectory(fontFolder);
            // Only files that exist and have an allowed extension are installed; the message below
            // counts these, whether or not each copy or load then works.
            string[] files = ((string[])arguments.Data.GetData(DataFormats.FileDrop)).Where(path => File.Exists(path) && allowed.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase)).ToArray();
            foreach (string file in files)
            {
                string target = Path.Combine(fontFolder, Path.GetFileName(file));
                // The copy is skipped when the dropped file already sits at its target path, as
                // when it is dragged back from the font folder, because File.Copy onto the same
                // file would fail. A target the font collection holds open stays as it is.
                if (!string.Equals(Path.GetFullPath(file), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                    try { File.Copy(file, target, true); } catch (IOException) { }
                try { privateFonts.AddFontFile(target); } catch (Exception exception) when (exception is ArgumentException || exception is ExternalException) { }
            }
            detail.Text = files.Length == 0 ? "没有可安装的字体文件。" : string.Format("已为应用安装 {0} 个字体文件。", files.Length);
            refresh();
        };
        // The labels cover part of the banner, so they get the same handlers; otherwise a drop
        // over the text would not reach the banner.
        foreach (Control control in new Control[] { banner, drop, detail })
        {
            control.AllowDrop = true;
            control.DragEnter += dragEnter;
            control.DragDrop += dragDrop;
        }
        // The first call fills the cards for the default filter, index 0.
        refresh();
    }

    /// <summary>
    /// Adds a 155×160 card that paints a sample in the family, a grid of small squares and the
    /// caption below.
    /// </summary>
    private void AddFontPreview(Control grid, string caption, FontFamily family, string text, int variants)
    {
        Panel panel = new Panel { Size = new Size(155, 160), Margin = new Padding(0, 0, 14, 15), AccessibleName = caption, BackColor = Color.FromArgb(249, 249, 249) };
        // Regular is preferred, then Bold; if neither exists the font below falls back to the
        // form's family.
        FontStyle style = family != null && family.IsStyleAvailable(FontStyle.Regular) ? FontStyle.Regular : family != null && family.IsStyleAvailable(FontStyle.Bold) ? FontStyle.Bold : FontStyle.Regular;
        // The font is made once per card and disposed with the panel, not on each paint.
        Font font = family != null && family.IsStyleAvailable(style) ? new Font(family, 14f, style) : new Font(Font.FontFamily, 14f);
        panel.Disposed += (sender, arguments) => font.Dispose();
        panel.Paint += (sender, arguments) =>
        {
            SolidBrush foreground = new SolidBrush(Color.FromArgb(28, 28, 28));
            try
            {
                // The sample is drawn in a 46-pixel-wide box, so it wraps into a narrow column of
                // a few characters per line.
                arguments.Graphics.DrawString(text, font, foreground, new RectangleF(8, 4, 46, 100));
                // variants − 1 squares are drawn, three per row, 15 apart across and 29 down. For
                // 6 that is five squares: x 26, 41, 56 at y 45, then x 26, 41 at y 74.
                for (int i = 0; i < variants - 1; i++) arguments.Graphics.FillRectangle(foreground, 26 + (i % 3) * 15, 45 + (i / 3) * 29, 11, 11);
            }
            finally { foreground.Dispose(); }
            // NoPrefix keeps an & in a family name from being read as a mnemonic; WordBreak wraps
            // long names within the 142×42 area.
            using (Font captionFont = new Font(Font.FontFamily, 9.5f)) TextRenderer.DrawText(arguments.Graphics, caption, captionFont, new Rectangle(7, 112, 142, 42), Color.FromArgb(46, 46, 46), TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
        };
        grid.Controls.Add(panel);
    }

    /// <summary>
    /// Uses the first option as the default; options must not be empty.
    /// </summary>
    private ComboBox Selector(Control parent, string environment, string label, int y, params string[] options) => Selector(parent, environment, label, y, options, options[0]);

    private ComboBox Selector(Control parent, string environment, string label, int y, string[] options, string initial)
    {
        TextAt(parent, label, 24, y);
        ComboBox field = new ComboBox { AccessibleName = label, Bounds = new Rectangle(24, y + 28, 335, 32), DropDownStyle = ComboBoxStyle.DropDownList };
        field.Items.AddRange(options);
        // A stored value that is not among the options leaves no item selected. The selection is
        // restored before the handler is attached, so it is not written back on load.
        field.SelectedItem = Setting(environment, label, initial);
        field.SelectedIndexChanged += (sender, arguments) => Set(environment, label, (string)field.SelectedItem);
        parent.Controls.Add(field);
        return field;
    }

    private CheckBox PreferenceCheck(Panel parent, string environment, string label, string caption, int y)
    {
        // The box is checked only for the stored value 开, with 关 as the default when none is
        // stored.
        CheckBox box = new CheckBox { Text = caption, AccessibleName = label, Bounds = new Rectangle(24, y, 595, 34), Checked = Setting(environment, label, "关") == "开" };
        box.CheckedChanged += (sender, arguments) => Set(environment, label, box.Checked ? "开" : "关");
        parent.Controls.Add(box); return box;
    }

    /// <summary>
    /// Fills content with the controls for the named subpage and returns true, or returns false
    /// when current has no page here so the caller can handle it. The pages object's back action
    /// returns to the group view.
    /// </summary>
    private bool ReferencePage(Panel content, string category, string current)
    {
        WindowsSystemSubpagesState pages = new WindowsSystemSubpagesState { owner = this, content = content, category = category, current = current }; pages.back = pages.showGroup;
        switch (current)
        {
            case "锁屏界面": TextAt(content, "相关设置", 24, 98); Link(content, "屏幕超时设置", 132, pages.showPowerSettings); Link(content, "屏幕保护程序设置", 168, () =>
            {
                using (Form dialog = EditorDialog("屏幕保护程序设置", new Size(425, 310)))
                {
                    TextAt(dialog, "屏幕保护程序", 24, 35);
                    // The restore option is read from the taskbar environment; the dialog's OK
                    // action receives it through the option state object.
                    CheckBox restore = new CheckBox { Text = "在恢复时显示登录屏幕", AccessibleName = "在恢复时显示登录屏幕", Bounds = new Rectangle(25, 145, 340, 32), Checked = Setting("taskbar", "在恢复时显示登录屏幕", "关") == "开" };
                    dialog.Controls.Add(restore);
                    AddDialogButtons(dialog, "确定", new WindowsTaskbarOptionState { dialog = new WindowsTaskbarDialogState { form = dialog }, option = restore, owner = this }.apply, "取消");
                    // The using block disposes the dialog after ShowDialog returns, whichever
                    // button closed it.
                    dialog.ShowDialog(this);
                }
            }); break;
            case "颜色": TextAt(content, "在以下区域显示主题色", 24, 112); PreferenceCheck(content, "taskbar", "开始菜单、任务栏和操作中心", "“开始”菜单、任务栏和操作中心", 151); PreferenceCheck(content, "taskbar", "标题栏和窗口边框", "标题栏和窗口边框", 192); break;
            // The date and time text is taken once when the page is built and is not refreshed
            // afterwards.
            case "日期和时间": TextAt(content, "当前日期和时间", 24, 87); TextAt(content, DateTime.Now.ToString("yyyy年M月d日，HH:mm"), 24, 118); Switch(content, "region", "自动设置时间", 165, null, null, null, false, "关"); Switch(content, "region", "自动调整夏令时", 228, null, null, null, false, "关"); break;
            case "区域":
                TextAt(content, "区域格式", 24, 99);
                TextAt(content, MainlandRegionFormat, 24, 140);
                Link(content, "更改数据格式", 199, pages.showDateFormats); break;
            case "语音": Selector(content, "region", "语音", 105, "Microsoft Huihui", "Microsoft Yaoyao", "Microsoft Kangkang"); break;
            case "多任务处理":
                CheckBox snap = Switch(content, "system", "贴靠窗口", 86, null, null, null, true, "开");
                CheckBox[] snapOptions = {
                    PreferenceCheck(content, "system", "贴靠时自动调整窗口大小", "贴靠窗口时，自动调整窗口的大小以填满可用空间", 154),
                    PreferenceCheck(content, "system", "贴靠窗口时显示可贴靠的内容", "贴靠窗口时，显示可以贴靠在其旁边的内容", 196),
                    PreferenceCheck(content, "system", "贴靠相邻窗口时同时调整大小", "调整贴靠窗口的大小时，同时调整相邻贴靠窗口的大小", 238)
                };
                // The three snap options start enabled only when snapping is on and follow the
                // switch from then on.
                foreach (CheckBox option in snapOptions) option.Enabled = snap.Checked;
                snap.CheckedChanged += (sender, arguments) => { foreach (CheckBox option in snapOptions) option.Enabled = snap.Checked; }; TextAt(content, "时间线", 24, 312); Switch(content, "system", "在时间线中显示建议", 355, null, null, null, false, "关");
                TextAt(content, "虚拟桌面", 24, 417); Selector(content, "system", "在任务栏上显示打开的窗口", 468, "仅限我正在使用的桌面", "所有桌面");
                Selector(content, "system", "按 Alt+Tab 显示打开的窗口", 548, "仅限我正在使用的桌面", "所有桌面"); break;
            case "平板电脑": Selector(content, "system", "当我登录时", 92, "使用适合我的硬件的模式", "始终使用平板模式", "从不使用平板模式"); break;
            case "声音": TextAt(content, "输入", 24, 102); TextAt(content, "选择输入设备", 24, 140); Link(content, "管理声音设备", 186, pages.showSoundDevices); break;
            default: return false;
        }
        return true;
    }

    private void VirusProtection(Panel view, Action back)
    {
        Action home = null;
        Action manage = null;
        Action exclusions = null;
        exclusions = () => PersonalizationSubpage(view, "排除项", "返回病毒和威胁防护", manage, home);
        manage = () =>
        {
            Panel page = PersonalizationSubpage(view, "管理设置", "返回病毒和威胁防护", back, home);
            DisplayCaption(page, "实时保护", 20, 0, true);
            TextAt(page, "在技能高考客户端中始终保持开启。", 20, 38);
            Switch(page, "security", "实时保护", 86, null, null, null, false, "开");
            DisplayLink(page, "排除项", 20, 118, exclusions);
        };
        home = () =>
        {
            Panel page = PersonalizationSubpage(view, "病毒和威胁防护", "返回 Windows 安全中心", back, home);
            DisplayCaption(page, "防护状态", 20, 108, true);
            Panel content = QualemexSettingsRightPanel(page);
            Panel status = new Panel { Bounds = new Rectangle(0, 28, 470, 325), BackColor = WindowsBlue };
            status.Paint += (sender, arguments) =>
            {
                using (SolidBrush fill = new SolidBrush(WindowsBlue)) arguments.Graphics.FillRectangle(fill, status.ClientRectangle);
                using (Font mark = new Font("Segoe MDL2 Assets", 56f)) TextRenderer.DrawText(arguments.Graphics, "！", mark, new Rectangle(30, 0, 80, 80), Color.FromArgb(255, 255, 190), TextFormatFlags.NoPadding);
                using (Font title = new Font(Font.FontFamily, 19f)) TextRenderer.DrawText(arguments.Graphics, "预览版功能问题", title, new Rectangle(128, 42, 300, 40), Color.White);
                using (Font link = new Font(Font.FontFamily, 13.25f)) TextRenderer.DrawText(arguments.Graphics, "立即查看详细信息", link, new Rectangle(107, 94, 215, 28), Color.White, TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);
                using (Pen underline = new Pen(Color.White, 1.5f)) arguments.Graphics.DrawLine(underline, 128, 121, 342, 121);
            };
            content.Controls.Add(status);
            Label scan = DisplayCaption(content, "快速扫描可以在几分钟内定位在您的设备上最可能运行威胁的文件夹中的恶意软件。如果未找出任何威胁，则还可以对该设备上的其他位置执行更全面的扫描。", 0, 353, false, 470);
            scan.ForeColor = WindowsBlue;
            Label alertOne = DisplayCaption(content, "Microsoft Defender 防病毒软件已过期。", 0, 453, false, 470);
            alertOne.ForeColor = WindowsBlue;
            Label alertTwo = DisplayCaption(content, "预览版功能正在运行。", 0, 491, false, 470);
            alertTwo.ForeColor = WindowsBlue;
            DisplayLink(content, "管理设置", 0, 531, manage);
            DisplayCaption(content, "越南", 0, 555);
            DisplayCaption(content, "中国", 28, 555);
            DisplayCaption(content, "关于 Defender 防病毒软件", 0, 580);
            DisplayCaption(content, "隐私设置", 0, 606);
            DisplayCaption(content, "仪表板", 0, 618);
        };
        // Navigation runs through the pages object: its home, manage and exclusions delegates
        // point to its own show methods, so the subpages can link to each other.
        WindowsVirusProtectionPages pages = new WindowsVirusProtectionPages { owner = this, view = view, back = back };
        pages.home = pages.showOverview; pages.manage = pages.showSettings; pages.exclusions = pages.showExclusions;
        // The overview page is shown first.
        pages.home();
    }

    /// <summary>
    /// The dialog has no control box, so it closes only through its own buttons.
    /// </summary>
    private Form BlueSettingsDialog(string title, Size size)
    {
        return new Form { Text = title, ClientSize = size, StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedSingle, ControlBox = false, ShowInTaskbar = false, BackColor = Color.FromArgb(0, 101, 173), ForeColor = Color.White, Font = Font };
    }

    private Label BlueDialogText(Control parent, string text, int x, int y, float size)
    {
        Label label = TextAt(parent, text, x, y);
        label.Font = new Font(Font.FontFamily, size);
        label.ForeColor = Color.White;
        return label;
    }

    private void AddBlueDialogButtons(Form dialog, string accept, Action apply)
    {
        // Both buttons are right-aligned, 49 pixels above the bottom edge; in a 425-wide dialog OK
        // sits at x 210 and Cancel at 320.
        Button ok = ButtonAt(dialog, accept, new Rectangle(dialog.ClientSize.Width - 215, dialog.ClientSize.Height - 49, 90, 32), WindowsBlue, Color.White, apply);
        Button cancel = ButtonAt(dialog, "取消", new Rectangle(dialog.ClientSize.Width - 105, ok.Top, 90, 32), WindowsBlue, Color.White, dialog.Close);
        ok.TextAlign = cancel.TextAlign = ContentAlignment.MiddleCenter;
        ok.Padding = cancel.Padding = Padding.Empty;
        // Setting AcceptButton and CancelButton makes Enter run apply and Escape close the dialog.
        dialog.AcceptButton = ok;
        dialog.CancelButton = cancel;
    }

    /// <summary>
    /// Shows a fixed imitation of the classic System control-panel window; the only live part is
    /// the computer name, which can be changed from the dialog.
    /// </summary>
    private void ShowClassicSystem(Label aboutName)
    {
        using (Form dialog = new Form { Text = "系统", ClientSize = new Size(1118, 482), StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, Font = Font, BackColor = Color.White })
        {
            DisplayCaption(dialog, "‹     ›     ⌃", 11, 14, false, 0, true);
            Label address = new Label { Text = "▣  ›  控制面板  ›  所有控制面板项  ›  系统", TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(5, 0, 0, 0), BorderStyle = BorderStyle.FixedSingle, Bounds = new Rectangle(105, 8, 653, 30) };
            dialog.Controls.Add(address);
            TextBox search = new TextBox { Bounds = new Rectangle(768, 8, 343, 30), AccessibleName = "搜索控制面板" };
            search.HandleCreated += (sender, arguments) => PracticeMailbox.Cue(search, "搜索控制面板", true);
            dialog.Controls.Add(search);
            string[] tasks = { "控制面板主页", "设备管理器", "远程设置", "系统保护", "高级系统设置" };
            for (int i = 0; i < tasks.Length; i++)
            {
                // Every task after the first gets a glyph in front of it; rows are 26 pixels
                // apart, so task 1 has its glyph at y 82 and its text at y 79.
                if (i > 0) TextAt(dialog, "\uE7EF", 8, 56 + i * 26).Font = new Font("Segoe MDL2 Assets", 12f);
                TextAt(dialog, tasks[i], 29, 53 + i * 26).ForeColor = Color.FromArgb(0, 70, 140);
            }
            DisplayCaption(dialog, "另请参阅", 29, 419, false, 0, true);
            TextAt(dialog, "安全和维护", 29, 444).ForeColor = Color.FromArgb(0, 70, 140);
            Label heading = TextAt(dialog, "查看有关计算机的基础信息", 220, 58);
            heading.Font = new Font(Font.FontFamily, 12f);
            heading.ForeColor = Color.FromArgb(0, 78, 146);

            // Each section heading is followed by its rows at fixed positions under it; the values
            // are literal text.
            ClassicSystemSection(dialog, "Windows 版本", 99);
            DisplayCaption(dialog, "Windows 10 教育版", 237, 126);
            DisplayCaption(dialog, "© 2019 Microsoft Corporation。保留所有权利。", 237, 150);
            Panel logo = new Panel { Bounds = new Rectangle(789, 117, 320, 62) };
            logo.Paint += (sender, arguments) =>
            {
                Point[] shape = { new Point(0, 9), new Point(58, 1), new Point(58, 59), new Point(0, 51) };
                using (SolidBrush windows = new SolidBrush(WindowsBlue))
                    arguments.Graphics.FillPolygon(windows, shape);
                arguments.Graphics.FillRectangle(Brushes.White, 24, 0, 2, 60);
                arguments.Graphics.FillRectangle(Brushes.White, 0, 29, 58, 2);
                using (Font segoeUi = new Font("Segoe UI", 31f))
                    TextRenderer.DrawText(arguments.Graphics, "Windows 10", segoeUi, new Point(76, 4), WindowsBlue, TextFormatFlags.NoPadding);
            };
            dialog.Controls.Add(logo);

            ClassicSystemSection(dialog, "系统", 188);
            string[] leftLabels = { "处理器:", "已安装的内存(RAM):", "系统类型:", "笔和触控:" };
            string[] leftValues = { "Intel(R) Core(TM) i5-2300 CPU @ 2.8GHz   2.81 GHz", "4.00 GB", "64 位操作系统，基于 x64 的处理器", "没有可用于此显示器的笔或触控输入" };
            for (int i = 0; i < leftLabels.Length; i++)
            {
                DisplayCaption(dialog, leftLabels[i], 239, 218 + i * 25);
                DisplayCaption(dialog, leftValues[i], 376, 218 + i * 25);
            }

            ClassicSystemSection(dialog, "计算机名、域和工作组设置", 323);
            string[] computerLabels = { "计算机名:", "计算机全名:", "计算机描述:", "工作组:" };
            for (int i = 0; i < computerLabels.Length; i++) DisplayCaption(dialog, computerLabels[i], 239, 354 + i * 25);
            Label shortName = TextAt(dialog, SimulatedComputerName, 376, 354);
            Label fullName = TextAt(dialog, SimulatedComputerName, 376, 379);
            DisplayCaption(dialog, "WORKGROUP", 376, 429);
            // After RenameSimulatedComputer, which also receives the caller's aboutName label,
            // both name labels here are reset from SimulatedComputerName.
            Button change = DisplayLink(dialog, "更改设置", 984, 346, () => { RenameSimulatedComputer(aboutName); shortName.Text = fullName.Text = SimulatedComputerName; });
            change.Width = 95;
            dialog.ShowDialog(this);
        }
    }
}
