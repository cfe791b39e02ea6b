/*
 * Builds the pages of a settings-style window and the Mouse Properties tabs. ShowGroup either
 * hands a category to its own page or clears the view and rebuilds a left menu and a content
 * panel. Every menu click calls ShowGroup again, so the whole view is rebuilt on each navigation.
 * Simple pages bind a combo box to practiceSettings and save on every change through SaveSettings.
 * The mouse tab builders return closures that the caller runs later to collect or save their
 * values; SaveMousePropertyPreferences writes to a temp file first, then swaps it in.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System;

internal sealed partial class WindowsTaskWindow : Form
{
    /// <summary>
    /// A null selected means the first menu item. Navigation never edits controls in place: it
    /// calls ShowGroup again, and that call rebuilds the whole view.
    /// </summary>
    private void ShowGroup(Panel view, string category, string selected = null)
    {
        // These branches return before the view is cleared. "更新和安全" only goes to its own launcher
        // when question.environment is "security"; otherwise it falls through to the generic menu
        // below.
        if (category == "网络和 Internet")
        {
            ShowQualemexNetwork(view, false);
            return;
        }
        if (category == "系统")
        {
            ShowSystemSettings(view, selected, null, "返回锁屏界面");
            return;
        }
        if (category == "设备")
        {
            ShowDeviceSettings(view, selected, null, "返回声音");
            return;
        }
        if (category == "更新和安全" && question.environment == "security")
        {
            ShowQualemexUpdateLauncher(view, selected ?? "Windows 更新");
            return;
        }
        Clear(view);
        bool personalization = category == "个性化";
        var menu = new Panel { Dock = DockStyle.Left, Width = 234, BackColor = personalization ? Color.FromArgb(241, 245, 251) : Color.FromArgb(240, 240, 240) };
        var content = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        // Adding content first puts the menu at the back of the z-order, and WinForms docks that
        // first. So the Left menu takes its 234 px and the Fill panel gets the rest.
        view.Controls.Add(content); view.Controls.Add(menu);
        ButtonAt(menu, "‹  主页", new Rectangle(9, 9, 215, 34), menu.BackColor, SystemColors.ControlText, () => ShowHome(view));
        // For other categories the menu lists the first element of each section in
        // Pages[category]. If selected is null, that list must not be empty, or items[0] throws.
        string[] items = personalization ? new[] { "背景", "颜色", "锁屏界面", "主题", "字体", "开始", "任务栏" } : Pages[category].Select(section => section[0]).ToArray();
        string current = selected ?? items[0];
        // Only personalization has a search box, which is why its heading and rows start lower
        // (101 and 150 instead of 52 and 101).
        if (personalization) AddQualemexLauncherSearch(menu, new Rectangle(12, 53, 210, 31), items, item => { current = item; ShowGroup(view, category, item); });
        Heading(menu, category, 12, personalization ? 101 : 52);
        for (int index = 0; index < items.Length; index++)
        {
            string item = items[index];
            bool active = item == current;
            // Rows sit 42 px apart starting at 150 (personalization) or 101. Personalization item 2
            // lands at y = 234.
            Button button = ButtonAt(menu, item, new Rectangle(9, (personalization ? 150 : 101) + 42 * index, 215, 36), active ? Color.FromArgb(211, 228, 245) : menu.BackColor, personalization && active ? Color.FromArgb(0, 76, 153) : SystemColors.ControlText, () => { current = item; ShowGroup(view, category, item); });
            // This replaces ButtonAt's left padding of 9 with 15.
            if (personalization) button.Padding = new Padding(15, 0, 0, 0);
        }
        Heading(content, current, 24, 20);
        // position runs again on every resize to keep the link 20 px from the right edge. With a
        // client width of 800 and a link width of 180, Left becomes 600.
        if (category == "时间和语言" && current == "日期和时间")
        {
            var regionLink = QualemexSideLink(content, "日期、时间和区域格式设置", 100, 20);
            Action position = null;
            position = () => regionLink.Left = content.ClientSize.Width - regionLink.Width - 20;
            content.ClientSizeChanged += (_, _) => position();
            position();
            regionLink.LinkClicked += (_, _) => { current = "区域"; ShowGroup(view, category, current); };
        }
        if (category == "时间和语言" && current == "语言") AddLanguageTypingLink(content, 211, 24, () => { current = "区域"; ShowGroup(view, category, current); });
        if (personalization)
        {
            // Each personalization page below returns early. Only "任务栏" goes on to the shared
            // dispatch at the end.
            Action<string> navigate = item => { current = item; ShowGroup(view, category, item); };
            if (current == "背景")
            {
                ShowPracticeBackground(content, true, navigate);
                return;
            }
            if (current == "颜色")
            {
                ShowPracticeColors(content, true, navigate);
                return;
            }
            if (current == "锁屏界面")
            {
                // The lock-screen page opens the power-and-sleep system page, with a callback that
                // leads back to the lock-screen item.
                ShowNativeLockScreen(content, () => ShowSystemSettings(view, "电源和睡眠", () => navigate("锁屏界面"), "返回锁屏界面"));
                return;
            }
            if (current == "字体")
            {
                ShowPersonalizationFonts(content);
                return;
            }
            if (current == "主题")
            {
                // Single throws unless exactly one page has this title.
                ShowPersonalizationTheme(content, view, navigate, () => navigate("开始"), QualemexSettings.Pages("qualemex-wallpaper").Single(page => page.title == "桌面图标设置"));
                return;
            }
            if (current == "开始")
            {
                // The folder names come from the options of that page's first field.
                string[] startFolders = QualemexSettings.Pages("qualemex-wallpaper").Single(page => page.title == "选择在开始菜单上显示的文件夹").fields[0].options;
                ShowPersonalizationStart(content, () => ShowPersonalizationStartFolders(view, startFolders, () => navigate("开始"), () => ShowHome(view)));
                return;
            }
        }
        // ReferencePage returning true means it has filled the content, so nothing else is drawn.
        if (question.wz2026 && ReferencePage(content, category, current)) return;
        // Pages without a special case get the generic combo box from ShowPracticeSettings. First
        // throws if no section's title matches current.
        if (current == "任务栏") ShowTaskbar(content);
        else if (current == "Windows 安全中心") ShowSecurityOverview(content);
        else if (current == "区域")
        {
            ShowPracticeSettings(content, category, Pages[category].First(section => section[0] == current));
            Link(content, "更改数据格式", 210, () => ShowRegion(content));
        }
        else if (category == exerciseGroup && current == exercisePage) ShowExercise(content); else ShowPracticeSettings(content, category, Pages[category].First(section => section[0] == current));
    }
    /// <summary>
    /// section[0] is the page title and part of the storage key, section[1] is the label, and the
    /// rest are the options. For example, category "时间和语言" and title "区域" give the key "时间和语言/区域".
    /// </summary>
    private void ShowPracticeSettings(Panel content, string category, string[] section)
    {
        string key = category + "/" + section[0];
        TextAt(content, section[1], 24, 132);
        var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, AccessibleName = section[1], Bounds = new Rectangle(24, 160, 310, 30) };
        // If the stored value is no longer among the options, FindStringExact returns -1 and the
        // box shows no selection. The index is set before the handler is attached, so loading does
        // not trigger a save.
        box.Items.AddRange(section.Skip(2).ToArray()); box.SelectedIndex = practiceSettings.TryGetValue(key, out string value) ? box.FindStringExact(value) : 0;
        // Every change is written to disk at once. SaveSettings saves the values collection, not
        // this dictionary directly.
        box.SelectedIndexChanged += (_, _) => { practiceSettings[key] = box.SelectedItem?.ToString(); dirty = true; SaveSettings(); };
        content.Controls.Add(box);
    }
    private void SaveSettings()
    {
        // The data goes to a fixed .tmp name first, then replaces the real file, or is moved into
        // place if none exists yet. This way a failed write does not truncate the existing file.
        // It is written as UTF-8 without a BOM.
        string file = Path.Combine(workspace, "设置.json"), temp = file + ".tmp";
        File.WriteAllText(temp, json.Serialize(values), new UTF8Encoding(false)); if (File.Exists(file)) File.Replace(temp, file, null); else File.Move(temp, file);
        dirty = false;
    }
    /// <summary>
    /// Disposing a child removes it from its parent's collection, so index 0 keeps moving forward
    /// until the collection is empty. A foreach loop would fail here because the collection changes
    /// while it runs.
    /// </summary>
    private static void Clear(Control view) { while (view.Controls.Count > 0) view.Controls[0].Dispose(); }
    private static void Heading(Control parent, string text, int x, int y) => parent.Controls.Add(new Label { Text = text, Font = new Font("Microsoft YaHei UI", 20), AutoSize = true, Location = new Point(x, y) });
    private static Button ButtonAt(Control parent, string text, Rectangle bounds, Color background, Color foreground, Action action)
    {
        var button = new Button
        {
            Text = text, Bounds = bounds, Margin = new Padding(2), FlatStyle = FlatStyle.Flat,
            TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(9, 0, 0, 0),
            BackColor = background, ForeColor = foreground, UseVisualStyleBackColor = false
        };
        // A border is drawn only when the background is SystemColors.Control. Menu and colored
        // buttons stay borderless.
        button.FlatAppearance.BorderSize = background == SystemColors.Control ? 1 : 0;
        button.FlatAppearance.BorderColor = SystemColors.ControlDark;
        button.Click += (_, _) => action(); parent.Controls.Add(button);
        return button;
    }
    /// <summary>
    /// The returned closure writes the scheme and the shadow flag into a dictionary the caller
    /// supplies. Saving is left to the caller.
    /// </summary>
    private Action<Dictionary<string, string>> AddMousePointers(TabPage page)
    {
        var group = new GroupBox { Text = "方案(S)", Bounds = new Rectangle(13, 14, 314, 108) };
        var schemes = new QualemexDateComboBox(true, true) { AccessibleName = "指针方案", Bounds = new Rectangle(13, 32, 286, 24), CenterClassicList = true };
        schemes.Items.AddRange(new object[] { "(无)", "Windows 标准(大)(系统方案)", "Windows 标准(特大)(系统方案)", "Windows 反转(系统方案)", "Windows 反转(大)(系统方案)", "Windows 反转(特大)(系统方案)", "Windows 黑色(系统方案)", "Windows 黑色(大)(系统方案)", "Windows 黑色(特大)(系统方案)", "Windows 默认(系统方案)", "Windows 默认(大)(系统方案)", "Windows 默认(特大)(系统方案)", "放大(系统方案)" });
        schemes.SelectedItem = ReadQualemexSetting("mousePointerScheme") ?? "Windows 默认(系统方案)";
        // Assigning a stored name that is not in the list leaves SelectedIndex at -1. This line
        // falls back to the default scheme in that case.
        if (schemes.SelectedIndex < 0) schemes.SelectedItem = "Windows 默认(系统方案)";
        group.Controls.Add(schemes);
        group.Controls.Add(new PracticeMailbox.ClassicMailButton { Text = "另存为(V)...", Bounds = new Rectangle(98, 70, 95, 28) });
        group.Controls.Add(new PracticeMailbox.ClassicMailButton { Text = "删除(D)", Bounds = new Rectangle(202, 70, 97, 28), Enabled = false });
        var preview = new Panel { Bounds = new Rectangle(336, 20, 92, 108), BackColor = Color.White, BorderStyle = BorderStyle.Fixed3D };
        TextAt(page, "自定义(C):", 10, 140);
        var pointers = new ListBox { AccessibleName = "自定义指针", Bounds = new Rectangle(13, 162, 416, 225), DrawMode = DrawMode.OwnerDrawFixed, IntegralHeight = false, ItemHeight = 34, BorderStyle = BorderStyle.Fixed3D };
        string[] roles = { "正常选择", "帮助选择", "后台运行", "忙", "精确选择", "文本选择", "手写", "不可用", "垂直调整大小", "水平调整大小", "沿对角线调整大小 1", "沿对角线调整大小 2", "移动", "候选选择", "链接选择", "位置选择", "人员选择" };
        // This array matches roles by index (17 entries each). DrawItem and the preview both look
        // it up by row index.
        Cursor[] cursors = { Cursors.Arrow, Cursors.Help, Cursors.AppStarting, Cursors.WaitCursor, Cursors.Cross, Cursors.IBeam, Cursors.UpArrow, Cursors.No, Cursors.SizeNS, Cursors.SizeWE, Cursors.SizeNWSE, Cursors.SizeNESW, Cursors.SizeAll, Cursors.UpArrow, Cursors.Hand, Cursors.Cross, Cursors.Hand };
        pointers.Items.AddRange(roles);
        // A row narrower than 96 px is drawn in the compact layout with 22 px icons, otherwise 30
        // px. The cursor is drawn into a bitmap and then copied to the row. Outside the compact
        // layout, text ending in "<…>" shows only the bracketed part: "A<B>" gives "B".
        pointers.DrawItem += (_, e) => { if (e.Index < 0) return; string raw = pointers.Items[e.Index].ToString(); var rowBounds = e.Bounds; bool classic = rowBounds.Width < 96; int iconSize = classic ? 22 : 30; int y = rowBounds.Y + 2; using (var icon = new Bitmap(iconSize, iconSize)) { using (Graphics graphics = Graphics.FromImage(icon)) cursors[e.Index].Draw(graphics, new Rectangle(0, 0, iconSize, iconSize)); e.Graphics.DrawImage(icon, classic ? 7 : 4, y + (classic ? 2 : 1), iconSize, iconSize); } if (classic) { e.Graphics.DrawString(roles[e.Index], e.Font, Brushes.Black, 36, y + 3); } else { string label = raw.EndsWith(">") && raw.Contains("<") ? raw.Substring(raw.IndexOf("<") + 1, raw.Length - raw.IndexOf("<") - 2) : raw; e.Graphics.DrawString(label, e.Font, Brushes.Black, 42, y); } e.Graphics.DrawLine(Pens.LightGray, rowBounds.X, rowBounds.Bottom - 1, rowBounds.Right, rowBounds.Bottom - 1); };
        // Math.Max maps "no selection" (-1) to the first cursor.
        preview.Paint += (_, e) => cursors[Math.Max(0, pointers.SelectedIndex)].Draw(e.Graphics, new Rectangle(16, 18, 58, 58));
        pointers.SelectedIndexChanged += (_, _) => preview.Invalidate();
        // A scheme change rotates the base order by index × 12; the double modulo keeps the result
        // non-negative. For scheme 1 (offset 12), row 0 shows base[12] (SizeAll) and row 5 wraps
        // to base[0] (Arrow). Only changes made after the tab is built rotate the cursors; the
        // scheme loaded above keeps the base order.
        schemes.SelectedIndexChanged += (_, _) => { int offset = schemes.SelectedIndex * 12; for (int index = 0; index < cursors.Length; index++) cursors[index] = new[] { Cursors.Arrow, Cursors.Help, Cursors.AppStarting, Cursors.WaitCursor, Cursors.Cross, Cursors.IBeam, Cursors.UpArrow, Cursors.No, Cursors.SizeNS, Cursors.SizeWE, Cursors.SizeNWSE, Cursors.SizeNESW, Cursors.SizeAll, Cursors.UpArrow, Cursors.Hand, Cursors.Cross, Cursors.Hand }[((index + offset) % cursors.Length + cursors.Length) % cursors.Length]; preview.Invalidate(); };
        var shadow = new CheckBox { Text = "启用指针阴影(E)", AccessibleName = "启用指针阴影(E)", AutoSize = true, Location = new Point(13, 396), Checked = ReadQualemexSetting("mousePointerShadow") == "开" };
        var reset = new PracticeMailbox.ClassicMailButton { Text = "使用默认值(F)", Bounds = new Rectangle(233, 393, 96, 28) };
        // "(无)" is index 0, so the offset becomes 0 and the base cursor order returns.
        reset.Click += (_, _) => { schemes.SelectedItem = "(无)"; pointers.SelectedIndex = 0; shadow.Checked = false; preview.Invalidate(); };
        var browse = new PracticeMailbox.ClassicMailButton { Text = "浏览(B)...", Bounds = new Rectangle(337, 393, 96, 28) };
        page.Controls.AddRange(new Control[] { group, preview, pointers, shadow, reset, browse });
        // The shadow flag is stored as the text 开 or 关, which is the same text the checkbox
        // compares against when it loads.
        return preferences => { preferences["mousePointerScheme"] = schemes.SelectedItem.ToString(); preferences["mousePointerShadow"] = shadow.Checked ? "开" : "关"; };
    }
    /// <summary>
    /// A parsed value is clamped to the range, but a missing or unparsable one returns initial
    /// without clamping. With min 0, max 10, a stored "15" gives 10.
    /// </summary>
    private int MousePropertyValue(string key, int initial, int min, int max) { int value; return int.TryParse(ReadQualemexSetting(key), out value) ? Math.Max(min, Math.Min(max, value)) : initial; }
    private TrackBar AddMousePropertySlider(Control parent, string name, string key, Rectangle bounds, int min, int max, int initial)
    { var slider = new TrackBar { AccessibleName = name, Bounds = bounds, Minimum = min, Maximum = max, Value = MousePropertyValue(key, initial, min, max) }; parent.Controls.Add(slider); return slider; }
    private void AddMouseDoubleClickTest(GroupBox group, TrackBar speed)
    {
        // sample starts as null so the click lambda can refer to the button it is creating.
        // previous is -1 when no earlier click is recorded.
        var stopwatch = Stopwatch.StartNew(); long previous = -1; bool open = false; Button sample = null;
        sample = ButtonAt(group, "", new Rectangle(336, 40, 70, 86), Color.White, Color.Black, () =>
        {
            // The allowed gap between two clicks shrinks as the speed rises: 900 ms at speed 0,
            // 200 ms at speed 10.
            long now = stopwatch.ElapsedMilliseconds; int limit = 900 - speed.Value * 70;
            // The first click after a reset only records its time. A second click within the limit
            // toggles the folder.
            if (previous >= 0 && now - previous <= limit)
            {
                open = !open;
                sample.Text = null;
                sample.AccessibleDescription = open ? "文件夹已打开" : "文件夹已关闭";
                sample.Invalidate();
            }
            previous = now;
        });
        sample.AccessibleName = "双击测试文件夹";
        sample.AccessibleDescription = "文件夹已关闭";
        // Each paint uses a new DoubleClickTest that carries the current open state.
        sample.Paint += (_, e) => new DoubleClickTest { open = open, sample = sample }.PaintSample(sample, e);
        // Changing the speed forgets the last click, so a pair of clicks that spans a speed change
        // does not count.
        speed.ValueChanged += (_, _) => previous = -1;
    }
    /// <summary>
    /// Only OK copies the slider value back, so Cancel or closing the dialog returns the original
    /// delay. delay must lie in 0..5, or setting the TrackBar value throws.
    /// </summary>
    private int EditMouseClickLockDelay(Form owner, int delay)
    {
        using (Form dialog = EditorDialog("单击锁定设置", new Size(386, 175)))
        {
            TextAt(dialog, "调整按住鼠标按钮多久才会启用单击锁定。", 16, 19);
            TextAt(dialog, "短", 18, 69); TextAt(dialog, "长", 339, 69);
            var hold = new TrackBar { AccessibleName = "单击锁定按住时间", Bounds = new Rectangle(52, 62, 276, 42), Minimum = 0, Maximum = 5, Value = delay };
            dialog.Controls.Add(hold);
            AddDialogButtons(dialog, "确定", () => { delay = hold.Value; dialog.DialogResult = DialogResult.OK; }, "取消");
            dialog.ShowDialog(owner);
        }
        return delay;
    }
    private string MousePropertyPreferencesPath { get { return Path.Combine(workspace, "鼠标属性.json"); } }
    /// <summary>
    /// Stored pairs overwrite practiceSettings entries with the same keys. The listed read and
    /// parse exceptions are swallowed, so the existing settings stay as they are.
    /// </summary>
    private void LoadMousePropertyPreferences()
    {
        if (!File.Exists(MousePropertyPreferencesPath)) return;
        try { var stored = json.Deserialize<Dictionary<string, string>>(File.ReadAllText(MousePropertyPreferencesPath)); if (stored != null) foreach (var item in stored) practiceSettings[item.Key] = item.Value; }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        catch (ArgumentException) { }
        catch (InvalidOperationException) { }
    }
    private bool SaveMousePropertyPreferences(Form dialog, Dictionary<string, string> preferences)
    {
        string file = MousePropertyPreferencesPath;
        // Each save gets a unique temp name, so two saves never write to the same temp file.
        string temp = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            File.WriteAllText(temp, json.Serialize(preferences), new UTF8Encoding(false));
            // If an error is caught, a message is shown and false is returned without calling
            // SaveQualemexSettings. The finally block still removes a leftover temp file, whether
            // the save worked or failed.
            if (File.Exists(file)) File.Replace(temp, file, null); else File.Move(temp, file);
        }
        catch (IOException exception) { MessageBox.Show(dialog, exception.Message, "保存鼠标属性"); return false; }
        catch (UnauthorizedAccessException exception) { MessageBox.Show(dialog, exception.Message, "保存鼠标属性"); return false; }
        finally { try { File.Delete(temp); } catch (IOException) { } catch (UnauthorizedAccessException) { } }
        SaveQualemexSettings(preferences);
        return true;
    }
    /// <summary>
    /// Unlike the pointers tab, the returned action saves directly through SaveQualemexSettings
    /// instead of filling a caller's dictionary.
    /// </summary>
    private Action AddMouseWheel(TabPage page)
    {
        var vertical = new GroupBox { Text = "垂直滚动", Bounds = new Rectangle(13, 14, 415, 162) };
        TextAt(vertical, "滚动滑轮一个齿格到:", 32, 23);
        // Screen mode is chosen only when the stored text matches exactly; any other or missing
        // value selects line mode.
        bool screen = ReadQualemexSetting("wheel") == "一次一个屏幕";
        RadioButton byLines = new RadioButton { Text = "一次滚动下列行数(N):", Checked = !screen, AutoSize = true, Location = new Point(32, 61) };
        RadioButton byScreen = new RadioButton { Text = "一次滚动一个屏幕(O):", Checked = screen, AutoSize = true, Location = new Point(32, 126) };
        NumericUpDown lines = AddMouseScrollNumber(vertical, "每次滚动的行数", "lines", new Point(80, 85));
        // Both radio buttons sit in the same group, so they exclude each other. The count box is
        // enabled only while line mode is checked.
        lines.Enabled = byLines.Checked; byLines.CheckedChanged += (_, _) => lines.Enabled = byLines.Checked;
        vertical.Controls.AddRange(new Control[] { byLines, byScreen });
        var horizontal = new GroupBox { Text = "水平滚动", Bounds = new Rectangle(13, 185, 415, 162) };
        TextAt(horizontal, "鼠标滚轮可一次滚动显示以下数量的字符(T):", 28, 28);
        NumericUpDown characters = AddMouseScrollNumber(horizontal, "每次水平滚动的字符数", "mouseWheelCharacters", new Point(80, 84));
        page.Controls.AddRange(new Control[] { vertical, horizontal });
        return () =>
        {
            var preferences = new Dictionary<string, string>();
            // Line mode is always stored as the fixed text 一次多行, whatever the count; the count
            // itself goes under "lines".
            preferences["wheel"] = byLines.Checked ? "一次多行" : "一次一个屏幕"; preferences["lines"] = ((int)lines.Value).ToString(); preferences["mouseWheelCharacters"] = ((int)characters.Value).ToString();
            SaveQualemexSettings(preferences);
        };
    }
    private NumericUpDown AddMouseScrollNumber(Control parent, string name, string key, Point location)
    {
        // A missing or unparsable value becomes 3. The clamp to 1..100 is needed because
        // NumericUpDown throws on a value outside its range: a stored "0" becomes 1.
        int value; if (!int.TryParse(ReadQualemexSetting(key), out value)) value = 3;
        var number = new NumericUpDown { AccessibleName = name, AutoSize = false, Bounds = new Rectangle(location, new Size(86, 30)), Minimum = 1, Maximum = 100, Value = Math.Max(1, Math.Min(100, value)), TextAlign = HorizontalAlignment.Center };
        parent.Controls.Add(number);
        return number;
    }
    /// <summary>
    /// Recurses through every descendant. Empty theme strings turn off visual styles for tab
    /// controls, track bars and list views. The style is applied now if the handle already exists,
    /// and again whenever the handle is created later.
    /// </summary>
    private static void UseClassicMouseControls(Control parent)
    {
        foreach (Control child in parent.Controls)
        {
            var check = child as CheckBox;
            var radio = child as RadioButton;
            if (check != null) check.FlatStyle = FlatStyle.System;
            if (radio != null) radio.FlatStyle = FlatStyle.System;
            if (child is TabControl || child is TrackBar || child is ListView)
            {
                child.HandleCreated += (_, _) => SetWindowTheme(child.Handle, "", "");
                if (child.IsHandleCreated) SetWindowTheme(child.Handle, "", "");
            }
            UseClassicMouseControls(child);
        }
    }
    /// <summary>
    /// A fixed device list and fixed properties. The 属性 button has no click handler.
    /// </summary>
    private void AddMouseHardware(TabPage page)
    {
        TextAt(page, "设备(D):", 11, 11);
        var list = new ListView { AccessibleName = "鼠标设备", View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false, Bounds = new Rectangle(13, 34, 415, 109) };
        list.Columns.Add("名称", 269); list.Columns.Add("类型", 140);
        list.Items.Add(new ListViewItem(new[] { "PS/2 兼容鼠标", "鼠标和其他指针设备" }) { BackColor = SystemColors.ControlLight });
        var details = new GroupBox { Text = "设备属性", Bounds = new Rectangle(13, 163, 415, 282) };
        TextAt(details, "制造商:", 10, 25); TextAt(details, "Microsoft", 104, 25);
        TextAt(details, "位置:", 10, 55); TextAt(details, "插入的 PS/2 鼠标端口", 104, 55);
        TextAt(details, "设备状态:", 10, 85); TextAt(details, "这个设备运转正常。", 104, 85);
        details.Controls.Add(new PracticeMailbox.ClassicMailButton { Text = "属性(R)", Bounds = new Rectangle(297, 241, 103, 28) });
        page.Controls.AddRange(new Control[] { list, details });
    }
}
