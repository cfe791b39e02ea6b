/*
 * Builds several settings pages inside the task window: date and time, language, region and region
 * formats, plus the Windows Security shell with its section navigation. Every value goes through
 * ReadQualemexSetting and SaveQualemexSettings as strings, and most controls save as soon as they
 * change, with "开" and "关" as the on and off values. Region format choices are stored under
 * locale-scoped keys. The first time a format or the locale changes, older unscoped values are
 * copied under the active locale, and the regionFormatScoped flag is set so the unscoped keys are
 * no longer read. The date editor is an overlay drawn over a snapshot of the view. The security
 * pages share the securityBack, securityReturn, securityNavigation, securityHelp and
 * securitySection fields between the shell and the section builders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

sealed partial class WindowsTaskWindow
{
    /// <summary>
    /// The local date is captured by both button handlers, so an edit or a sync changes the value
    /// that the next click starts from, as well as the label.
    /// </summary>
    private void ShowQualemexDateTimePage(Panel page, Panel view, QualemexSettingPage definition, Action showRegion)
    {
        QualemexSideHeading(page, "当前日期和时间", 0);
        DateTime date;
        // A missing stored date, or one that cannot be read, falls back to the current clock time.
        if (!TryReadQualemexDate(ReadQualemexSetting("date"), out date)) date = DateTime.Now;
        Label current = TextAt(page, date.ToString("yyyy年MM月dd日, HH:mm", System.Globalization.CultureInfo.InvariantCulture), 20, 48);
        current.Name = "field-date";
        current.AccessibleName = "当前日期和时间";
        AddQualemexDateToggle(page, "autoTime", "自动设置时间", 89);
        AddQualemexDateToggle(page, "autoZone", "自动设置时区", 154);
        TextAt(page, "手动设置日期和时间", 20, 220);
        // The date argument is read when the button is clicked, not when the page is built, so the
        // editor opens on the latest captured value.
        Button change = ButtonAt(page, "更改", new Rectangle(20, 244, 90, 31), Color.FromArgb(204, 204, 204), Color.Black, () => ShowQualemexDateEditor(view, date, value =>
        {
            date = value;
            current.Text = date.ToString("yyyy年MM月dd日, HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            // The stored form keeps only minutes, for example 2020/11/16 9:30, while the label
            // shows the longer display form.
            SaveQualemexSettings(new Dictionary<string, string> { { "date", date.ToString("yyyy/M/d H:mm", System.Globalization.CultureInfo.InvariantCulture) } });
        }));
        change.TextAlign = ContentAlignment.MiddleCenter;
        change.Padding = Padding.Empty;
        change.AccessibleName = "手动更改日期和时间";
        TextAt(page, "同步时钟", 20, 306);
        TextAt(page, "时间服务器: time.windows.com", 20, 334).ForeColor = Color.DimGray;
        // The variable is declared before the assignment so the click lambda can refer to the
        // button it belongs to.
        Button sync = null;
        sync = ButtonAt(page, "立即同步", new Rectangle(20, 360, 90, 31), Color.FromArgb(204, 204, 204), Color.Black, () =>
        {
            // Sync starts from the stored date, not the label. It adds 48 seconds, so 9:30 becomes
            // 9:30:48, and the saved H:mm form writes that back as 9:30.
            if (!TryReadQualemexDate(ReadQualemexSetting("date"), out date)) date = DateTime.Now;
            date = date.AddSeconds(48);
            // The label and check mark updates are queued with BeginInvoke on the button's parent
            // and run after this handler; the save below runs first.
            sync.Parent.BeginInvoke((Action)(() =>
            {
                current.Text = date.ToString("yyyy年MM月dd日, HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                sync.Text = "立即同步 ✓";
            }));
            SaveQualemexSettings(new Dictionary<string, string> { { "date", date.ToString("yyyy/M/d H:mm", System.Globalization.CultureInfo.InvariantCulture) }, { "sync", "已执行" } });
        });
        sync.Name = "field-sync";
        sync.AccessibleName = "立即同步";
        sync.TextAlign = ContentAlignment.MiddleCenter;
        sync.Padding = Padding.Empty;
        // Restores the check mark when a sync was already recorded in the settings.
        if (ReadQualemexSetting("sync") == "已执行") sync.Text = "立即同步 ✓";
        TextAt(page, "时区", 20, 421);
        ComboBox zone = AddQualemexDatePicker(page, "时区", new Rectangle(20, 446, 402, 32), QualemexTimeZones);
        zone.Name = "field-zone";
        // A missing zone setting selects item 8.
        zone.SelectedItem = QualemexTimeZoneCaption(ReadQualemexSetting("zone")) ?? QualemexTimeZones[8];
        // A stored caption that is not in the list leaves SelectedIndex at -1, so index 8 is
        // forced. The save handler is attached only afterwards, so this initial selection is not
        // saved.
        if (zone.SelectedIndex < 0) zone.SelectedIndex = 8;        EventHandler saveZone = (_, __) => SaveQualemexSettings(new Dictionary<string, string> { { "zone", QualemexTimeZoneValue(zone.SelectedItem as string) } });
        zone.SelectedIndexChanged += saveZone;
        zone.SelectionChangeCommitted += saveZone;
        AddQualemexDateToggle(page, "dst", "自动调整夏令时", 506);
        TextAt(page, "在任务栏中显示其他日历", 20, 572);
        // Single throws unless the page definition has exactly one field keyed calendar.
        ComboBox calendar = AddQualemexDatePicker(page, "在任务栏中显示其他日历", new Rectangle(20, 596, 402, 32), definition.fields.Single(f => f.key == "calendar").options);
        calendar.Name = "field-calendar";
        // A null setting selects the first option. An unknown value leaves no selection, which the
        // next line corrects before the save handler is attached.
        calendar.SelectedItem = ReadQualemexSetting("calendar") ?? calendar.Items[0];
        if (calendar.SelectedIndex < 0) calendar.SelectedIndex = 0;
        calendar.SelectedIndexChanged += (_, __) => SaveQualemexSettings(new Dictionary<string, string> { { "calendar", calendar.SelectedItem as String } });
        Panel side = QualemexSettingsRightPanel(page);
        TextAt(side, "相关设置", 0, 0);
        QualemexSideLink(side, "日期、时间和区域格式设置", 26, 0).LinkClicked += (_, __) => showRegion();
        QualemexSideLink(side, "添加不同时区的时钟", 65, 0);
        AddQualemexSettingsHelp(side, 132, 226);
    }
    /// <summary>
    /// Keeps the window icon and title before ShowDeviceSettings replaces them, and puts them back
    /// before calling back.
    /// </summary>
    private void OpenTypingFromLanguage(Panel view, Action back)
    {
        Icon languageIcon = Icon;
        string languageTitle = Text;
        ShowDeviceSettings(view, "输入", () => { Icon = languageIcon; Text = languageTitle; back(); }, "返回语言");
    }
    /// <summary>
    /// The display-language picker offers a single entry. The same options action serves both the
    /// language row and the 选项 link.
    /// </summary>
    private void ShowQualemexLanguagePage(Panel page, Action options, Action region, Action typing)
    {
        DisplayCaption(page, "Windows 显示语言", 20, 0);
        ComboBox language = AddQualemexDatePicker(page, "Windows 显示语言", new Rectangle(20, 42, 435, 33), new[] { "中文（中华人民共和国）" });
        language.SelectedIndex = 0;
        DisplayCaption(page, "“设置”和“文件资源管理器”等 Windows 功能将使用此语言显示。", 20, 86, false, 440);
        DisplayCaption(page, "首选语言", 20, 154);
        DisplayCaption(page, "选择一种语言，配置键盘和其他语言选项。", 20, 196, false, 440);
        QualemexLauncherRow(page, "中文（中华人民共和国）", "默认应用语言 · 默认输入语言", "\uE8C1", new Rectangle(20, 236, 435, 54), Color.FromArgb(245, 245, 245), Color.Black, options, -1);
        DisplayLink(page, "选项", 20, 306, options).Width = 80;
        Panel side = QualemexSettingsRightPanel(page);
        TextAt(side, "相关设置", 0, 0);
        QualemexSideLink(side, "日期、时间和区域格式设置", 26, 0).LinkClicked += (_, __) => region();
        AddLanguageTypingLink(side, 65, 0, typing);
        AddQualemexSettingsHelp(side, 124, 220);
        page.AutoScrollMinSize = new Size(0, 350);
    }
    private void AddLanguageTypingLink(Panel page, int y, int x, Action typing)
    {
        QualemexSideLink(page, "拼写、键入和键盘设置", y, x).LinkClicked += (_, __) => typing();
    }
    /// <summary>
    /// Returns the stored locale, or MainlandRegionFormat when none has been saved.
    /// </summary>
    private string SelectedRegionFormat()
    {
        return ReadQualemexSetting("locale") ?? MainlandRegionFormat;
    }
    /// <summary>
    /// refresh starts as null because the country handler refers to it. It is assigned further
    /// down, before the first call to refresh() and before any user event can fire.
    /// </summary>
    private void ShowQualemexRegionPage(Panel page, QualemexSettingPage definition, QualemexSettingPage formats, Action openFormats)
    {
        var country = definition.fields.Single(f => f.key == "country");
        var localeField = definition.fields.Single(f => f.key == "locale");
        TextAt(page, country.label, 20, 0);
        DisplayCaption(page, "Windows 和应用可能会根据您所在的国家或地区向您提供本地内容。", 20, 66, false, 438);
        DisplayCaption(page, "区域格式", 20, 116);
        Label current = TextAt(page, "", 20, 162);
        DisplayCaption(page, "Windows 根据语言和区域首选项设置日期和时间的格式。", 20, 232, false, 438);
        Action refresh = null;
        ComboBox countryChoice = AddRegionPicker(page, country, 24, 435, country.options, ReadQualemexSetting(country.key) ?? country.initial);
        // A country change is saved at once, then the format previews are redrawn.
        countryChoice.SelectedIndexChanged += (_, __) => { SaveQualemexSettings(new Dictionary<string, string> { { country.key, countryChoice.SelectedItem as String } }); refresh(); };
        string selected = SelectedRegionFormat();
        // The recommended entry is selected when no locale was ever saved or when the
        // localeRecommended flag is "开".
        bool recommended = ReadQualemexSetting("locale") == null || ReadQualemexSetting("localeRecommended") == "开";
        // The order is: recommended entry, then the field options, then the current locale.
        // Appending the current locale keeps a stored locale that is outside the list selectable,
        // and Distinct drops later duplicates while keeping the first ones in order.
        var options = new[] { RecommendedRegionFormat }.Concat(localeField.options).Concat(new[] { selected }).Distinct();
        ComboBox localeChoice = AddRegionPicker(page, localeField, 185, 435, options, recommended ? RecommendedRegionFormat : selected);
        DisplayCaption(page, "区域格式数据", 20, 280);
        DisplayCaption(page, "选择“更改数据格式”以切换此区域支持的日历、日期和时间格式。", 20, 317, false, 438);
        Dictionary<string, Label> previews = new Dictionary<string, Label>();
        // Preview rows start at 361 and are 25 pixels apart. The link below sits 11 pixels under
        // the last row, and the scroll height allows 43.
        int y = 361;
        foreach (QualemexSettingField format in formats.fields)
        {
            TextAt(page, format.label, 20, y);
            Label preview = TextAt(page, "", 125, y);
            previews.Add(format.key, preview);
            y += 25;
        }
        refresh = () =>
        {
            // Choosing the recommended entry reads previews with MainlandRegionFormat.
            string locale = localeChoice.SelectedItem as string == RecommendedRegionFormat ? MainlandRegionFormat : localeChoice.SelectedItem as string;
            foreach (QualemexSettingField format in formats.fields) previews[format.key].Text = ReadRegionFormat(format, locale);
        };
        localeChoice.SelectedIndexChanged += (_, __) =>
        {
            // The resolved locale is saved together with the recommended flag, so the choice can
            // be restored as "recommended" rather than as the mainland entry.
            SaveQualemexSettings(new Dictionary<string, string>
            {
                { "locale", localeChoice.SelectedItem as string == RecommendedRegionFormat ? MainlandRegionFormat : localeChoice.SelectedItem as string },
                { "localeRecommended", localeChoice.SelectedItem as String == RecommendedRegionFormat ? "开" : "关" }
            });
            // This runs after the new locale is saved, so any unscoped values still present are
            // copied under the newly chosen locale.
            KeepRegionFormatOverrides(formats, localeChoice.SelectedItem as string == RecommendedRegionFormat ? MainlandRegionFormat : localeChoice.SelectedItem as string);
            refresh();
        };
        refresh();
        DisplayLink(page, "更改数据格式", 20, y + 11, openFormats).Width = 160;
        page.AutoScrollMinSize = new Size(0, y + 43);
    }
    /// <summary>
    /// The locale is fixed when the page opens, and every picker reads and writes that locale's
    /// scoped keys.
    /// </summary>
    private void ShowQualemexRegionFormats(Panel view, QualemexSettingPage formats)
    {
        // Going back rebuilds the region page through BeginInvoke, so it runs after the current
        // handler returns.
        QualemexScrollPanel content = PersonalizationSubpage(view, formats.title, "返回区域", () => view.BeginInvoke((Action)(() => ShowQualemexSettings(view, "区域", 0))), () => ShowQualemexSettingsLauncher(view, true));
        string locale = SelectedRegionFormat();
        int y = 18;
        foreach (QualemexSettingField field in formats.fields)
        {
            // Keys ending in Date or Time get 格式 added to their label; for example, a shortDate
            // field's label gains that suffix.
            string label = field.key.EndsWith("Date", StringComparison.Ordinal) || field.key.EndsWith("Time", StringComparison.Ordinal) ? field.label + "格式" : field.label;
            TextAt(content, label, 20, y);
            string selected = ReadRegionFormat(field, locale);
            // The locale default is listed first and the current value last. The regionCalendar
            // field leaves out its own options, so it offers only the default and the current
            // value.
            ComboBox choice = AddRegionPicker(content, field, y + 25, 264, new[] { RegionFormatDefault(field, locale) }.Concat(field.key == "regionCalendar" ? new string[0] : field.options).Concat(new[] { selected }).Distinct(), selected);
            choice.FormattingEnabled = true;
            // Only the displayed text changes: an item such as 上午9:30 shows as 上午 9:30, while
            // SelectedItem keeps the stored form.
            choice.Format += (_, e) => e.Value = RegionFormatCaption((string)e.ListItem);
            // Unscoped values are first moved under the locale, since saving under the scoped key
            // and setting the flag stops the unscoped keys from being read afterwards.
            choice.SelectedIndexChanged += (_, __) => { KeepRegionFormatOverrides(formats, locale); SaveQualemexSettings(new Dictionary<string, string> { { RegionFormatKey(locale, field.key), choice.SelectedItem as string }, { "regionFormatScoped", "开" } }); };
            // Each field takes 87 pixels: the label, then the picker 25 pixels below it.
            y += 87;
        }
        content.AutoScrollMinSize = new Size(0, y);
    }
    /// <summary>
    /// A selected value that is not in options leaves the picker with no selection. Callers attach
    /// their handlers after this returns, so the initial selection saves nothing.
    /// </summary>
    private static ComboBox AddRegionPicker(Control parent, QualemexSettingField field, int y, int width, IEnumerable<string> options, string selected)
    {
        var choice = new QualemexDateComboBox(true, false) { AccessibleName = field.label, Name = "field-" + field.key, Bounds = new Rectangle(20, y, width, 33), ClosedSelectionHeight = 24, SelectionColor = Color.FromArgb(168, 215, 245) };
        choice.Items.AddRange(options.ToArray());
        choice.SelectedItem = selected;
        parent.Controls.Add(choice);
        return choice;
    }
    /// <summary>
    /// For example, locale L and key shortDate give "regionFormat/L/shortDate".
    /// </summary>
    private static string RegionFormatKey(string locale, string key)
    {
        return "regionFormat/" + locale + "/" + key;
    }
    /// <summary>
    /// Runs at most once, because it returns as soon as regionFormatScoped is "开". Non-empty
    /// unscoped values are copied under the given locale, and the flag is written in the same save.
    /// Empty values are skipped, so those fields fall back to the locale default.
    /// </summary>
    private void KeepRegionFormatOverrides(QualemexSettingPage formats, string locale)
    {
        if (ReadQualemexSetting("regionFormatScoped") == "开") return;
        var saved = new Dictionary<string, string> { { "regionFormatScoped", "开" } };
        foreach (QualemexSettingField field in formats.fields)
        {
            string value = ReadQualemexSetting(field.key);
            if (!string.IsNullOrEmpty(value)) saved[RegionFormatKey(locale, field.key)] = value;
        }
        SaveQualemexSettings(saved);
    }
    /// <summary>
    /// Looks up the scoped key first. It reads the unscoped key only while the migration has not
    /// yet happened, and otherwise uses the locale default.
    /// </summary>
    private string ReadRegionFormat(QualemexSettingField field, string locale)
    {
        string value = ReadQualemexSetting(RegionFormatKey(locale, field.key));
        if (value == null && ReadQualemexSetting("regionFormatScoped") != "开") value = ReadQualemexSetting(field.key);
        // Turns the spaced short time 上午 9:30 into 上午9:30, the same form RegionFormatDefault
        // returns for shortTime.
        if (field.key == "shortTime" && value == "上午 9:30") value = "上午9:30";
        return string.IsNullOrEmpty(value) ? RegionFormatDefault(field, locale) : value;
    }
    private static string RegionFormatCaption(string value)
    {
        // Inserts exactly one space after the first two characters. 上午9:30 and 上午 9:30 both give
        // 上午 9:30; other values are returned unchanged.
        return value.StartsWith("上午", StringComparison.Ordinal) ? "上午 " + value.Substring(2).TrimStart() : value;
    }
    private static string RegionFormatDefault(QualemexSettingField field, string locale)
    {
        // The mainland locale and every locale other than the three named below use the field's
        // first option.
        if (locale == MainlandRegionFormat) return field.options[0];
        var singapore = locale == "中文（简体，新加坡）";
        var macau = locale == "中文（简体汉字，澳门特别行政区）";
        var hongKong = locale == "中文（简体汉字，香港特别行政区）";
        if (!singapore && !macau && !hongKong) return field.options[0];
        // The three listed locales share their week, date and time defaults. Singapore differs
        // only in the calendar name and in keeping the first long-date option.
        switch (field.key)
        {
            case "regionCalendar": return singapore ? "西历" : "公历";
            case "week": return "星期日";
            case "shortDate": return "11/16/2020";
            case "longDate": return singapore ? field.options[0] : "2020年11月16日星期一";
            case "shortTime": return "上午9:30";
            case "longTime": return "上午 9:30:10";
            default: return field.options[0];
        }
    }
    /// <summary>
    /// Checked is set in the initializer, before CheckedChanged is subscribed, so building the
    /// toggle writes nothing.
    /// </summary>
    private void AddQualemexDateToggle(Panel page, string key, string label, int y)
    {
        TextAt(page, label, 20, y);
        NetworkToggle toggle = new NetworkToggle
        {
            BackColor = Color.White,
            Bounds = new Rectangle(20, y + 24, 85, 25),
            Name = "field-" + key,
            AccessibleName = label,
            Checked = ReadQualemexSetting(key) == "开"
        };
        toggle.CheckedChanged += (_, __) => SaveQualemexSettings(new Dictionary<string, string> { { key, toggle.Checked ? "开" : "关" } });
        page.Controls.Add(toggle);
    }
    private void ShowQualemexDateEditor(Panel view, DateTime current, Action<DateTime> save)
    {        Control[] underlying = view.Controls.Cast<Control>().Where(c => c.Visible).ToArray();
        Bitmap frozen = new Bitmap(view.ClientSize.Width, view.ClientSize.Height);
        view.DrawToBitmap(frozen, new Rectangle(Point.Empty, view.ClientSize));
        // Washes the snapshot with white at alpha 170, so the page looks dimmed behind the dialog.
        using (Graphics graphics = Graphics.FromImage(frozen))
        using (SolidBrush screen = new SolidBrush(Color.FromArgb(170, Color.White)))
            graphics.FillRectangle(screen, new Rectangle(Point.Empty, frozen.Size));        QualemexDateOverlay shield = new QualemexDateOverlay { Dock = DockStyle.Fill, BackgroundImage = frozen, BackgroundImageLayout = ImageLayout.Stretch };
        // The snapshot bitmap lives exactly as long as the overlay that shows it.
        shield.Disposed += (_, __) => frozen.Dispose();
        Panel dialog = new Panel { Size = new Size(678, 353), BackColor = Color.White, Name = "qualemex-date-editor" };
        dialog.Paint += (_, e) => e.Graphics.DrawLine(Pens.DodgerBlue, 0, 1, 677, 1);
        Label title = TextAt(dialog, "更改日期和时间", 7, 6);
        title.Font = new Font(Font.FontFamily, 9, FontStyle.Bold);
        Panel panel = new Panel { Bounds = new Rectangle(1, 31, 676, 321), BackColor = Color.FromArgb(0, 103, 179), ForeColor = Color.White };
        dialog.Controls.Add(panel);
        Label heading = TextAt(panel, "更改日期和时间", 28, 20);
        heading.Font = new Font(Font.FontFamily, 17);
        TextAt(panel, "日期", 28, 67);
        // The year range is at least 1900 to 2100 and widens to include the current year, so
        // current.Year - firstYear is always a valid index.
        TextAt(panel, "时间", 28, 158);        int firstYear = Math.Min(1900, current.Year), lastYear = Math.Max(2100, current.Year);
        ComboBox year = AddQualemexDatePicker(panel, "年", new Rectangle(28, 94, 104, 32), Enumerable.Range(firstYear, lastYear - firstYear + 1).Select(n => n + "年"));
        ComboBox month = AddQualemexDatePicker(panel, "月", new Rectangle(155, 94, 155, 32), Enumerable.Range(1, 12).Select(n => n + "月"));
        ComboBox day = AddQualemexDatePicker(panel, "日", new Rectangle(332, 94, 104, 32), new string[0]);
        ComboBox hour = AddQualemexDatePicker(panel, "小时", new Rectangle(28, 185, 104, 32), Enumerable.Range(0, 24).Select(n => n.ToString()));
        ComboBox minute = AddQualemexDatePicker(panel, "分钟", new Rectangle(155, 185, 104, 32), Enumerable.Range(0, 60).Select(n => n.ToString("00")));
        year.SelectedIndex = current.Year - firstYear;
        month.SelectedIndex = current.Month - 1;
        hour.SelectedIndex = current.Hour;
        minute.SelectedIndex = current.Minute;
        // Rebuilds the day list for the selected year and month and clamps the preferred day to
        // it. Year and month changes pass 30: picking February 2021 gives 28 days and selects 28日,
        // while a 31-day month selects 30日.
        Action<int> refreshDays = preferred =>
        {
            int days = DateTime.DaysInMonth(firstYear + year.SelectedIndex, month.SelectedIndex + 1);
            day.Items.Clear();
            for (int n = 1; n <= days; n++) day.Items.Add(n + "日");
            day.SelectedIndex = Math.Min(preferred, days) - 1;
        };
        // The first fill keeps the current day. The year and month handlers are attached
        // afterwards, so setting their initial indexes above does not reset the day.
        refreshDays(current.Day);
        year.SelectedIndexChanged += (_, __) => refreshDays(30);
        month.SelectedIndexChanged += (_, __) => refreshDays(30);
        // Apply, cancel and the overlay's Cancel all use this. Disposing the overlay also frees
        // the snapshot, the recorded controls are shown again, and focus returns to the view.
        Action close = () =>
        {
            shield.Dispose();
            foreach (Control item in underlying) item.Visible = true;
            view.Focus();
        };
        Button apply = AddQualemexDateEditorButton(panel, "更改", 462, () =>
        {
            // Seconds are always zero. Each index maps to its value: year offset from firstYear,
            // month and day plus one, and hour and minute as they are.
            DateTime updated = new DateTime(firstYear + year.SelectedIndex, month.SelectedIndex + 1, day.SelectedIndex + 1, hour.SelectedIndex, minute.SelectedIndex, 0);
            save(updated);
            close();
        });
        // The highlight border follows focus. It starts highlighted because apply receives focus
        // once the overlay is shown.
        apply.FlatAppearance.BorderColor = Color.FromArgb(255, 218, 122);
        apply.LostFocus += (_, __) => apply.FlatAppearance.BorderColor = Color.White;
        apply.GotFocus += (_, __) => apply.FlatAppearance.BorderColor = Color.FromArgb(255, 218, 122);
        AddQualemexDateEditorButton(panel, "取消", 572, close);
        shield.Cancel = close;
        // Centres the dialog. Vertically, the top edge stops at 0 when the overlay is shorter than
        // the dialog. The position is reapplied whenever the overlay is resized.
        shield.Controls.Add(dialog);        Action position = () => dialog.Location = new Point((shield.ClientSize.Width - dialog.Width) / 2, Math.Max(0, (shield.ClientSize.Height - dialog.Height) / 2));
        shield.Resize += (_, __) => position();
        // The underlying controls are hidden before the overlay is added, so only the dimmed
        // snapshot shows behind the dialog.
        foreach (Control item in underlying) item.Visible = false;
        view.Controls.Add(shield);
        shield.BringToFront();
        // Positioning happens after the overlay is docked into the view, so ClientSize reflects
        // the view's size.
        position();
        apply.Focus();
    }
    private Button AddQualemexDateEditorButton(Panel parent, string label, int x, Action action)
    {
        // Both editor buttons share the same row, size and colours, with a 2-pixel white border
        // that the apply button's focus handlers recolour.
        Button button = ButtonAt(parent, label, new Rectangle(x, 262, 94, 36), WindowsBlue, Color.White, action);
        button.TextAlign = ContentAlignment.MiddleCenter;
        button.Padding = Padding.Empty;
        button.FlatAppearance.BorderColor = Color.White;
        button.FlatAppearance.BorderSize = 2;
        return button;
    }
    private static ComboBox AddQualemexDatePicker(Control parent, string name, Rectangle bounds, IEnumerable<string> choices)
    {
        // No item is selected here, so each caller sets the starting selection.
        QualemexDateComboBox picker = new QualemexDateComboBox(false, false) { AccessibleName = name, Bounds = bounds };
        picker.Items.AddRange(choices.ToArray());
        parent.Controls.Add(picker);
        return picker;
    }
    /// <summary>
    /// The inverse of QualemexTimeZoneCaption: a graded zone's caption gives its stored key, any
    /// other caption is stored as it is.
    /// </summary>
    private static string QualemexTimeZoneValue(string caption)
    {
        // Scans the graded zones in order and returns the key of the first one whose caption
        // matches.
        foreach (KeyValuePair<string, int> zone in QualemexGradedTimeZones) if (QualemexTimeZones[zone.Value] == caption) return zone.Key;
        return caption;
    }
    private string SecurityEnvironment
    {
        // Returns "security" when the current question's environment is security; otherwise it
        // returns QualemexSecurityEnvironment.
        get { return question.environment == "security" ? "security" : QualemexSecurityEnvironment; }
    }
    /// <summary>
    /// Clears the view and rebuilds the whole shell, replacing securityBack, securityNavigation and
    /// securityHelp before the initial section opens.
    /// </summary>
    private void ShowQualemexSecurity(Panel view, string initial = "主页")
    {
        Clear(view);
        Text = QualemexSettingsTitle;
        Panel sidebar = new Panel { Dock = DockStyle.Left, Width = 324, BackColor = Color.White };
        Panel chrome = new Panel { Dock = DockStyle.Top, Height = 82, BackColor = Color.White };
        // The back button does nothing until a section builder sets securityReturn.
        securityBack = ButtonAt(chrome, "←", new Rectangle(8, 2, 42, 33), chrome.BackColor, Color.Black, () => { if (securityReturn != null) securityReturn(); });
        securityBack.AccessibleName = "←  返回";
        TextAt(chrome, "Windows 安全中心", 60, 12);
        FlowLayoutPanel navigation = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = Color.White, Padding = new Padding(0, 11, 0, 0) };
        securityNavigation = navigation;
        QualemexScrollPanel content = new QualemexScrollPanel { Dock = DockStyle.Fill, BackColor = Color.White, Name = "qualemex-protection-content" };
        // names and symbols are parallel arrays of eight entries each, walked together through the
        // index i.
        string[] names = { "主页", "病毒和威胁防护", "帐户保护", "防火墙和网络保护", "应用和浏览器控制", "设备安全性", "设备性能和运行状况", "家庭选项" };
        string[] symbols = { "\uE80F", "\uEA18", "\uE77B", "\uE701", "\uE737", "\uE770", "\uE95E", "\uE716" };
        int i = 0;
        foreach (string section in names)
        {
            string symbol = symbols[i++];
            LinkLabel tab = new LinkLabel { Text = section, AccessibleName = section + "导航", AutoSize = false, Width = 324, Height = 48, Margin = Padding.Empty, TextAlign = ContentAlignment.MiddleLeft, LinkColor = Color.FromArgb(35, 35, 35), LinkBehavior = LinkBehavior.HoverUnderline, Padding = new Padding(34, 0, 0, 0) };
            // Each tab gets its own paint-state object, which carries the tab's glyph.
            tab.Paint += new SecurityTabState { tab = tab, symbol = symbol, referenceSymbol = -1 }.OnTabPaint;
            // Each tab's handler captures its own section name and opens that section in the
            // shared content panel.
            tab.LinkClicked += (_, __) => OpenQualemexSecurityPage(content, section);
            navigation.Controls.Add(tab);
        }
        Panel help = new Panel { Size = new Size(324, 420), BackColor = Color.White };
        securityHelp = help;
        AddSecurityHelp(help, 78, "有什么疑问？", "获取帮助");
        AddSecurityHelp(help, 174, "帮助改进 Windows 安全中心", "向我们提供反馈");
        TextAt(help, "更改你的隐私设置", 12, 270);
        help.Controls.Add(new Label { Text = "查看和更改 Windows 10 设备的隐私设置。", ForeColor = Color.DimGray, Bounds = new Rectangle(12, 303, 268, 37) });
        AddSecurityHelp(help, 318, "", "隐私设置");
        AddSecurityHelp(help, 345, "", "隐私仪表板");
        // Docking is laid out from the last-added control first. So chrome takes the top before
        // navigation fills the rest, and sidebar takes the left before content fills the view.
        AddSecurityHelp(help, 372, "", "隐私声明");        sidebar.Controls.Add(navigation);
        sidebar.Controls.Add(chrome);
        // The help panel is a child of the content panel, and LayoutQualemexSecurityHelp pins it
        // to the visible area.
        content.Controls.Add(help);
        view.Controls.Add(content);
        view.Controls.Add(sidebar);
        // The help panel is repositioned whenever the content panel changes size.
        EventHandler resize = (_, __) => LayoutQualemexSecurityHelp(content, help);
        content.SizeChanged += resize;
        // The shared field is cleared only while it still refers to this panel, so a panel from a
        // later rebuild is left in place.
        help.Disposed += (_, __) => { if (securityHelp == help) securityHelp = null; };
        OpenQualemexSecurityPage(content, initial);
    }
    private void LayoutQualemexSecurityHelp(Panel content, Panel help)
    {
        // Help shows only when the window's client width is at least 1010 and the selected section
        // is not the home page.
        help.Visible = ClientSize.Width >= 1010 && securitySection != "主页";
        // Right-aligns the panel, leaving room for a vertical scroll bar, and clamps at 0. For
        // example, a content width of 1000, a help width of 324 and a 17-pixel bar give x = 659.
        int x = Math.Max(0, content.Width - help.Width - SystemInformation.VerticalScrollBarWidth);
        // AutoScrollPosition is zero or negative once scrolled, so adding it keeps the panel at
        // the top right of what is on screen.
        help.Location = new Point(x + content.AutoScrollPosition.X, content.AutoScrollPosition.Y);
        help.BringToFront();
    }
    private void OpenQualemexSecurityPage(Panel content, string name)
    {
        // Three sections have their own builders. Every other name gets a generic subpage whose
        // back action returns to the overview, plus a side page, with its tab selected first.
        if (name == "主页") ShowQualemexSecurityOverview(content);
        else if (name == "病毒和威胁防护") ShowQualemexVirusProtection(content);
        else if (name == "防火墙和网络保护") ShowQualemexFirewall(content);
        else
        {
            SelectQualemexSecuritySection(name);
            SecuritySubpage(content, name, new OverviewBackState { owner = this, content = content }.ShowOverview, null);
            ShowQualemexProtectionSidePage(content, name);
        }
    }
    private void SelectQualemexSecuritySection(string name)
    {
        securitySection = name;
        foreach (Control control in securityNavigation.Controls)
        {
            LinkLabel tab = control as LinkLabel;
            if (tab == null) continue;
            // Tag becomes true only on the tab whose text matches. Invalidate makes every tab
            // repaint with its new Tag.
            tab.Tag = tab.Text == name;
            tab.Invalidate();
        }
    }
    private void ShowQualemexSecurityOverview(Panel view)
    {
        // The home section is selected before the page is reset, so securitySection already reads
        // 主页 for anything that checks it during the rebuild.
        SelectQualemexSecuritySection("主页");
        ResetQualemexSecurityPage(view);
        view.BackColor = Color.FromArgb(250, 250, 250);
        securityBack.Enabled = true;
        // From the overview, the back button opens the update launcher.
        securityReturn = new UpdateLauncherState { owner = this, view = view }.ShowUpdateLauncher;
        Heading(view, "安全性概览", 20, 20);
        SecurityText(view, "了解设备当前的安全性和运行情况并采取必要操作。", 20, 78);
        ShowQualemexSecurityCards(view);
    }
}
