/*
 * Builds the Windows-style System settings screens, with the Display page, its subpages and the
 * night-light page, plus the dial-up connection wizard dialog and a connection card. Display
 * controls read their starting value through DisplayValue, which prefers a saved setting and then
 * an answer already recorded for the question. User changes go back through SaveDisplayValue,
 * which stores the setting and, for the four resolution-question keys, also calls Record with the
 * text the question expects. Navigation swaps panels in place: pages replace the content panel,
 * and subpages clear the whole view and get a back action that rebuilds it.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;

internal sealed partial class WindowsTaskWindow : Form
{
    void ShowSystemSettings(Panel view, string? selected = null, Action? back = null, string backName = "返回锁屏界面")
    {
        // Imported questions name the two scroll panels differently, leave out the practice pages
        // and go back to the launcher.
        var imported = question.environment == "qualemex-system";
        var definitions = QualemexSettings.Pages("qualemex-system").ToDictionary(p => p.title);
        var pageTitles = new[] { "显示", "声音", "通知和操作", "专注助手", "电源和睡眠", "存储", "平板模式", "多任务处理", "投影到此电脑", "体验共享", "剪贴板", "远程桌面", "关于" };
        var icons = new[] { "\uE7F4", "\uE767", "\uE8BD", "\uE708", "\uE7E8", "\uEDA2", "\uE70A", "\uE7C4", "\uEBC6", "\uE902", "\uE77F", "\uE8AF", "\uE946" };
        // The view is cleared before anything is added. The fill panel is added before the docked
        // side panel because WinForms docks the last-added control first, so the fill panel takes
        // only the space that is left.
        Clear(view);
        var left = new Panel { Dock = DockStyle.Left, Width = 324, BackColor = Color.FromArgb(230, 230, 230) };
        var header = new Panel { Dock = DockStyle.Top, Height = 201, BackColor = left.BackColor };
        var navigation = new QualemexScrollPanel { Dock = DockStyle.Fill, BackColor = left.BackColor, Name = imported ? "qualemex-settings-navigation" : "system-navigation" };
        left.Controls.Add(navigation);
        left.Controls.Add(header);
        var content = new QualemexScrollPanel { Dock = DockStyle.Fill, Name = imported ? "qualemex-settings-content" : "system-content", BackColor = Color.White };
        view.Controls.Add(content);
        view.Controls.Add(left);
        var settings = new SystemSettingsView { imported = imported, definitions = definitions, navigation = navigation, content = content, window = this, view = view, back = back };
        // With no back action the header row and the Home row return through the settings view. A
        // caller-supplied back action replaces both and names the header button with backName.
        Action goBack = () => { if (back == null) settings.GoBack(); else back(); };
        AddQualemexSettingsBack(header, back == null ? "返回设置" : backName, back ?? goBack);
        QualemexLauncherRow(header, "主页", null, "\uE80F", new Rectangle(0, 49, 322, 43), header.BackColor, Color.Black, goBack, 39);
        TextAt(header, "系统", 15, 156).Font = new Font(Font, FontStyle.Bold);
        var searchBox = new Panel { Bounds = new Rectangle(16, 103, 291, 32), BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
        var search = new TextBox { AccessibleName = "查找设置", BorderStyle = BorderStyle.None, Bounds = new Rectangle(7, 7, 251, 22) };
        // The cue banner is set once the TextBox has a window handle, which is why it runs from
        // HandleCreated and not straight away.
        search.HandleCreated += (_, _) => PracticeMailbox.Cue(search, "查找设置", true);
        // Enter is swallowed so the single-line box gets no key press from it; search runs through
        // the settings view, not through Enter.
        search.KeyDown += (_, e) => { if (e.KeyCode == Keys.Return) e.SuppressKeyPress = true; };
        searchBox.Controls.Add(search);
        searchBox.Controls.Add(new Label { Text = "\uE721", Font = new Font("Segoe MDL2 Assets", 10f), ForeColor = Color.Gray, Bounds = new Rectangle(263, 6, 23, 22) });
        header.Controls.Add(searchBox);
        var buttons = new List<Button>();
        // Each page is built by SystemSettingsView, which reopens pages through open.
        Action<string, string?> open = settings.ShowPage;
        settings.search = search; settings.buttons = buttons; settings.open = settings.ShowPage;
        // pageTitles and icons are parallel arrays of thirteen entries, so icons[index] belongs to
        // pageTitles[index]. Each row is 48 pixels tall, which puts the last page, "关于", at y 576.
        for (var index = 0; index < pageTitles.Length; index++)
        {
            // pageTitle is declared inside the loop, so each click lambda captures its own title.
            // Capturing index would give every lambda the shared loop variable's final value.
            var pageTitle = pageTitles[index];
            var button = QualemexLauncherRow(navigation, pageTitle, null, icons[index], new Rectangle(0, index * 48, 306, 48), navigation.BackColor, Color.Black, () => open(pageTitle, null), -1);
            button.Tag = pageTitle;
            if (pageTitle == "平板模式") button.AccessibleName = "平板电脑";
            buttons.Add(button);
        }
        // Rows are stretched to the navigation panel's client width whenever it resizes, keeping
        // their 48-pixel spacing.
        navigation.Resize += (_, _) => { for (var i = 0; i < buttons.Count; i++) buttons[i].Bounds = new Rectangle(0, i * 48, navigation.ClientSize.Width, 48); };
        // With no selected page, the display page opens first.
        open(selected ?? "显示", null);
    }

    string DisplayValue(string key, string initial)
    {
        var value = ReadQualemexSetting(key);
        if (value != null) return value;
        // Recorded answers are used only when the question has at least four steps and the first
        // is labelled "分辨率". The key picks a slot: resolution 0, displayScale 1, orientation 2,
        // night 3, and any other key gets -1 and falls through to initial. For example,
        // "orientation" returns values[2] when that slot is non-empty.
        if (question.steps.Length >= 4 && question.steps[0].label == "分辨率")
        {
            var index = key == "resolution" ? 0 : key == "displayScale" ? 1 : key == "orientation" ? 2 : key == "night" ? 3 : -1;
            if (index >= 0 && index < values.Length && !string.IsNullOrEmpty(values[index])) return values[index];
        }
        return initial;
    }

    void SaveDisplayValue(string key, string value)
    {
        // Orientation is stored with full-width parentheses, so "横向(翻转)" is saved as "横向（翻转）".
        var saved = key == "orientation" ? value.Replace('(', '（').Replace(')', '）') : value;
        SaveQualemexSettings(new Dictionary<string, string> { [key] = saved });
        if (question.steps.Length >= 4 && question.steps[0].label == "分辨率")
        {
            var index = key == "resolution" ? 0 : key == "displayScale" ? 1 : key == "orientation" ? 2 : key == "night" ? 3 : -1;
            // The recorded text differs from the stored one. Night "开" becomes "开启" and any other
            // night value becomes "关闭". Scale "100%(推荐)" is recorded as "100%". Other keys record
            // the saved text.
            if (index >= 0 && index < values.Length) Record(index, key == "night" ? (value == "开" ? "开启" : "关闭") : key == "displayScale" ? value.Replace("(推荐)", "") : saved);
        }
    }

    void ShowDisplaySettings(Panel content, Panel view, Action returnToSystem)
    {
        Clear(content);
        var header = new Panel { Dock = DockStyle.Top, Height = 63, BackColor=Color.White }; Heading(header, "显示", 20, 9);
        // The scroll panel is added before the header so the top-docked header takes its strip
        // first and the fill panel takes the rest.
        var scroll = new QualemexScrollPanel { Dock=DockStyle.Fill, Name="display-scroll", BackColor=Color.White }; content.Controls.Add(scroll); content.Controls.Add(header);
        ShowQualemexDisplayNotes(scroll);
        DisplayCaption(scroll, "亮度和颜色", 20, 6, heading: true);
        DisplayCaption(scroll, "夜间模式(21:00 之前保持关闭)", 20, 51);
        DisplayToggle(scroll, "夜间模式", "night", 20, 74, "开");
        // open is declared first and then assigned so the link lambdas can capture it. Each
        // subpage clears the whole view and gets returnToSystem as its back action.
        Action<string>? open = null;
        open = name => ShowDisplaySubpage(view, name, returnToSystem);
        DisplayLink(scroll, "夜间模式设置", 20, 111, () => open!("夜间模式设置"));
        DisplayCaption(scroll, "Windows HD Color", 20, 178, heading: true);
        DisplayCaption(scroll, "在上面所选择的显示器上让HDR和WCG视频、游戏和应用中的画面更明亮、更生动。", 20, 223, width: 405, gray: true);
        DisplayLink(scroll, "Windows HD Color 设置", 20, 262, () => open!("Windows HD Color 设置"));
        DisplayCaption(scroll, "缩放与布局", 20, 326, heading: true);
        DisplayCaption(scroll, "更改文本、应用等项目的大小", 20, 372);
        DisplayPick(scroll, "缩放与布局", "displayScale", 20, 397, new[] { "100%(推荐)", "125%", "150%" }, "100%(推荐)");
        DisplayLink(scroll, "高级缩放设置", 20, 439, () => open!("高级缩放设置"));
        DisplayCaption(scroll, "显示分辨率", 20, 484);
        DisplayPick(scroll, "显示分辨率", "resolution", 20, 507, DisplayResolutions, "1920 × 1080（建议）");
        DisplayCaption(scroll, "显示方向", 20, 555);
        DisplayPick(scroll, "显示方向", "orientation", 20, 578, new[] { "横向", "纵向", "横向(翻转)", "纵向(翻转)" }, "横向");
        DisplayCaption(scroll, "旋转锁定", 20, 626);
        DisplayToggle(scroll, "旋转锁定", "rotation", 20, 650, "开");
        DisplayCaption(scroll, "多显示器设置", 20, 713, heading: true);
        DisplayCaption(scroll, "一些旧式显示器可能不会进行自动连接。选择“检测”即可尝试手动连接。", 20, 758);
        DisplayButton(scroll, "检测", 20, 782, () => { });
        DisplayLink(scroll, "高级显示设置", 20, 838, () => open!("高级显示设置"));
        DisplayLink(scroll, "图形设置", 20, 878, () => open!("图形设置"));
        // The minimum scroll height of 931 leaves room below the last link, which ends at 878 + 30
        // = 908.
        scroll.AutoScrollMinSize = new Size(0, 931);
    }

    Label DisplayCaption(Control parent, string text, int x, int y, bool heading = false, int width = 0, bool gray = false)
    {
        var label = TextAt(parent, text, x, y);
        if (heading) label.Font = new Font(Font.FontFamily, 14f);
        // A positive width turns on AutoSize with a height limit of 0, meaning unlimited, so long
        // text wraps at that width and grows downward.
        if (width > 0) { label.AutoSize = true; label.MaximumSize = new Size(width, 0); }
        if (gray) label.ForeColor = Color.Gray;
        return label;
    }

    Button DisplayLink(Control parent, string text, int x, int y, Action? click = null)
    {
        // Links are fixed 460 by 30 buttons in the accent colour. Without a click action they do
        // nothing.
        var button = ButtonAt(parent, text, new Rectangle(x, y, 460, 30), Color.White, WindowsBlue, click ?? (() => { }));
        button.Padding = Padding.Empty;
        button.AccessibleName = text;
        return button;
    }

    Button DisplayButton(Control parent, string text, int x, int y, Action click)
    {
        var button = ButtonAt(parent, text, new Rectangle(x, y, 90, 31), Color.FromArgb(204, 204, 204), Color.Black, click);
        button.TextAlign = ContentAlignment.MiddleCenter;
        button.Padding = Padding.Empty;
        return button;
    }

    QualemexDateComboBox DisplayPick(Control parent, string name, string key, int x, int y, string[] options, string initial)
    {
        var combo = new QualemexDateComboBox(true, false) { ClosedSelectionHeight = 24, Bounds = new Rectangle(x, y, 280, 32), AccessibleName = name, Name = "display-" + key };
        combo.Items.AddRange(options);
        // Saved orientation values use full-width parentheses, so a value that matches no option is
        // turned back to ASCII here. For example, "横向（翻转）" becomes "横向(翻转)".
        var value = DisplayValue(key, initial);
        if (!options.Contains(value)) value = value.Replace('（', '(').Replace('）', ')');
        // When the value matches no option, SelectedIndex stays -1 and the first option is chosen
        // instead. The change handler is attached only after this, so setting the starting
        // selection saves nothing.
        combo.SelectedItem = value; if (combo.SelectedIndex < 0) combo.SelectedIndex = 0;
        combo.SelectedIndexChanged += (_, _) => SaveDisplayValue(key, combo.SelectedItem?.ToString() ?? "");
        parent.Controls.Add(combo);
        return combo;
    }

    CheckBox DisplayToggle(Control parent, string name, string key, int x, int y, string initial, Action<bool>? changed = null)
    {
        // A value of "开" means checked; anything else, including a missing value, is unchecked
        // when "开" is not the default. Checked is set in the initializer, before the handler
        // exists, so building the toggle saves nothing.
        var toggle = new NetworkToggle { Bounds = new Rectangle(x, y, 94, 28), BackColor = Color.White, AccessibleName = name, Checked = DisplayValue(key, initial) == "开" };
        // The new state is saved as "开" or "关" before the optional callback runs.
        toggle.CheckedChanged += (_, _) => { SaveDisplayValue(key, toggle.Checked ? "开" : "关"); changed?.Invoke(toggle.Checked); };
        parent.Controls.Add(toggle);
        return toggle;
    }

    void ShowDisplaySubpage(Panel view, string name, Action back)
    {
        // The whole view is cleared, navigation included. The back action is expected to rebuild
        // it, and both the header back button and the home icon use it.
        Clear(view);
        var header = new Panel { Dock = DockStyle.Top, Height = 101, BackColor=Color.White };
        AddQualemexSettingsBack(header, "返回显示", back);
        var home = ButtonAt(header, "\uE80F", new Rectangle(7, 49, 39, 33), Color.White, Color.Black, back);
        home.Font = new Font("Segoe MDL2 Assets", 16f); home.Padding = Padding.Empty; home.AccessibleName = "返回显示主页";
        Heading(header, name, 56, 48);
        var scroll = new QualemexScrollPanel { Dock=DockStyle.Fill, BackColor = Color.White, Name="display-subpage" };
        view.Controls.Add(scroll); view.Controls.Add(header);
        // The help column sits at x 1067 inside the scroll panel, so it scrolls with the page.
        var help = new Panel { Bounds = new Rectangle(1067, 10, 215, 340), BackColor=Color.White };
        scroll.Controls.Add(help); AddQualemexSettingsHelp(help, 0, 94);
        if (name == "夜间模式设置")
        {
            ShowDisplayNight(scroll);
        }
        else if (name == "图形设置")
        {
            DisplayCaption(scroll, "图形性能首选项", 10, 9, heading: true);
            DisplayCaption(scroll, "自定义特定应用程序图形性能首选项。首选项可以提供更好的应用性能或延长电池使用时间。选择将在下一次应用启动后生效。", 10, 56, width: 420);
            DisplayCaption(scroll, "选择要设置首选项的应用", 10, 120);
            DisplayPick(scroll, "选择要设置首选项的应用", "graphicsApp", 10, 145, new[] { "经典应用", "通用应用" }, "经典应用");
            DisplayButton(scroll, "浏览", 10, 189, () => { });
            // The text under the app list is the stored graphicsPath value, or the empty-list
            // message when none is stored.
            DisplayCaption(scroll, DisplayValue("graphicsPath", "我们无法找到要在此处显示的任何特定于应用的首选项。添加一个应用以开始。"), 10, 267, width: 420);
        }
        else if (name == "高级缩放设置")
        {
            DisplayCaption(scroll, "修复应用缩放", 16, 10, heading: true);
            DisplayCaption(scroll, "允许 Windows 尝试修复应用，使其不模糊", 16, 60);
            DisplayToggle(scroll, "允许 Windows 尝试修复应用，使其不模糊", "fixBlur", 16, 90, "开");
            DisplayCaption(scroll, "自定义缩放", 16, 157, heading: true);
            DisplayCaption(scroll, "输入介于 100% 到 500% 之间的自定义缩放大小。", 16, 200);
            // The stored value keeps a trailing "%", and every "%" is stripped for display. The
            // Apply button writes straight through SaveQualemexSettings, so this value never
            // reaches Record.
            var box = new TextBox { Bounds = new Rectangle(16, 235, 280, 30), AccessibleName = "自定义缩放（%）", Text = DisplayValue("scale", "").Replace("%", "") }; scroll.Controls.Add(box);
            DisplayButton(scroll, "应用", 16, 281, () => SaveQualemexSettings(new Dictionary<string,string>{["scale"] = box.Text + "%"}));
        }
        else
        {
            var hdColor = name == "Windows HD Color 设置";
            // The HD Color page shifts the shared monitor section down 130 pixels to fit its intro
            // text, so the "选择显示器" heading sits at y 142 there and at 12 on the advanced display
            // page.
            var yOffset = hdColor ? 130 : 0;
            if (hdColor)
            {
                // The default help content is replaced so a related-settings link can sit above
                // the help and feedback entries.
                Clear(help);
                TextAt(help, "相关的设置", 0, 0); DisplayLink(help, "视频播放设置", 0, 26);
                AddQualemexSettingsHelp(help, helpY: 94, feedbackY: 188);
                DisplayCaption(scroll, "通过 Windows HD Color，你的设备将在可用时显示高动态范围(HDR)和宽色域(WCG)内容。这包括照片、视频和游戏，并取决于你的显示器和电脑。", 16, 10, width: 420);
                DisplayLink(scroll, "了解更多关于 Windows HD Color 的信息", 16, 77);
            }
            DisplayCaption(scroll, "选择显示器", 16, yOffset + 12, heading:true);
            DisplayCaption(scroll, "选择一个显示器以查看或更改设置。", 16, yOffset + 56);
            DisplayPick(scroll, "选择显示器", "monitor", 16, yOffset + 80, new[]{"显示 1:"}, "显示 1:");
            DisplayCaption(scroll, hdColor ? "显示功能" : "显示信息", 16, yOffset + 150, heading: true);
            if (hdColor)
            {
                // Each capability row is 26 pixels below the previous one, with a gray "否" in a
                // second column at x 173.
                foreach (var (caption, i) in new[]{"流式传输 HDR 视频", "使用 HDR 游戏和应用", "使用 WCG 应用"}.Select((text,i)=>(text,i)))
                {
                    DisplayCaption(scroll, caption, 26, yOffset + 196 + i*26);
                    DisplayCaption(scroll, "否", 173, yOffset + 196 + i*26, gray:true);
                }
                DisplayCaption(scroll, "下面的预览视频展示了使用当前视频设置时的视频播放效果。将此窗口移动到正在调整的显示器，以实现精准预览。", 16, yOffset + 320, width: 420, gray:true);
                var preview = new PictureBox { Bounds=new Rectangle(16,yOffset+370,336,189), SizeMode=PictureBoxSizeMode.StretchImage, AccessibleName="HDR 预览" };
                using var resource=typeof(WindowsTaskWindow).Assembly.GetManifestResourceStream("DisplayHdrPreview.png");
                // The image is copied into a new Bitmap because an image loaded from a stream
                // needs that stream for its whole lifetime; the copy lets both the stream and the
                // loaded image be disposed here. Without the resource the preview stays empty.
                if(resource!=null) using(var image=Image.FromStream(resource))preview.Image=new Bitmap(image);
                // The copied bitmap belongs to the PictureBox and is disposed with it.
                preview.Disposed+=(_,_)=>preview.Image?.Dispose();scroll.Controls.Add(preview);
            }
            else
            {
                var icon = TextAt(scroll, "\uE7F4", 29, yOffset + 202);
                icon.Font = new Font("Segoe MDL2 Assets", 21f);
                DisplayCaption(scroll, "显示器 1: 已连接到 Intel(R) HD Graphics 4600", 68, yOffset + 213, gray: true);
                // Labels and values are parallel arrays of six, placed 25 pixels apart. The last
                // row sits at yOffset + 377, just above the adapter link at yOffset + 397.
                var rows = new[] { "桌面分辨率", "有源信号分辨率", "刷新频率(Hz)", "位深度", "颜色格式", "颜色空间" };
                var displayValues = new[] { "1685 x 928", "1685 x 928", "60 Hz", "8 位", "RGB", "标准动态范围(SDR)" };
                for (var i=0;i<rows.Length;i++)
                {
                    DisplayCaption(scroll, rows[i], 29, yOffset + 252 + i*25);
                    DisplayCaption(scroll, displayValues[i], 146, yOffset + 252 + i*25, gray:true);
                }
                DisplayLink(scroll, "显示器 1 的显示适配器属性", 29, yOffset + 397);
            }
        }
    }
    void ShowDisplayNight(Panel body)
    {
        // Night light counts as on when nothing is saved, because the default passed in is "开".
        // The button label reflects that, but the button has no action.
        var enabled = DisplayValue("night", "开") == "开";
        DisplayCaption(body, "屏幕发出的蓝光会在夜间影响你的睡眠。开启夜间模式可减少屏幕蓝光，提高你的睡眠质量。", 12, 10, width: 390);
        DisplayButton(body, enabled ? "立即禁用" : "立即启用", 12, 69, () => { });
        DisplayCaption(body, "强度", 12, 148);
        // A missing or non-numeric strength falls back to 61. The slider value is clamped to 0 to
        // 100.
        if (!int.TryParse(DisplayValue("nightStrength", "61"), out var strength)) strength = 61;
        var strengthLabel = TextAt(body, strength.ToString(), 490, 174); strengthLabel.Font = new Font(Font.FontFamily, 14f);
        var slider = new DisplayStrengthSlider(0) { Bounds = new Rectangle(12, 171, 438, 31), Value = Math.Max(0, Math.Min(100, strength)), AccessibleName = "强度" };
        // Moving the slider updates the number beside it and saves it under nightStrength.
        slider.ValueChanged += (_,_) => { strengthLabel.Text = slider.Value.ToString(); SaveDisplayValue("nightStrength", slider.Value.ToString()); };
        body.Controls.Add(slider);
        DisplayCaption(body, "计划", 12, 244, heading: true);DisplayCaption(body, "在指定时间内开启夜间模式", 12, 294);
        var schedule = new Panel { Bounds = new Rectangle(12, 365, 560, 450), BackColor = Color.White };
        body.Controls.Add(schedule);
        // The caption just added is the last child of the schedule panel, so indexing
        // Controls.Count - 1 colours that caption red.
        DisplayCaption(schedule, "打开定位服务，在日落时开启夜间模式", 0, 0); schedule.Controls[schedule.Controls.Count - 1].ForeColor = Color.Red;
        DisplayLink(schedule, "定位设置", 0, 20);
        // The sunset option is disabled and the manual option starts selected, so only the hour
        // pickers apply.
        var sunset = new RadioButton { Text = "日落到日出(0:00 - 0:00)", Enabled = false, Bounds = new Rectangle(0, 76, 300, 29) };
        var manual = new RadioButton { Text = "设置小时", Checked = true, Bounds = new Rectangle(0, 142, 300, 29) };
        schedule.Controls.Add(sunset); schedule.Controls.Add(manual);
        for (var i=0;i<2;i++)
        {
            // Pass 0 builds the start time and pass 1 the end time, 95 pixels lower. Keys become,
            // for example, nightStartHour and nightEndMinute, and the default times are 21:00 and
            // 07:00.
            var y = 190 + i*95; var key = i == 0 ? "nightStart" : "nightEnd";
            DisplayCaption(schedule, i == 0 ? "启用" : "关闭", 0, y);
            // Hours are offered as "00" to "23" and minutes as "00" to "59", so saved values must
            // use the same two-digit form to be selected.
            var hour = DisplayPick(schedule, (i==0?"启用":"关闭")+"小时", key + "Hour", 0, y + 27, Enumerable.Range(0,24).Select(n=>n.ToString("00")).ToArray(), i==0?"21":"07"); hour.Width = 123; hour.HideArrow = true;
            var minute = DisplayPick(schedule, (i==0?"启用":"关闭")+"分钟", key + "Minute", 121, y + 27, Enumerable.Range(0,60).Select(n=>n.ToString("00")).ToArray(), "00"); minute.Width = 123; minute.HideArrow = true;
        }
        // The toggle's callback shows or hides the schedule panel on each change. It does not fire
        // for the starting state, so the next line sets visibility once from the loaded value.
        var scheduled = DisplayToggle(body, "在指定时间内开启夜间模式", "nightSchedule", 12, 319, "开", enabledNow => schedule.Visible = enabledNow);
        schedule.Visible = scheduled.Checked;
    }

    bool ShowDialWizard()
    {
        var state = new DialogState { window = this };
        // The dialog has no border of its own; the Paint handler below draws a one-pixel gray
        // frame. The using statement disposes it after ShowDialog returns.
        using var dialog = new Form { Text = DialWizardTitle, ClientSize = new Size(612, 496), Font = Font, FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.CenterParent, ShowInTaskbar = false, BackColor = Color.White };
        var frame = new DialogFrame { state = state, dialog = dialog };
        dialog.Paint += (_, e) => { using (var border = new Pen(Color.FromArgb(218, 218, 218), 1)) e.Graphics.DrawRectangle(border, 0, 0, dialog.Width - 1, dialog.Height - 1); };
        var footer = new Panel { Bounds = new Rectangle(1, 448, 610, 47), BackColor = Color.FromArgb(239,239,239) };
        footer.Paint += (_, e) => { using (var line = new Pen(Color.FromArgb(218,218,218),1)) { e.Graphics.DrawLine(line,0,0,footer.Width,0); e.Graphics.DrawLine(line,0,46,footer.Width,46); } };
        dialog.Controls.Add(footer);
        var cancel = DialClassicButton(footer, "取消", 529, 12, frame.CancelDialog);
        // Making cancel the dialog's CancelButton lets Escape trigger the same cancel action.
        dialog.CancelButton = cancel;
        ButtonAt(dialog, "×", new Rectangle(582, 1, 28, 29), Color.White, Color.Black, frame.CloseDialog).AccessibleName = "关闭窗口";
        var area = new Panel { Bounds = new Rectangle(2, 30, 608, 417), BackColor = Color.White }; dialog.Controls.Add(area);
        // The user name, connection name and check options come from saved settings. The password
        // always starts empty, and a blank or whitespace-only connection name becomes "宽带连接".
        var user = ReadQualemexSetting("dialUser") ?? ""; var password = "";
        var connection = ReadQualemexSetting("dialName"); if (string.IsNullOrWhiteSpace(connection)) connection = "宽带连接";
        var remembered = ReadQualemexSetting("dialRemember") == "开"; var reveal = ReadQualemexSetting("dialReveal") == "开";
        var extraOptions = false; var shared = ReadQualemexSetting("dialShow") == "开";
        // WirelessSignIn builds each step in area; its connect step saves the connection and sets
        // state.created.
        var wizard = new WirelessSignIn { frame = frame, state = state, footer = footer, cancel = cancel, area = area, user = user, password = password, connection = connection, remembered = remembered, reveal = reveal, extraOptions = extraOptions, shared = shared };
        Action<int>? show = null;
        show = wizard.show = wizard.ShowStep;

        // The first step is built before ShowDialog because ShowDialog blocks until the dialog
        // closes.
        show(0);
        dialog.ShowDialog(this);
        // The result is read after the modal loop ends, so it reflects whatever the wizard steps
        // set while the dialog was open.
        return state.created;
    }

    void AddDialConnectionCard(Control parent, string name, bool connected, Action connect, Action edit, Action remove)
    {
        var card = new Panel { Bounds = new Rectangle(18, 0, 379, 119), BackColor = Color.FromArgb(240, 240, 240), Name = "dial-connection" };
        parent.Controls.Add(card);
        var mark = new Panel { Bounds = new Rectangle(11, 10, 40, 40), BackColor = WindowsBlue };
        // The icon is drawn in white on the accent square: an arc closed by straight lines, then
        // three pairs of 2 by 2 dots at x 13, 19 and 25.
        mark.Paint += (_, e) =>
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var path = new GraphicsPath())
            {
                path.AddBezier(7, 21, 5, 7, 35, 7, 33, 21);
                path.AddLines(new[] { new Point(33, 21), new Point(26, 21), new Point(26, 16), new Point(14, 16), new Point(14, 21), new Point(7, 21) });
                using var pen = new Pen(Color.White, 1.6f);
                e.Graphics.DrawPath(pen, path);
            }
            for (var x = 13; x <= 25; x += 6)
            {
                e.Graphics.FillRectangle(Brushes.White, x, 25, 2, 2);
                e.Graphics.FillRectangle(Brushes.White, x, 30, 2, 2);
            }
        };
        card.Controls.Add(mark);
        card.Controls.Add(new Label { Text = name, Bounds = new Rectangle(61, 12, 304, 27), AutoEllipsis = true });
        // Both labels end at x 204, just left of "高级选项" at 215: "断开连接" starts at 126 with width
        // 78, and "连接" starts at 146 with width 58. All three buttons share the 77-pixel row.
        DisplayButton(card, connected ? "断开连接" : "连接", connected ? 126 : 146, 77, connect).Width = connected ? 78 : 58;
        DisplayButton(card, "高级选项", 215, 77, edit).Width = 84;
        DisplayButton(card, "删除", 310, 77, remove).Width = 58;
    }
}
