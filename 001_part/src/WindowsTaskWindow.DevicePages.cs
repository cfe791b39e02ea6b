/*
 * Builds the device-settings pages (Bluetooth, mouse, typing, AutoPlay, advanced keyboard, printer
 * install) and the classic language-bar and mouse-properties dialogs on a WinForms form. Page
 * builders place controls by absolute pixel positions and delegate to small helpers such as
 * DeviceChoice, DeviceCheck and DeviceToggle. These helpers read a starting value through
 * ReadQualemexSetting and write every change straight back through SaveDeviceSetting, using the
 * strings "开" and "关" for on and off. The two dialogs instead collect their controls into helper
 * objects and only store them when the OK or Apply button built by AddDeviceDialogButtons calls
 * their save delegate.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;

sealed partial class WindowsTaskWindow : Form
{
    void ShowDeviceBluetooth(Panel page, Action printer, Action sound)
    {
        // The scroll height of 1055 leaves room below the device list for the metered-connection
        // checkbox at 940 and its note at 975.
        page.AutoScrollMinSize = new Size(0, 1055);
        DeviceAddButton(page, "添加蓝牙或其他设备", 88, 380);
        string[] headings = { "鼠标、键盘和笔", "音频", "其他设备" };
        // Each inner array lines up by index with the heading at the same position in headings.
        string[][] devices = {
            new[] { "USBKeyboard", "USB Receiver" },
            new[] { "麦克风(Realtek High Definition Audio)", "扬声器(Realtek High Definition Audio)" },
            new[] { "Intel(R) 82574L Gigabit Network Connection", "SAS Controller", "USB根集线器(USB 3.0)", "通用非即插即用监视器" }
        };
        // The list panel spans y 165 to 867, above the metered checkbox further down the page.
        Panel list = new Panel { Bounds = new Rectangle(20, 165, 380, 702), BackColor = Color.White };
        page.Controls.Add(list);
        // The page state object keeps references to the list panel, the data and both navigation
        // actions so it can fill the list.
        BluetoothPage bluetooth = new BluetoothPage { owner = this, page = page, list = list, headings = headings, devices = devices, printer = printer, sound = sound };
        // Render is stored as a delegate in the object's own render field, and is first invoked
        // only after the metered checkbox and note exist on the page.
        bluetooth.render = bluetooth.Render;
        // DeviceCheck adds its checkbox as the last child of page, so the last control is renamed
        // from field-metered to bluetooth-metered.
        DeviceCheck(page, "metered", "通过按流量计费的连接下载", 940, false); page.Controls[page.Controls.Count - 1].Name = "bluetooth-metered";
        // The same last-child lookup renames whatever control DevicePrinterNote added last.
        DevicePrinterNote(page, "为避免产生额外的费用，请始终关闭此功能。这样当你使用按流量计费的\r\nInternet 连接时，就不会为新设备下载相关的设备软件（驱动程序、信息和应用）。", 975); page.Controls[page.Controls.Count - 1].Name = "bluetooth-metered-note";
        bluetooth.render();
        // The third link, 显示设置, gets no click handler here.
        LinkLabel[] links = DeviceHelp(page, "设备和打印机", "声音设置", "显示设置");
        links[0].LinkClicked += delegate { printer(); };
        links[1].LinkClicked += delegate { sound(); };
    }

    void ShowDeviceMouse(Panel page, Action more)
    {
        ComboBox primary = DeviceChoice(page, "primary", "选择主按钮", 81, "左", "右");
        primary.AccessibleName = "鼠标主按钮";
        ComboBox wheel = DeviceChoice(page, "wheel", "滚动鼠标滚轮即可滚动", 169, "一次多行", "一次一个屏幕");
        TextAt(page, "设置每次要滚动的行数", 20, 257);
        DisplayStrengthSlider lines = new DisplayStrengthSlider(1) { Name = "field-lines", AccessibleName = "每次滚动的行数", Bounds = new Rectangle(19, 275, 200, 27), Value = MousePropertyValue("lines", 3, 1, 100) };
        Label value = TextAt(page, lines.Value.ToString(), 258, 277);
        value.Font = new Font(Font.FontFamily, 13f);
        // Each slider move is stored immediately and mirrored in the number label beside it.
        lines.ValueChanged += delegate { SaveDeviceSetting("lines", lines.Value.ToString()); value.Text = lines.Value.ToString(); };
        // The lines slider is usable only while the first wheel option, 一次多行, is selected. The
        // direct assignment below sets the starting state, because the handler runs only on later
        // changes.
        wheel.SelectedIndexChanged += delegate { lines.Enabled = wheel.SelectedIndex == 0; };
        lines.Enabled = wheel.SelectedIndex == 0;
        page.Controls.Add(lines);
        page.Controls.Add(value);
        DeviceToggle(page, "inactive", "当我悬停在非活动窗口上方时对其进行滚动", 308);
        LinkLabel[] links = DeviceHelp(page, "调整鼠标和光标大小", "其他鼠标选项");
        // DeviceHelp places its two links at y 107 and 147. The second link is disposed and
        // replaced by a button at the same y in the same panel, which runs more instead of
        // following a link.
        links[1].Dispose();
        DeviceLink((Panel)links[0].Parent, "其他鼠标选项", 147, more, 0).AccessibleName = "指针选项";
    }

    void ShowDeviceTyping(Panel page, Action keyboard)
    {
        // The scroll height of 870 keeps the lowest link and the help panel reachable.
        page.AutoScrollMinSize = new Size(0, 870);
        QualemexSideHeading(page, "AI 如何帮助你", 80);
        QualemexSideLink(page, "键入见解", 127, 20);
        QualemexSideHeading(page, "硬件键盘", 185);
        QualemexSideText(page, "某些语言中无法使用硬件键盘的文本建议", 216, true, 20);
        DeviceToggle(page, "suggest", "在我键入时显示文本建议", 256);
        DeviceToggle(page, "correct", "自动更正我键入的拼写错误", 321);
        QualemexSideHeading(page, "多语言文本建议", 407);
        DeviceToggle(page, "multiSuggest", "根据识别到的你键入所使用的语言显示文本建议", 451);
        QualemexSideHeading(page, "更多键盘设置", 562);
        QualemexSideLink(page, "使键盘焦点显示更清晰", 607, 20);
        DeviceLink(page, "高级键盘设置", 644, keyboard);
        QualemexSideLink(page, "建议和自动更正", 686, 20);
        DeviceHelp(page);
    }

    void ShowDeviceAutoPlay(Panel page)
    {
        // The AutoPlay master switch is stored under autoPlay like any other DeviceToggle.
        DeviceToggle(page, "autoPlay", "在所有媒体和设备上使用自动播放", 78);
        QualemexSideHeading(page, "选择自动播放默认设置", 166);
        DeviceAutoPlayChoice(page, "removable", "可移动驱动器", 211, "不执行操作", "打开文件夹以查看文件", "每次都询问", "配置存储设置（设置）");
        DeviceAutoPlayChoice(page, "memoryCard", "内存卡", 301, "导入照片和视频", "播放(Windows Media Player)", "不执行操作", "打开文件夹以查看文件", "每次都询问");
        DeviceHelp(page, "默认应用设置");
    }

    /// <summary>
    /// Builds a wider DeviceChoice whose list shows longer captions than the strings it holds.
    /// </summary>
    void DeviceAutoPlayChoice(Panel page, string key, string label, int y, params string[] options)
    {
        ComboBox choice = DeviceChoice(page, key, label, y, options);
        choice.Width = 344; choice.FormattingEnabled = true;
        // Only the displayed text changes: items stay as the short strings, so the saved
        // SelectedItem and the Array.IndexOf lookup in DeviceChoice still match the options. For
        // example, 导入照片和视频 shows as 导入照片和视频(照片) but is stored without the suffix.
        choice.Format += delegate(object sender, ListControlConvertEventArgs e) {
            string text = e.ListItem as string;
            if (text == "打开文件夹以查看文件") e.Value = "打开文件夹以查看文件(文件资源管理器)";
            else if (text == "导入照片和视频") e.Value = "导入照片和视频(照片)";
            else if (text == "配置存储设置（设置）") e.Value = "配置存储设置(设置)";
        };
    }

    /// <summary>
    /// Replaces the page content with a sub-page that has a back button, a home icon, and its own
    /// heading.
    /// </summary>
    void ShowDeviceKeyboard(Panel page, Action back)
    {
        Clear(page);
        AddQualemexSettingsBack(page, "返回输入", back);
        Panel home = new Panel { Bounds = new Rectangle(14, 57, 32, 32) };
        home.Paint += new HomeIcon { home = home, owner = this }.Paint;
        page.Controls.Add(home);
        DeviceHeading(page, "高级键盘设置", 56, 54);
        QualemexSideHeading(page, "替代默认输入法", 119);
        DeviceChoice(page, "defaultInput", "如果你想使用与语言列表中最靠前的输入法不同的输入法，请在此处选择", 163, "使用语言列表(推荐)", "中文(简体，中国) - 微软拼音", "中文(简体，中国) - 微软五笔");
        QualemexSideHeading(page, "切换输入法", 263);
        DeviceCheck(page, "differentIme", "允许我为每个应用窗口使用不同的输入法", 307, true);
        DeviceCheck(page, "languageBar", "使用桌面语言栏(如果可用)", 363, true);
        // Both entry points open the same dialog. This one opens it on the language-bar tab, and
        // the hotkey link opens it on the advanced-key tab.
        DeviceLink(page, "语言栏选项", 425, delegate { ShowDeviceLanguageBar(false); });
        QualemexSideLink(page, "输入语言热键", 461, 20).LinkClicked += delegate { ShowDeviceLanguageBar(true); };
        QualemexSideHeading(page, "表情符号面板", 518);
        DeviceCheck(page, "keepEmoji", "输入表情符号后请勿自动关闭面板", 563, true);
        DeviceHelp(page);
        // The help panel is taken as the last Panel child of page, which DeviceHelp has just
        // added, and is moved to the top right.
        Panel helpPanel = page.Controls.OfType<Panel>().Last(); helpPanel.Left = 1067; helpPanel.Top = 39;
    }

    void ShowDeviceLanguageBar(bool advanced)
    {
        // The dialog is disposed in finally whether ShowDialog returns normally or throws.
        Form dialog = EditorDialog("文本服务和输入语言", new Size(485, 590));
        try
        {
            TabControl tabs = new TabControl { Bounds = new Rectangle(10, 15, 465, 528) };
            TabPage bar = new TabPage("语言栏"), keys = new TabPage("高级键设置");
            tabs.TabPages.AddRange(new[] { bar, keys });
            dialog.Controls.Add(tabs);
            GroupBox barBox = new GroupBox { Text = "语言栏", Bounds = new Rectangle(10, 11, 433, 127) };
            bar.Controls.Add(barBox);
            RadioButton[] positions = new[] { "悬浮于桌面上(F)", "停靠于任务栏(D)", "隐藏(H)" }.Select(delegate(string text, int index) { RadioButton radio = new RadioButton { Name = "positionRadio-" + text, Text = text, AccessibleName = text, Location = new Point(15, 22 + index * 32), Size = new Size(85, 30) }; barBox.Controls.Add(radio); return radio; }).ToArray();
            // FindIndex returns -1 when the stored position matches no radio text, and Math.Max
            // turns that into index 0, the floating option. With nothing stored, 停靠于任务栏(D) is
            // passed as the fallback and selected.
            positions[Math.Max(0, Array.FindIndex(positions, delegate(RadioButton r) { return r.Text == Setting("printer", "语言栏位置", "停靠于任务栏(D)"); }))].Checked = true;
            // Unless stored, every option starts checked except the text-label option.
            CheckBox[] checks = new[] { "非活动时，以透明状态显示语言栏", "在任务栏中显示其他语言栏图标", "在语言栏上显示文本标签" }.Select(delegate(string text, int index) { CheckBox check = new CheckBox { Name = "bandCheck-" + text, Text = text, AccessibleName = text, Checked = Setting("printer", text, text != "在语言栏上显示文本标签" ? "开" : "关") == "开", Bounds = new Rectangle(150, 25 + index * 30, 270, 24) }; barBox.Controls.Add(check); return check; }).ToArray();
            GroupBox capsGroup = new GroupBox { Text = "要关闭 Caps Lock", Bounds = new Rectangle(10, 11, 433, 55) };
            // The CAPS LOCK radio starts checked, and Array.IndexOf places the two radios at x 15
            // and 235.
            foreach (string text in new[] { "按 CAPS LOCK 键(L)", "按 SHIFT 键(F)" }) capsGroup.Controls.Add(new RadioButton { Text = text, Checked = text.StartsWith("按 CAPS"), AutoSize = true, Location = new Point(15 + Array.IndexOf(new[] { "按 CAPS LOCK 键(L)", "按 SHIFT 键(F)" }, text) * 220, 23) });
            keys.Controls.Add(capsGroup);
            GroupBox hotkeys = new GroupBox { Text = "输入语言的热键", Bounds = new Rectangle(10, 77, 433, 426) };
            ListView list = new ListView { View = View.Details, FullRowSelect = true, Bounds = new Rectangle(12, 23, 408, 348) };
            list.Columns.Add("操作", 272); list.Columns.Add("按键顺序(K)", 126);
            // The hotkey rows are fixed text, with no stored settings behind them.
            foreach (string[] row in new[] { new[] { "在输入语言之间", "Ctrl+Shift" }, new[] { "切换到 中文(简体，中国) - 微软拼音", "(无)" }, new[] { "切换到 中文(简体，中国) - 微软五笔", "(无)" }, new[] { "中文(简体)输入法 - 输入法/非输入法切换", "Ctrl+空格" } }) list.Items.Add(new ListViewItem(row));
            hotkeys.Controls.Add(list);
            keys.Controls.Add(hotkeys);
            tabs.SelectedTab = advanced ? keys : bar;
            // PrinterOptions receives only the language-bar tab, its group box, the position
            // radios and the checkboxes. The Caps Lock radios and hotkey list are not passed to
            // the save delegate.
            AddDeviceDialogButtons(dialog, new PrinterOptions { tab = bar, bar = barBox, positions = positions, checks = checks, owner = this }.Save);
            dialog.ShowDialog(this);
        }
        finally { if (dialog != null) dialog.Dispose(); }
    }

    void ShowDeviceMouseProperties(string initialTab = null)
    {
        // Preferences are loaded before any control below reads its starting value.
        LoadMousePropertyPreferences();
        Form form = EditorDialog("鼠标 属性", new Size(460, 548));
        try
        {
            form.BackColor = Color.FromArgb(239, 239, 239);
            TabControl tabs = new TabControl { Bounds = new Rectangle(7, 12, 446, 486) };
            TabPage buttons = new TabPage("鼠标键"), pointers = new TabPage("指针"), pointerOptions = new TabPage("指针选项"), wheel = new TabPage("滑轮"), hardware = new TabPage("硬件");
            tabs.TabPages.AddRange(new[] { buttons, pointers, pointerOptions, wheel, hardware });
            // Only 指针 selects a tab. null or any other value leaves the first tab, 鼠标键, selected.
            if (initialTab == "指针") tabs.SelectedTab = pointers;
            // With UseVisualStyleBackColor left true, a TabPage paints its visual-style background
            // and ignores BackColor.
            foreach (TabPage page in tabs.TabPages) { page.UseVisualStyleBackColor = false; page.BackColor = form.BackColor; }
            form.Controls.Add(tabs);
            GroupBox buttonBox = new GroupBox { Text = "鼠标键配置", Bounds = new Rectangle(13, 12, 415, 145) };
            // The box is checked only when the stored primary button is 右, the same value the
            // settings-page combo stores.
            CheckBox primary = new CheckBox { Text = "切换主要和次要的按钮(S)", Bounds = new Rectangle(13, 20, 350, 25), Checked = ReadMousePrimaryButton() == "右", AccessibleName = "切换主要和次要的按钮" };
            buttonBox.Controls.Add(primary);
            buttons.Controls.Add(buttonBox);
            TextAt(buttonBox, "选择此复选框将右键设成如选择和拖放等主要\r\n性能使用。", 13, 55);
            // The illustration subscribes to the checkbox so it repaints whenever the button swap
            // is toggled.
            AddDeviceMouseIllustration(buttonBox, 50, new Rectangle(322, 34, 61, 88), primary);
            GroupBox speedBox = new GroupBox { Text = "双击速度", Bounds = new Rectangle(13, 163, 415, 133) };
            TextAt(speedBox, "双击文件夹以检测你的设置。如果文件夹没有打开或关\r\n闭，请用慢一点的速度试一次。", 12, 19);
            TextAt(speedBox, "速度(D):    慢", 12, 80);
            TrackBar speed = AddMousePropertySlider(speedBox, "双击速度", "mouseDoubleClickSpeed", new Rectangle(105, 69, 149, 38), 0, 10, 6);
            TextAt(speedBox, "快", 265, 80);
            buttons.Controls.Add(speedBox);
            AddMouseDoubleClickTest(speedBox, speed);

            GroupBox lockBox = new GroupBox { Text = "单击锁定", Bounds = new Rectangle(13, 304, 415, 134) };
            CheckBox clickLock = DeviceMouseCheck(lockBox, "mouseClickLock", "启用单击锁定(T)", 20);
            clickLock.Left = 13; clickLock.Width = 220;
            // The click-lock delay is read once into the MouseProperties object, and the dialog
            // reference in dialogScope is kept for its handlers.
            MouseProperties mouse = new MouseProperties { owner = this, dialogScope = new MouseDialogScope { dialog = form }, clickLockDelay = MousePropertyValue("mouseClickLockDelay", 2, 0, 5) };
            PracticeMailbox.ClassicMailButton lockSettings = new PracticeMailbox.ClassicMailButton { Text = "设置(E)...", AccessibleName = "单击锁定设置", Enabled = clickLock.Checked, Bounds = new Rectangle(290, 19, 110, 28) };
            // The settings button follows the click-lock checkbox, both at start and on each
            // toggle.
            clickLock.CheckedChanged += delegate { lockSettings.Enabled = clickLock.Checked; };
            // The new delay lives only in the MouseProperties until the dialog is applied.
            lockSettings.Click += mouse.EditClickLock;
            lockBox.Controls.Add(lockSettings);
            DisplayCaption(lockBox, "使你可以不用一直按着鼠标按钮就可以突出显示或拖拽。单击鼠标以进入锁定状态，再次单击鼠标可解除锁定。", 5, 54, false, 390, false);
            buttons.Controls.Add(lockBox);

            GroupBox movementBox = new GroupBox { Text = "移动", Bounds = new Rectangle(13, 13, 415, 127) };
            TextAt(movementBox, "选择指针移动速度(C):", 29, 23);
            // A missing or non-numeric pointerSpeed falls back to 10. The clamp keeps the track
            // value in 1..20, so a stored 35 shows as 20 and 0 shows as 1.
            int pointerSpeed; if (!int.TryParse(ReadQualemexSetting("pointerSpeed"), out pointerSpeed)) pointerSpeed = 10;
            TrackBar pointerSpeedTrack = new TrackBar { AccessibleName = "指针移动速度", Bounds = new Rectangle(74, 47, 180, 42), Minimum = 1, Maximum = 20, TickFrequency = 2, Value = Math.Max(1, Math.Min(20, pointerSpeed)) };
            TextAt(movementBox, "慢", 36, 56); TextAt(movementBox, "快", 256, 56);
            movementBox.Controls.Add(pointerSpeedTrack); CheckBox precision = DeviceMouseCheck(movementBox, "mousePointerPrecision", "提高指针精确度(E)", 92); GroupBox snapBox = new GroupBox { Text = "贴靠", Bounds = new Rectangle(13, 148, 415, 76) };
            CheckBox snap = DeviceMouseCheck(snapBox, "snapTo", "自动将指针移到对话框的默认按钮(U)", 22); GroupBox visibilityBox = new GroupBox { Text = "可见性", Bounds = new Rectangle(13, 233, 415, 203) };
            CheckBox trail = DeviceMouseCheck(visibilityBox, "trail", "显示指针轨迹(D)", 27); TrackBar trailLength = AddMousePropertySlider(visibilityBox, "指针轨迹长度", "mousePointerTrailLength", new Rectangle(67, 57, 167, 36), 0, 8, 8);
            // The trail-length slider is enabled only while pointer trails are on, both at start
            // and on later toggles.
            TextAt(visibilityBox, "短", 29, 62); TextAt(visibilityBox, "长", 240, 62); trailLength.Enabled = trail.Checked; trail.CheckedChanged += delegate { trailLength.Enabled = trail.Checked; };
            CheckBox typing = DeviceMouseCheck(visibilityBox, "typingHide", "在打字时隐藏指针(H)", 102); CheckBox pointerLocation = DeviceMouseCheck(visibilityBox, "pointerLocation", "当按 CTRL 键时显示指针的位置(S)", 154);
            pointerOptions.Controls.AddRange(new Control[] { movementBox, snapBox, visibilityBox });
            // The pointer and wheel tab builders return delegates that MouseProperties keeps for
            // reading or saving those tabs when applied.
            mouse.readPointers = AddMousePointers(pointers); mouse.saveWheel = AddMouseWheel(wheel); AddMouseHardware(hardware);
            // Runs after every tab has been populated.
            UseClassicMouseControls(tabs);
            // The Apply button can run this more than once per dialog.
            mouse.primary = primary; mouse.doubleClick = speed; mouse.clickLock = clickLock; mouse.lockSettings = lockSettings; mouse.pointerSpeed = pointerSpeedTrack; mouse.precision = precision; mouse.snapTo = snap; mouse.trail = trail; mouse.trailLength = trailLength; mouse.typing = typing; mouse.pointerLocation = pointerLocation;
            AddDeviceDialogButtons(form, mouse.Apply);
            form.ShowDialog(this);
        }
        finally { if (form != null) form.Dispose(); }
    }

    /// <summary>
    /// The box starts checked when the stored value is 开. No change handler is attached, so
    /// toggling stores nothing by itself. The boxes are handed to MouseProperties, whose Apply is
    /// wired to the dialog buttons.
    /// </summary>
    CheckBox DeviceMouseCheck(Control parent, string key, string caption, int y)
    {
        CheckBox box = new CheckBox { Name = "field-" + key, Text = caption, Bounds = new Rectangle(29, y, 375, 25), Checked = ReadQualemexSetting(key) == "开" };
        parent.Controls.Add(box); return box;
    }

    static void AddDeviceMouseIllustration(Control parent, int symbol, Rectangle bounds, CheckBox primary)
    {
        Panel picture = new Panel { Bounds = bounds };
        MousePicture mouse = new MousePicture { picture = picture, symbol = symbol, primary = primary };
        picture.Paint += mouse.Paint;
        primary.CheckedChanged += mouse.Redraw;
        parent.Controls.Add(picture);
    }

    /// <summary>
    /// Lays out OK, Cancel and Apply from the bottom-right of the client area: 281 is three
    /// 85-pixel buttons, two 7-pixel gaps and a 12-pixel margin. With a client width of 470, OK
    /// spans 189–274, Cancel 281–366 and Apply 373–458.
    /// </summary>
    static void AddDeviceDialogButtons(Form dialog, Func<bool> apply)
    {
        PracticeMailbox.ClassicMailButton ok = new PracticeMailbox.ClassicMailButton { Text = "确定", Bounds = new Rectangle(dialog.ClientSize.Width - 281, dialog.ClientSize.Height - 36, 85, 28) };
        PracticeMailbox.ClassicMailButton cancel = new PracticeMailbox.ClassicMailButton { Text = "取消", Bounds = new Rectangle(ok.Right + 7, ok.Top, 85, 28), DialogResult = DialogResult.Cancel };
        PracticeMailbox.ClassicMailButton applyButton = new PracticeMailbox.ClassicMailButton { Text = "应用(A)", Bounds = new Rectangle(cancel.Right + 7, ok.Top, 85, 28) };
        // OK closes only when apply returns true, so a failed save keeps the dialog open. Cancel
        // closes through its DialogResult without calling apply.
        ok.Click += delegate { if (!apply()) return; dialog.DialogResult = DialogResult.OK; dialog.Close(); };
        applyButton.Click += delegate { if (!apply()) return; };
        dialog.AcceptButton = ok; dialog.CancelButton = cancel; dialog.Controls.AddRange(new Control[] { ok, cancel, applyButton });
    }

    ComboBox DeviceChoice(Panel page, string key, string caption, int y, params string[] options)
    {
        TextAt(page, caption, 20, y);
        // The combo sits 24 pixels below its caption and is 133 wide. For defaultInput, whose
        // caption is longer, it sits 29 below and is 448 wide.
        QualemexDateComboBox choice = new QualemexDateComboBox(true, false) { Name = "field-" + key, AccessibleName = caption, Bounds = new Rectangle(19, y + (key == "defaultInput" ? 29 : 24), key == "defaultInput" ? 448 : 133, 32) };
        choice.SelectionColor = Color.FromArgb(168, 215, 245); choice.Items.AddRange(options);
        string value = key == "primary" ? ReadMousePrimaryButton() : ReadQualemexSetting(key);
        // For memoryCard, a missing value is treated as 不执行操作, which is the third option in its
        // list.
        if (value == null && key == "memoryCard") value = "不执行操作";
        // A stored value that is missing or not among the options gives IndexOf -1, which becomes
        // index 0. The index is set before the handler is attached, so the starting selection is
        // not written back.
        choice.SelectedIndex = Math.Max(0, Array.IndexOf(options, value));
        choice.SelectedIndexChanged += delegate { if (key == "primary") SaveDeviceSetting(key, choice.SelectedItem as string); else SaveDeviceSetting(key, choice.SelectedItem as string); };
        page.Controls.Add(choice);
        return choice;
    }

    void DeviceCheck(Panel page, string key, string caption, int y, bool accessible)
    {
        // accessible decides whether the caption is also used as the AccessibleName.
        CheckBox box = new CheckBox { Name = "field-" + key, Text = caption, AccessibleName = accessible ? caption : null, Checked = ReadQualemexSetting(key) == "开", Bounds = new Rectangle(20, y, 475, 32) };
        StyleDeviceCheckbox(box);
        box.CheckedChanged += delegate { SaveDeviceSetting(key, box.Checked ? "开" : "关"); };
        page.Controls.Add(box);
    }

    /// <summary>
    /// Turns a checkbox into a flat, borderless button-style control. ShowInstallPrinter also
    /// applies it to the checkbox returned by PreferenceCheck.
    /// </summary>
    static void StyleDeviceCheckbox(CheckBox box)
    {
        box.Appearance = Appearance.Button; box.FlatStyle = FlatStyle.Flat; box.FlatAppearance.BorderSize = 0;
        // The flat button face is painted over with CheckBoxPainter so it shows the checked
        // state.
        box.Paint += new CheckBoxPainter { box = box }.Paint;
    }

    void DeviceToggle(Panel page, string key, string caption, int y)
    {
        // The caption goes at y and the toggle 24 pixels below it. Each flip is stored as 开 or 关.
        TextAt(page, caption, 20, y);
        NetworkToggle toggle = new NetworkToggle { Name = "field-" + key, AccessibleName = caption, Bounds = new Rectangle(20, y + 24, 88, 28), BackColor = Color.White, Checked = ReadQualemexSetting(key) == "开" };
        toggle.CheckedChanged += delegate { SaveDeviceSetting(key, toggle.Checked ? "开" : "关"); };
        page.Controls.Add(toggle);
    }

    string ReadMousePrimaryButton()
    {
        string value = ReadQualemexSetting("primary");
        // Outside the qualemex-devices environment, a missing value falls back to the practice
        // setting "设备/鼠标", which SaveDeviceSetting keeps in step.
        if (value == null && question.environment != "qualemex-devices") practiceSettings.TryGetValue("设备/鼠标", out value);
        // The result can still be null when neither store holds a value. DeviceChoice then falls
        // back to the first option.
        return value;
    }

    /// <summary>
    /// Every device setting is stored through SaveQualemexSettings as a single key.
    /// </summary>
    void SaveDeviceSetting(string key, string value)
    {
        // In the qualemex-devices environment only the qualemex store is written.
        if (key == "primary" && question.environment != "qualemex-devices") practiceSettings["设备/鼠标"] = value;
        SaveQualemexSettings(new Dictionary<string, string> { { key, value } });
    }

    /// <summary>
    /// Returns one link per requested text, in order, at y 107 + 40·index in the right panel. The
    /// 相关设置 heading is added only when there is at least one link.
    /// </summary>
    LinkLabel[] DeviceHelp(Panel page, params string[] links)
    {
        Panel right = QualemexSettingsRightPanel(page); right.Left -= 4; right.Height = 425;
        LinkLabel[] labels = links.Select(delegate(string text, int index) {
            return QualemexSideLink(right, text, 107 + index * 40, 0);
        }).ToArray();
        if (links.Length > 0) TextAt(right, "相关设置", 0, 83);
        // The help block moves down with the link count: 79 with no links, 212 with one or two,
        // and 252 with three. Its end is 95 or 94 pixels lower.
        int helpY = links.Length == 0 ? 79 : links.Length == 3 ? 252 : 212;
        AddQualemexSettingsHelp(right, helpY, helpY + (links.Length == 0 ? 95 : 94));
        return labels;
    }

    Button DeviceLink(Panel page, string text, int y, Action click, int x = 20)
    {
        // The button is raised 5 pixels so its text lines up with side links placed at the same y.
        Button link = ButtonAt(page, text, new Rectangle(x, y - 5, 215, 29), Color.White, WindowsBlue, click);
        link.Padding = Padding.Empty;
        return link;
    }

    void DeviceHeading(Panel page, string title, int x, int y)
    {
        Label heading = TextAt(page, title, x, y);
        heading.Font = new Font(Font.FontFamily, 21.5f);
    }

    /// <summary>
    /// True when the question's first step is labelled 纸张. That case adds the handout printer row
    /// on the install page.
    /// </summary>
    bool IsPreferencesQuestion { get { return question.steps[0].label == "纸张"; } }
    void ShowInstallPrinter(Panel panel, Action refresh)
    {
        // The wizard launcher carries refresh so the page can be rebuilt after a printer is added.
        ShowDevicePrinterHeader(panel, new PrinterWizardLauncher { owner = this, refresh = refresh }.Open);
        // The environment decides the checkbox: qualemex-devices stores it under autoPrinter,
        // wz2026 uses the printer section, and other questions show none.
        if (question.environment == "qualemex-devices") DeviceCheck(panel, "autoPrinter", "让 Windows 管理默认打印机", 404, true);
        else if (question.wz2026) StyleDeviceCheckbox(PreferenceCheck(panel, "printer", "让 Windows 管理我的默认打印机", "让 Windows 管理默认打印机", 404));
        // The qualemex driver setting wins over the printer section. An empty result means no
        // installed printer row.
        string current = (ReadQualemexSetting("driver") ?? Setting("printer", "打印机型号", ""));
        // Printer rows start at y 256. When the handout row is shown, the installed printer moves
        // down 58 pixels to 314.
        int y = 256;
        if (IsPreferencesQuestion) { PrinterRow(panel, HandoutPrinter, y, refresh); y += 58; }
        // The row name prefers printerName, then the printer section's 打印机名称, and finally the
        // model string itself.
        if (current.Length > 0) PrinterRow(panel, ReadQualemexSetting("printerName") ?? Setting("printer", "打印机名称", current), y, refresh);
    }
}
