/*
 * Builds the simulated settings pages of this form: projection, about and security status, shared
 * experiences, clipboard, network data usage with its limit editor, and proxy settings. Each Show
 * method takes a container panel and places controls at fixed pixel positions through shared
 * layout helpers. Stored values are read back with ReadQualemexSetting when a page is built, and
 * user choices are written through SaveQualemexSettings under string keys such as "limit",
 * "usageReset" or "proxyPort". Action parameters passed in by the caller handle navigation,
 * closing and rebuilding, so a page shows new stored state only after the caller rebuilds it.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Web.Script.Serialization;

internal sealed partial class WindowsTaskWindow : Form
{
    /// <summary>
    /// Lays out the projection page as display only: the three combo boxes and the power toggle are
    /// disabled, so this page changes no setting, and the rename link just runs the caller's about
    /// action.
    /// </summary>
    private void ShowProjectionSettings(Panel content, Action about)
    {
        Panel panel = SystemPreferencesBody(content, "投影到此电脑", 484);
        TextAt(panel, "此设备不支持接收 Miracast，因此不能以无线方式投影到它。", 18, 3)
            .ForeColor = Color.FromArgb(210, 40, 27);
        DisplayCaption(panel, "将 Windows 手机或电脑投影到此屏幕，并使用其键盘、鼠标和其他设备。", 18, 29, false, 412, false);
        string[] names = { "当你同意时，部分 Windows 和 Android 设备可以投影到这台电脑", "要求投影到这台电脑", "需要 PIN 才能进行配对" };
        string[] values = { "始终关闭", "每次请求连接时", "从不" };
        for (int i = 0; i < names.Length; i++) {
            // Rows are 87 px apart, so captions land at y = 90, 177 and 264, and each combo box
            // sits 25 px below its caption.
            int y = 90 + i * 87;
            DisplayCaption(panel, names[i], 18, y, false);
            QualemexDateComboBox choice = new QualemexDateComboBox(true) {
                ClosedSelectionHeight = 24,
                Bounds = new Rectangle(19, y + 25, 322, 33),
                AccessibleName = names[i],
                Enabled = false
            };
            // Each combo box holds exactly one item, and selecting index 0 makes that value show
            // while the box stays disabled.
            choice.Items.Add(values[i]);
            choice.SelectedIndex = 0;
            panel.Controls.Add(choice);
        }
        DisplayCaption(panel, "仅当此电脑接通电源时，才能发现此电脑以进行投影", 18, 352, false, 0, true);
        DisplayToggle(panel, "仅当此电脑接通电源时，才能发现此电脑以进行投影", "projectionPowerOnly", 19, 375, "开")
            .Enabled = false;
        DisplayCaption(panel, "电脑名称", 18, 417, false);
        DisplayCaption(panel, SimulatedComputerName, 93, 417, false, 0, true);
        DisplayLink(panel, "重命名你的电脑", 18, 434, about);
        AddQualemexSettingsHelp(QualemexSettingsRightPanel(panel), 3, 97);
    }

    /// <summary>
    /// Builds the about page: five protection rows with painted status icons, a device
    /// specification table, and links to rename the computer and to view system information.
    /// </summary>
    private void ShowAboutSettings(Panel content, Action security)
    {
        Panel panel = SystemPreferencesBody(content, "关于", 571);
        DisplayCaption(panel, "系统正在监控和保护你的电脑。", 13, 0, true);
        string[] items = { "病毒和威胁防护", "防火墙和网络保护", "应用和浏览器控制", "账户保护", "设备安全性" };
        string[] marks = { "×", "×", "✓", "!", "✓" };
        for (int i = 0; i < items.Length; i++) {
            // index is copied inside the loop so each Paint delegate keeps its own row; rows are
            // 32 px apart, giving y = 42, 74, 106, 138 and 170.
            int index = i, y = 42 + i * 32;
            Panel icon = new Panel { Bounds = new Rectangle(13, y, 15, 15) };
            icon.Paint += delegate(object sender, PaintEventArgs e) {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                e.Graphics.Clear(Color.White);
                // Green is used for "✓", amber for "!", and red for every other mark, which covers
                // the "×" rows.
                Color color = marks[index] == "✓" ? Color.FromArgb(34, 168, 62) : marks[index] == "!" ? Color.FromArgb(225, 150, 0) : Color.FromArgb(210, 40, 27);
                Point center = new Point(7, 7);
                // A "✓" draws 3 spokes and any other mark draws 6. Each spoke runs 7 px from the
                // centre (7,7) of the 15×15 panel, so it reaches the panel edge without being
                // clipped.
                using (Pen spokePen = new Pen(color, 2)) for (int spoke = 0; spoke < (marks[index] == "✓" ? 3 : 6); spoke++) {
                    // For "✓" the angles start at -36° and step by 120° (-36°, 84°, 204°); for
                    // other marks they step by 60° from 0°, giving an even six-pointed star.
                    double angle = marks[index] == "✓" ? -Math.PI / 5 + spoke * Math.PI * 2 / 3 : spoke * Math.PI / 3;
                    e.Graphics.DrawLine(spokePen, center, new Point(center.X + (int)Math.Round(Math.Cos(angle) * 7), center.Y + (int)Math.Round(Math.Sin(angle) * 7)));
                }
            };
            panel.Controls.Add(icon);
            TextAt(panel, items[i], 42, y - 2).Font = new Font(Font, FontStyle.Bold);
        }
        DisplayLink(panel, "在 Windows 安全中心中查看详细信息", 12, 205, security);
        DisplayCaption(panel, "设备规格", 13, 298, true);
        string[] labels = { "设备名称", "处理器", "已安装的 RAM", "设备 ID", "产品 ID", "系统类型", "笔和触控" };
        string[] values = { SimulatedComputerName, "Intel(R) Core(TM) i5-2300 CPU @ 2.80GHz 2.81 GHz", "4.00 GB", "11E47949-37C4-45B5-9176-2F7CD64E2156", "00328-10000-00001-AA184", "64 位操作系统，基于 x64 的处理器", "没有可用于此显示器的笔或触控输入" };
        // Keeps the value label of the first row, the device name, so the rename dialog can update
        // the text shown on the page without rebuilding it.
        Label name = null;
        for (int i = 0; i < labels.Length; i++) {
            int y = 342 + i * 25;
            DisplayCaption(panel, labels[i], 12, y, false);
            Label value = TextAt(panel, values[i], 126, y);
            value.ForeColor = Color.Gray;
            if (i == 0) name = value;
        }
        DisplayButton(panel, "重命名这台电脑", 13, 529, delegate(){ RenameSimulatedComputer(name); }).Width = 126;
        Panel right = QualemexSettingsRightPanel(panel);
        DisplayCaption(right, "相关设置", 0, 0, false);
        DisplayLink(right, "BitLocker 设置", 0, 22, delegate(){ OpenSettings("device storage"); });
        DisplayLink(right, "系统信息", 0, 62, delegate(){ OpenDeviceInformation(); });
        AddQualemexSettingsHelp(right, 134, 228);
    }

    /// <summary>
    /// Opens a modal rename dialog. Input is trimmed and then checked in this order: empty,
    /// characters other than ASCII letters, digits and hyphens, then longer than 15. Only the first
    /// failing check sets the error text, so "my pc" reports the character rule because of its
    /// space.
    /// </summary>
    private void RenameSimulatedComputer(Label name)
    {
        using (Form dialog = BlueSettingsDialog("重命名你的电脑", new Size(683, 259)))
        {
            BlueDialogText(dialog, "重命名你的电脑", 26, 17, 18f);
            BlueDialogText(dialog, "你可以使用字母，连字符和数字的组合", 26, 65, 11f);
            BlueDialogText(dialog, "当前的电脑名称： " + SimulatedComputerName, 26, 105, 11f);
            // The outer panel is filled with WindowsBlue, and the white panel added at 2,2 with
            // size 276×28 leaves a 2 px blue border around the text box.
            Panel frame = new Panel { Bounds = new Rectangle(27, 131, 280, 32), BackColor = WindowsBlue };
            TextBox input = new TextBox { Bounds = new Rectangle(5, 6, 248, 24), AccessibleName = "电脑名称", BorderStyle = BorderStyle.None, MaxLength = 63 };
            Button clear = ButtonAt(frame, "×", new Rectangle(251, 2, 27, 28), Color.White, Color.DimGray, delegate(){ input.Clear(); input.Focus(); });
            clear.AccessibleName = "清空名称"; clear.Padding = Padding.Empty; clear.TextAlign = ContentAlignment.MiddleCenter;
            frame.Controls.Add(new Panel { Bounds = new Rectangle(2, 2, 276, 28), BackColor = Color.White });
            // The white panel is added after the clear button and the input, so both are brought
            // to the front, or the white fill would cover them.
            frame.Controls.Add(input); input.BringToFront(); clear.BringToFront(); clear.Hide();
            // The clear button appears only when the box has text that differs from the current
            // name, so typing the current name back in hides it.
            input.TextChanged += delegate { clear.Visible = input.Text.Length > 0 && input.Text != SimulatedComputerName; };
            dialog.Controls.Add(frame);
            Label error = BlueDialogText(dialog, "", 26, 171, 10f);
            AddBlueDialogButtons(dialog, "下一步", delegate {
                string value = input.Text.Trim();
                if (value.Length == 0){ error.Text = "请输入设备的名称。"; return; }
                if (!System.Text.RegularExpressions.Regex.IsMatch(value, @"^[a-zA-Z0-9-]+$")){
                    error.Text = "你可以使用字母，连字符和数字的组合"; return;
                }
                if (value.Length > 15){ error.Text = "最多可包含 15 个字符"; return; }
                // The new name is stored under "computer", shown in the page label passed in, and
                // the dialog closes before the success message appears.
                SaveQualemexSetting("computer", value); name.Text = value; dialog.Close();
                Info("电脑重命名成功", "重新启动你的电脑以应用更改。");
            });
            // Setting ActiveControl gives the text box focus when the dialog opens.
            dialog.ActiveControl = input;
            dialog.ShowDialog(this);
        }
    }

    private void OpenSettings(string target)
    {
        // Links to other settings stay inside the simulation and only show its notice.
        new SimulatedLinkNotice { owner = this, text = target }.ShowNotice(null, null);
    }

    /// <summary>
    /// Shows a read-only dialog of four device rows spaced 28 px apart. The first value is
    /// SimulatedComputerName, read at the moment the dialog opens.
    /// </summary>
    private void OpenDeviceInformation()
    {
        using (Form dialog = EditorDialog("系统信息", new Size(520, 190)))
        {
            string[] labels = { "设备名称", "处理器", "已安装的 RAM", "系统类型" };
            string[] values = { SimulatedComputerName, "Intel(R) Core(TM) i5-2300 CPU @ 2.80GHz 2.81 GHz", "4.00 GB", "64 位操作系统，基于 x64 的处理器" };
            for (int i = 0; i < labels.Length; i++) {
                TextAt(dialog, labels[i], 16, 16 + i * 28);
                TextAt(dialog, values[i], 130, 16 + i * 28).ForeColor = Color.Gray;
            }
            AddDialogButtons(dialog, "确定", dialog.Close, null);
            dialog.ShowDialog(this);
        }
    }

    /// <summary>
    /// Builds the shared experiences page. Its links are created with null actions, and the sharing
    /// scope choice is enabled only while the cross-device toggle is on.
    /// </summary>
    private void ShowSharedExperienceSettings(Panel content)
    {
        Panel panel = SystemPreferencesBody(content, "体验共享", 576);
        DisplayCaption(panel, "账户", 20, 3, true);
        DisplayCaption(panel, "“体验共享”使用所有系统账户跨设备对操作进行授权", 20, 48, false);
        DisplayLink(panel, "管理你的账户", 20, 94, null);
        DisplayCaption(panel, "跨设备共享", 20, 157, true);
        DisplayCaption(panel, "允许其他设备（包括链接的手机和平板电脑）上的应用打开并给此设备上的应用发送消息，反之亦然", 20, 202, false, 395, false);
        CheckBox sharing = DisplayToggle(panel, "跨设备共享", "sharedExperiences", 21, 243, "开");
        DisplayCaption(panel, SharingScope, 20, 286, false);
        QualemexDateComboBox scope = DisplayPick(panel, SharingScope, "sharingScope", 21, 312,
            new string[]{ "附近的任何人", "仅我的设备" }, "仅我的设备");
        // The scope's enabled state is set once from the toggle's current value and then kept in
        // step by the handler below; without the first assignment, a page built with sharing off
        // would show an enabled scope.
        scope.Width = 261; scope.Enabled = sharing.Checked;
        sharing.CheckedChanged += delegate { scope.Enabled = sharing.Checked; };
        DisplayCaption(panel, "查看你已授予访问权限的应用和服务:", 20, 374, false);
        DisplayLink(panel, "Microsoft 账户", 20, 410, null);
        DisplayLink(panel, "工作或学校账户", 20, 449, null);
        DisplayLink(panel, "隐私声明", 20, 511, null);
        AddQualemexSettingsHelp(QualemexSettingsRightPanel(panel), 3, 97);
    }

    /// <summary>
    /// Builds the clipboard page. The clear button only reveals a hidden check mark and writes no
    /// setting, so the mark is gone once the page is rebuilt.
    /// </summary>
    private void ShowClipboardSettings(Panel content)
    {
        Panel panel = SystemPreferencesBody(content, "剪贴板", 583);
        DisplayCaption(panel, "在 Windows 中复制或剪切内容时，内容会复制到剪贴板以供你粘贴。", 21, 0, false, 0, false);
        DisplayCaption(panel, "剪贴板历史记录", 21, 65, true, 0, false);
        DisplayCaption(panel, "保存多个项目到剪贴板以备稍后使用。按 Windows 徽标键 + V 以查看您的剪贴板历史记录并粘贴其中的内容。", 21, 109, false, 415, false);
        DisplayToggle(panel, "剪贴板历史记录", "clipboard", 22, 151, "开");
        DisplayCaption(panel, "跨设备同步", 21, 216, true, 0, false);
        DisplayCaption(panel, "在其他设备上粘贴文本。如果打开了此功能，Microsoft 将接收剪贴板数据并将其在你的设备之间共享。", 21, 261, false, 398, false);
        DisplayButton(panel, "开始", 22, 303, delegate(){});
        DisplayLink(panel, "隐私声明", 21, 356, null);
        DisplayCaption(panel, "清除剪贴板数据", 21, 426, true, 0, false);
        DisplayCaption(panel, "清除此设备上涉及 Microsoft 的所有内容(已固定项除外)。", 21, 473, false, 0, false);
        Label mark = TextAt(panel, "✓", 122, 517);
        mark.Font = new Font(Font.FontFamily, 14); mark.Visible = false;
        DisplayButton(panel, "清除", 22, 511, delegate(){ mark.Visible = true; });
        AddQualemexSettingsHelp(QualemexSettingsRightPanel(panel), 0, 94);
    }

    /// <summary>
    /// Builds the data usage overview. The figure shown, the limit summary and the background data
    /// radios all come from stored settings; details and editLimit are the caller's navigation
    /// actions.
    /// </summary>
    private void ShowNetworkUsage(Panel page, Action details, Action editLimit)
    {
        DisplayCaption(page, "总览", 18, 8, true, 0, false);
        QualemexLauncherRow(page, "以太网", "最近 30 天内", "\uE839",
            new Rectangle(18, 34, 410, 53), Color.White, Color.Black, details, -1);
        // Once "usageReset" is "是", the total shows "0 MB" instead of the fixed 1.67 GB.
        bool reset = ReadQualemexSetting("usageReset") == "是";
        TextAt(page, reset ? "0 MB" : "1.67 GB", 375, 45).BringToFront();
        DisplayLink(page, "查看每个应用的使用情况", 18, 86, details);
        DisplayCaption(page, "显示所选网络的设置:", 18, 143, false);
        UsageChoice(page, "显示所选网络的设置", new string[]{ "以太网" }, "以太网", 18, 167, 407);
        DisplayCaption(page, "流量上限", 18, 210, true, 0, false);
        string cap = ReadQualemexSetting("cap"), limit = ReadQualemexSetting("limit");
        // With no stored limit, the default explanation is shown; "不限" shows "无限制"; any other
        // limit is joined with the cap and unit, for example "每月 · 5 GB".
        string text = string.IsNullOrEmpty(limit) ? "Windows 可确保你不超出流量上限。这不会更改你的流量套餐。" :
            limit == "不限" ? "无限制" : limit + " · " + cap + " " + ReadQualemexSetting("unit");
        DisplayCaption(page, text, 18, 248, false, 0, true);
        DisplayButton(page, "设置限制", 18, 274, editLimit).Width = 101;
        DisplayCaption(page, "后台数据", 18, 334, true, 0, false);
        DisplayCaption(page, "限制后台数据，以帮助减少 以太网 的数据使用量。", 18, 371, false, 0, true);
        DisplayCaption(page, "限制 Microsoft Store 应用和 Windows 功能可在后台执行的操作", 18, 400, false);
        foreach (string item in new string[]{ "始终", "从不" }) {
            RadioButton radio = new RadioButton {
                Text = item,
                Bounds = new Rectangle(18, 421 + (item == "始终" ? 0 : 32), 235, 24),
                Checked = (ReadQualemexSetting("backgroundData") ?? "始终") == item
            };
            PaintNoticeChoice(radio, delegate { return radio.Checked; }, true);
            // Only the radio that becomes checked saves, so switching choices writes one value
            // rather than one for each radio.
            radio.CheckedChanged += delegate { if (radio.Checked) SaveQualemexSettings(new Dictionary<string, string> {{ "backgroundData", radio.Text }}); };
            page.Controls.Add(radio);
        }
        AddQualemexSettingsHelp(QualemexSettingsRightPanel(page), 8, 102);
    }

    /// <summary>
    /// Builds the per-app usage list. The reset button stores "usageReset" = "是" and calls refresh,
    /// so the rebuilt page shows zeros, the check mark and empty bars.
    /// </summary>
    private void ShowUsageDetails(Panel page, Action refresh)
    {
        bool reset = ReadQualemexSetting("usageReset") == "是";
        DisplayCaption(page, "显示以下内容的使用情况:", 14, 3, false);
        UsageChoice(page, "显示以下内容的使用情况", new string[]{ "以太网" }, "以太网", 14, 30, 446);
        DisplayButton(page, "重置使用率统计信息", 14, 99, delegate {
            SaveQualemexSettings(new Dictionary<string, string> { { "usageReset", "是" } }); refresh();
        }).Width = 156;
        if (reset) TextAt(page, "✓", 180, 102).AccessibleName = "已重置使用率统计信息";
        string[] apps = { "系统", "设置", "Cortana(小娜)" };
        string[] values = { "1.62 GB", "30 MB", "10 MB" };
        string[] icons = { "\uE7F8", "\uE713", "\uEA3B" };
        // Fill widths in pixels out of the 397 px bar track, one for each app in the same order as
        // apps and values.
        int[] widths = { 394, 87, 25 };
        for (int i = 0; i < apps.Length; i++) {
            int y = 170 + i * 60;
            Label icon = new Label { Bounds = new Rectangle(14, y, 40, 40), BackColor = Color.FromArgb(0, 84, 144), ForeColor = Color.White,
                Font = new Font("Segoe MDL2 Assets", 19), Text = icons[i], TextAlign = ContentAlignment.MiddleCenter };
            page.Controls.Add(icon);
            TextAt(page, apps[i], 65, y + 3);
            page.Controls.Add(new Label { Text = reset ? "0 MB" : values[i], TextAlign = ContentAlignment.TopRight, Bounds = new Rectangle(361, y + 3, 101, 23) });
            Panel bar = new Panel { Bounds = new Rectangle(65, y + 31, 397, 9), BackColor = Color.FromArgb(204, 204, 204) };
            // After a reset, the bar keeps only its gray track because no fill panel is added.
            if (!reset) bar.Controls.Add(new Panel { Dock = DockStyle.Left, Width = widths[i], BackColor = WindowsBlue });
            page.Controls.Add(bar);
        }
        AddQualemexSettingsHelp(QualemexSettingsRightPanel(page), 3, 97);
    }

    /// <summary>
    /// Creates a combo box, adds the options, and adds it to parent. The initial item is selected
    /// only when it is non-empty, so a null stored setting leaves the box without a selection.
    /// </summary>
    private ComboBox UsageChoice(Control parent, string title, string[] options, string initial, int x, int y, int width)
    {
        ComboBox choice = new QualemexDateComboBox(true) { Bounds = new Rectangle(x, y, width, 32), ClosedSelectionHeight = 24, AccessibleName = title };
        choice.Items.AddRange(options);
        if (!string.IsNullOrEmpty(initial)) choice.SelectedItem = initial;
        parent.Controls.Add(choice);
        return choice;
    }

    /// <summary>
    /// Shows the data limit editor as a fixed-size panel on top of body. Saving writes the chosen
    /// values and calls close; cancelling calls close directly. The layout handler below shows,
    /// hides and moves rows to suit the chosen limit type.
    /// </summary>
    private void ShowDataLimitEditor(Panel body, Action close)
    {
        Panel modal = new Panel { Width = 315, Height = 443, BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle, Name = "data-limit-editor" };
        body.Controls.Add(modal); modal.BringToFront();
        DisplayCaption(modal, "设置流量上限", 18, 18, true, 0, false);
        DisplayCaption(modal, "限制类型", 34, 72, false, 0, false);
        Panel group = new Panel { Bounds = new Rectangle(34, 101, 242, 90), Name = "field-limit" };
        modal.Controls.Add(group);
        // The stored value for the third option is "不限", but its title "无限制" is also accepted
        // below, so either stored form checks the third radio.
        string initialLimit = ReadQualemexSetting("limit") ?? "每月";
        string[] limitTitles = { "每月", "按流量预付费", "无限制" };
        string[] limitValues = { "每月", "按流量预付费", "不限" };
        RadioButton[] limits = new RadioButton[3];
        for (int i = 0; i < limitTitles.Length; i++) {
            int index = i;
            RadioButton limit = new RadioButton { Text = limitTitles[i], Tag = limitValues[i], Bounds = new Rectangle(0, index * 32, 230, 27),
                Checked = initialLimit == limitValues[i] || index == 2 && initialLimit == "无限制" };
            PaintNoticeChoice(limit, delegate { return limit.Checked; }, true);
            group.Controls.Add(limit);
            limits[index] = limit;
        }
        Label resetLabel = TextAt(modal, "每月重置日期", 34, 218);
        // Both labels and both combo boxes are placed at the same spot; the update handler shows
        // one pair and moves the other to y = -100.
        Label daysLabel = TextAt(modal, "数据过期前的剩余天数", 34, 218);
        // Reset day choices run 1 to 31, and expiry day choices run 1 to 365.
        ComboBox reset = UsageChoice(modal, resetLabel.Text, Enumerable.Range(1, 31).Select(i => i.ToString()).ToArray(), ReadQualemexSetting("reset"), 34, 247, 104);
        ComboBox days = UsageChoice(modal, daysLabel.Text, Enumerable.Range(1, 365).Select(i => i.ToString()).ToArray(), ReadQualemexSetting("days"), 34, 247, 104);
        reset.Name = "field-reset"; days.Name = "field-days";
        Panel capGroup = new Panel { Bounds = new Rectangle(34, 308, 252, 60) };
        modal.Controls.Add(capGroup);
        TextBox cap = BlueNetworkInput(capGroup, "流量上限", ReadQualemexSetting("cap") ?? "0", 1, false, 136, 0, Color.Black);
        DisplayCaption(capGroup, "单位", 145, 1, false);
        ComboBox unit = UsageChoice(capGroup, "单位", new string[]{ "MB", "GB" }, ReadQualemexSetting("unit"), 144, 23, 104);
        cap.Name = "field-cap"; unit.Name = "field-unit";
        Button save = DisplayButton(modal, "保存", 23, 388, delegate(){
            // The limit value comes from the Tag of the checked radio, not its title, so "无限制" is
            // saved as "不限".
            string limitValue = limits.First(delegate(RadioButton item){ return item.Checked; }).Tag as string;
            // An unlimited choice saves only "limit", which leaves any stored reset, days, cap and
            // unit in place for later.
            if (limitValue == "不限") SaveQualemexSettings(new Dictionary<string, string> { { "limit", limitValue } });
            else SaveQualemexSettings(new Dictionary<string, string> {
                { "limit", limitValue }, { "reset", reset.SelectedItem as string },
                { "days", days.SelectedItem as string }, { "cap", string.IsNullOrWhiteSpace(cap.Text) || cap.Text.Any(delegate(char item){ return !char.IsDigit(item); }) ? "0" : cap.Text },
                { "unit", unit.SelectedItem as string } });
            close();
        }); save.Width = 131; save.AccessibleName = "保存";
        Button cancel = DisplayButton(modal, "取消", 159, 388, close); cancel.Width = 131;
        // Centers the editor horizontally, clamped at 0: a body 800 px wide gives Left = (800 −
        // 315) / 2 = 242, and the top stays at 32.
        Action center = delegate(){ modal.Left = Math.Max(0, (body.ClientSize.Width - modal.Width) / 2); modal.Top = 32; };
        EventHandler resize = delegate(object sender, EventArgs e){ center(); }; body.SizeChanged += resize;
        // The resize handler is removed when the editor is disposed, so body stops moving a panel
        // that no longer exists.
        modal.Disposed += delegate(object sender, EventArgs e){ body.SizeChanged -= resize; };
        EventHandler update = delegate {
            RadioButton selected = limits.First(delegate(RadioButton item){ return item.Checked; });
            bool unlimited = (selected.Tag as string) == "不限";
            bool daysOnly = (selected.Tag as string) == "按流量预付费";
            resetLabel.Visible = reset.Visible = !unlimited && resetLabel.Text == "每月重置日期";
            daysLabel.Visible = days.Visible = !unlimited && daysLabel.Text == "数据过期前的剩余天数";
            // When unlimited is chosen the date row and the cap group are hidden, so both buttons
            // move up from 388 to 238.
            foreach (Button button in new Button[]{ save, cancel }) { button.Top = unlimited ? 238 : 388; center(); }
            capGroup.Visible = !unlimited;
            // Prepaid shows the days row at 206/235 and moves the reset row out of view; the other
            // types do the reverse and put the cap group back at 308.
            if (daysOnly){ daysLabel.Top = 206; days.Top = 235; resetLabel.Top = reset.Top = -100; }
            else { resetLabel.Top = 206; reset.Top = 235; daysLabel.Top = days.Top = -100; capGroup.Top = 308; }
        };
        foreach (RadioButton item in limits) item.CheckedChanged += update;
        reset.SelectedIndexChanged += update; days.SelectedIndexChanged += update; unit.SelectedIndexChanged += update; cap.TextChanged += update;
        // Runs the layout once at open, so the editor reflects the stored limit type before the
        // user changes anything.
        update(modal, EventArgs.Empty);
    }

    /// <summary>
    /// Builds the proxy page as two sections, script and manual, each with its own save button and
    /// "已保存" status label.
    /// </summary>
    private void ShowProxySettings(Panel page)
    {
        DisplayCaption(page, "自动设置代理", 18, 0, true, 0, false);
        DisplayCaption(page, "将代理服务器用于以太网或 Wi-Fi 连接。这些设置不适用于 VPN 连接。", 18, 46, false, 0, false);
        DisplayCaption(page, "自动检测设置", 18, 88, false, 0, false);
        DisplayToggle(page, "自动检测设置", "proxyAuto", 18, 112, "关").Name = "field-proxyAuto";
        DisplayCaption(page, "使用设置脚本", 18, 153, false, 0, false);
        CheckBox useScript = DisplayToggle(page, "使用设置脚本", "useScript", 18, 177, "关"); useScript.Name = "field-useScript";
        TextBox script = BlueNetworkInput(page, "脚本设置", ReadQualemexSetting("script"), 217, false, 280, 18, Color.Black); script.Name = "field-script"; script.AccessibleName = "脚本地址";
        Label scriptSaved = TextAt(page, "", 117, 295); Button saveScript = DisplayButton(page, "保存", 18, 291, delegate(){
            // With the script toggle off, the script address is saved as empty text instead of
            // whatever is typed in the box.
            SaveQualemexSettings(new Dictionary<string, string> { { "useScript", useScript.Checked ? "开" : "关" }, { "script", useScript.Checked ? script.Text.Trim() : "" } });
            scriptSaved.Text = "已保存"; });
        saveScript.AccessibleName = "保存脚本设置";
        // Any toggle change or edit clears the "已保存" status, so it is shown only while the fields
        // match what was last saved, and the address box is editable only while the toggle is on.
        EventHandler updateScript = delegate { script.Enabled = useScript.Checked; scriptSaved.Text = ""; }; useScript.CheckedChanged += updateScript; script.TextChanged += updateScript;
        updateScript(page, EventArgs.Empty);
        DisplayCaption(page, "手动设置代理", 18, 362, true, 0, false);
        DisplayCaption(page, "将代理服务器用于以太网或 Wi-Fi 连接。这些设置不适用于 VPN 连接。", 18, 409, false, 0, false);
        DisplayCaption(page, "使用代理服务器", 18, 451, false, 0, false);
        CheckBox manual = DisplayToggle(page, "使用代理服务器", "manualProxy", 18, 475, "关"); manual.Name = "field-manualProxy";
        TextBox address = BlueNetworkInput(page, "地址", ReadQualemexSetting("proxyAddress"), 516, false, 175, 18, Color.Black); address.Name = "field-proxyAddress"; address.AccessibleName = "代理服务器地址";
        TextBox port = BlueNetworkInput(page, "端口", ReadQualemexSetting("proxyPort"), 516, false, 83, 211, Color.Black); port.Name = "field-proxyPort"; port.AccessibleName = "代理端口";
        DisplayCaption(page, "请勿对以下列条目开头的地址使用代理服务器。若有多个条目，请使用英文分号(;)来分割。", 18, 588, false, 425, false);
        // The gray frame is 2 px larger on each side than the text box, which draws its border.
        Panel bypassFrame = new Panel { Bounds = new Rectangle(18, 635, 280, 61), BackColor = Color.FromArgb(155, 155, 155) };
        TextBox bypass = new TextBox { Multiline = true, AcceptsReturn = true, BorderStyle = BorderStyle.None, BackColor = Color.White,
            Bounds = new Rectangle(2, 2, 276, 57), AccessibleName = "代理例外地址", Text = ReadQualemexSetting("proxyBypass") ?? "" };
        bypassFrame.Controls.Add(bypass); page.Controls.Add(bypassFrame);
        CheckBox bypassLocal = new CheckBox { Text = "请勿将代理服务器用于本地（Intranet）地址", Name = "field-localProxy", AccessibleName = "请勿将代理服务器用于本地（Intranet）地址", Bounds = new Rectangle(18, 709, 406, 26), Checked = ReadQualemexSetting("localProxy") == "开" };
        PaintNoticeChoice(bypassLocal, delegate { return bypassLocal.Checked; }, false); page.Controls.Add(bypassLocal);
        Label manualSaved = TextAt(page, "", 117, 765); Button saveManual = DisplayButton(page, "保存", 18, 761, delegate(){
            // Saves all five manual proxy values together as trimmed text, with the toggle and the
            // checkbox stored as "开" or "关".
            SaveQualemexSettings(new Dictionary<string, string> { { "manualProxy", manual.Checked ? "开" : "关" }, { "proxyAddress", address.Text.Trim() }, { "proxyPort", port.Text.Trim() }, { "proxyBypass", bypass.Text.Trim() }, { "localProxy", bypassLocal.Checked ? "开" : "关" } });
            manualSaved.Text = "已保存"; });
        saveManual.AccessibleName = "保存手动代理";
        EventHandler updateManual = delegate { address.Enabled = port.Enabled = bypass.Enabled = manual.Checked; bypassLocal.Enabled = manual.Checked; manualSaved.Text = ""; };
        manual.CheckedChanged += updateManual; address.TextChanged += updateManual; port.TextChanged += updateManual; bypass.TextChanged += updateManual; bypassLocal.CheckedChanged += updateManual;
        // Runs once so the fields' enabled state matches the stored manual proxy toggle when the
        // page opens.
        updateManual(page, EventArgs.Empty);
        AddQualemexSettingsHelp(QualemexSettingsRightPanel(page), 0, 94);
    }
    /// <summary>
    /// Maps a stored time zone key to its caption through the index in QualemexGradedTimeZones;
    /// null or an unknown key is returned unchanged, so older free-text values still show.
    /// </summary>
    internal static string QualemexTimeZoneCaption(string stored)
    {
        int index;
        return stored != null && QualemexGradedTimeZones.TryGetValue(stored, out index)
            ? QualemexTimeZones[index] : stored;
    }
    /// <summary>
    /// Accepts exactly three layouts: Chinese year/month/day with a full-width comma before the
    /// time, the same with an ASCII comma and space, or a dash-separated form with two-digit
    /// fields. Parsing is culture-invariant and allows surrounding whitespace; any other text
    /// returns false.
    /// </summary>
    internal static bool TryReadQualemexDate(string value, out DateTime date)
    {
        string[] formats = { "yyyy年M月d日，H:mm", "yyyy年M月d日, H:mm", "yyyy-MM-dd HH:mm" };
        return DateTime.TryParseExact(value, formats, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AllowWhiteSpaces, out date);
    }
    /// <summary>
    /// Saves a single key through the same path as multi-key saves.
    /// </summary>
    private void SaveQualemexSetting(string key, string value)
    {
        SaveQualemexSettings(new Dictionary<string, string>{{ key, value }});
    }
}
