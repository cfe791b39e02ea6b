/*
 * A Windows Forms window that imitates a web mail client for typing practice, built as a fixed
 * header, a left navigation column and one content panel, page, whose children are swapped for
 * each screen. Every screen method (home, folder list, message view, compose, contacts, settings)
 * starts with BeginPage, which saves an open compose form as a draft and disposes the previous
 * screen before building the next. Folder contents come from the readFolder delegate, while the
 * draft, the contact history and the settings are JSON files under folder, and Send writes message
 * files into a local pickup directory through SmtpClient. The imported flag picks a classic skin,
 * which also loads and saves stored preferences, or a simpler modern one. The compose fields,
 * attachment and composing are shared by Compose, SaveDraft, Send and the FormClosing handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;

/// <summary>
/// The form owns every screen, but only one screen's controls live inside page at a time, so any
/// control a screen builds is disposed the next time BeginPage runs.
/// </summary>
internal sealed class PracticeMailbox : Form {
    /// <summary>
    /// Preferences file name, resolved against folder; it is read only in classic mode and written
    /// by the settings page.
    /// </summary>
    private const string MailSettingsFile = "邮箱设置.json";
    /// <summary>
    /// Root directory of the practice mailbox: subdirectories named after mail folders hold message
    /// files and their ".unread" marker files, and the draft, history and settings JSON files sit
    /// directly in it.
    /// </summary>
    private readonly string folder;
    /// <summary>
    /// Chooses the classic skin; it also gates loading preferences, paging by the stored page size,
    /// the summary and size columns, and contact history.
    /// </summary>
    private readonly bool importedMailbox;
    /// <summary>
    /// Given a folder name, returns that folder's messages; ListFolder catches exceptions from it
    /// and shows an empty list, while Contacts calls it without a handler.
    /// </summary>
    private readonly Func<string, Message[]> readFolder;
    /// <summary>
    /// Host for the current screen; screens dock their controls into it, and BeginPage empties it.
    /// </summary>
    private readonly Panel page = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
    private readonly Color frame = Color.FromArgb(139, 183, 231), ink = Color.FromArgb(13, 44, 82), toolbar = Color.FromArgb(195, 217, 240);
    private readonly Label accountCaption;
    private readonly Image logo, banner, navIcons, classicTools, classicIndicators;
    private readonly Icon classicIcon;
    private readonly TextBox search = new TextBox { AccessibleName = "邮件搜索", Dock = DockStyle.Fill };
    private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
    /// <summary>
    /// Starts empty so every MailPreference call falls back to its default in modern mode; after a
    /// successful save it is replaced by the merged dictionary rather than edited in place.
    /// </summary>
    private Dictionary<string, string> mailboxPreferences = new Dictionary<string, string>();
    /// <summary>
    /// These stay null until Compose first runs; bcc is only created in classic mode, which is why
    /// SaveDraft and Send test it for null, and SaveDraft only runs while composing is true so the
    /// other fields exist then.
    /// </summary>
    private TextBox to, cc, bcc, subject, body;
    /// <summary>
    /// Full path of the single attached file, or null when there is none.
    /// </summary>
    private string attachment;
    /// <summary>
    /// True from the end of Compose until a send succeeds or the compose screen is left; while
    /// true, BeginPage and FormClosing first try to save the draft and stop if that fails.
    /// </summary>
    private bool composing;

    /// <summary>
    /// Carries one message; the draft file is this type serialized by JavaScriptSerializer, so the
    /// lower-case property names are also the JSON keys. file is a name inside a folder directory
    /// used to build move, delete and marker paths, and day is compared as text with today's date
    /// in yyyy/MM/dd form.
    /// </summary>
    internal sealed class Message {
        public string file { get; set; }
        public string subject { get; set; }
        public string to { get; set; }
        public string cc { get; set; }
        public string bcc { get; set; }
        public string body { get; set; }
        public string day { get; set; }
        public string[] attachments { get; set; }
    }

    /// <summary>
    /// Native SendMessage with a string lParam, declared only so Cue can send the cue-banner
    /// message.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Unicode)]
    private static extern IntPtr SendMessage(IntPtr handle, int message, IntPtr wParam, string text);

    /// <summary>
    /// readFolder returns the messages of a named folder. imported selects the classic look and
    /// enables the stored settings.
    /// </summary>
    internal PracticeMailbox(string folder, Func<string, Message[]> readFolder, bool imported) {
        // Preferences must be loaded first, because the title caption and later screens read them
        // through MailPreference.
        this.folder = folder; this.readFolder = readFolder; importedMailbox = imported;
        LoadMailboxPreferences();
        Text = imported ? "QQ邮箱" : "QQ邮箱（模拟环境）";
        ClientSize = imported ? new Size(1008, 615) : new Size(1030, 650);
        MinimumSize = new Size(730, 485);
        StartPosition = FormStartPosition.CenterParent;
        AutoScaleMode = AutoScaleMode.None;
        Font = imported ? new Font("Tahoma", 9.5F) : new Font("Microsoft YaHei UI", 9);
        BackColor = Color.White; ForeColor = ink;
        logo = Art(imported ? "MailClassicHeader.png" : "MailWordmark.png");
        banner = Art(imported ? "MailClassicBanner.png" : "MailHomeBanner.png");
        // The classic-only images and icon are loaded together, so Dispose can use navIcons being
        // non-null as the sign that all four need disposing.
        if (imported) { navIcons = Art("MailClassicNav.png"); classicTools = Art("MailClassicTools.png"); classicIndicators = Art("MailClassicIndicators.png"); using (var stream = typeof(PracticeMailbox).Assembly.GetManifestResourceStream("MailClassicIcon.ico")) classicIcon = new Icon(stream); Icon = classicIcon; }
        var header = new Panel { Dock = DockStyle.Top, Height = 68, BackColor = Color.White };
        if (imported) Gradient(header, Color.FromArgb(82, 85, 90), Color.FromArgb(45, 50, 56));
        var wordmark = new PictureBox { Image = logo, SizeMode = PictureBoxSizeMode.Zoom, Bounds = imported ? new Rectangle(16, 0, 189, 69) : new Rectangle(12, 10, 186, 47), AccessibleName = "QQ邮箱" };
        header.Controls.Add(wordmark);
        // The caption shows "nickname <account>" from preferences and is refreshed after settings
        // are saved.
        accountCaption = Label(MailIdentity(), imported ? 220 : 217, imported ? 14 : 8, 360, 23);
        if (imported) { accountCaption.BackColor = Color.Transparent; accountCaption.ForeColor = Color.Gainsboro; }
        header.Controls.Add(accountCaption);
        var home = Nav("邮箱首页", Home);
        if (imported) {
            var links = new FlowLayoutPanel { Location = new Point(218, 34), AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, BackColor = Color.Transparent, Margin = Padding.Empty, Padding = Padding.Empty };
            Button settings = Nav("设置", MailboxSettings);
            Button[] linkButtons = { home, settings };
            // Each header link is sized to its measured text plus 7 pixels and followed by a "|"
            // separator label.
            for (int item = 0; item < linkButtons.Length; item++) {
                Button link = linkButtons[item];
                HeaderLink(link);
                link.Size = new Size(TextRenderer.MeasureText(link.Text, Font).Width + 7, 22);
                links.Controls.Add(link);
                links.Controls.Add(new Label { Text = "|", ForeColor = Color.Gainsboro, TextAlign = ContentAlignment.MiddleCenter, Size = new Size(11, 22), Margin = Padding.Empty });
            }
            // The skin entry is a plain label, so it looks like a link but does nothing when
            // clicked.
            links.Controls.Add(new Label { Text = "换肤", ForeColor = Color.Gainsboro, TextAlign = ContentAlignment.MiddleLeft, Size = new Size(TextRenderer.MeasureText("换肤", Font).Width + 7, 22), Margin = Padding.Empty });
            header.Controls.Add(links);
        } else { home.Bounds = new Rectangle(207, 34, 92, 26); header.Controls.Add(home); }
        var tools = new FlowLayoutPanel { Dock = DockStyle.Right, Width = imported ? 270 : 226, Padding = new Padding(4), FlowDirection = FlowDirection.TopDown, BackColor = Color.Transparent };
        // Close raises FormClosing, whose handler may cancel the close if an open draft cannot be
        // saved; in classic mode the size is reset below once the button moves into the utility
        // row.
        var logout = Nav("退出", Close); logout.Size = new Size(imported ? 256 : 210, 24); logout.TextAlign = ContentAlignment.MiddleRight;
        if (imported) HeaderLink(logout);
        if (imported) {
            var utility = new FlowLayoutPanel { Width = 256, Height = 28, FlowDirection = FlowDirection.RightToLeft, WrapContents = false, BackColor = Color.Transparent, Margin = Padding.Empty };
            logout.Size = new Size(53, 24);
            utility.Controls.Add(logout);
            foreach (string text in new[] { "帮助中心", "反馈建议" })
                utility.Controls.Add(new Label { Text = text + " |", AutoSize = true, ForeColor = Color.Gainsboro, Margin = new Padding(3, 5, 0, 0) });
            tools.Controls.Add(utility);
        } else tools.Controls.Add(logout);
        var searchPanel = new Panel { Width = imported ? 256 : 210, Height = 23 };
        searchPanel.Controls.Add(search);
        var find = new Button { Text = "搜索", Dock = DockStyle.Right, Width = 49, FlatStyle = FlatStyle.System };
        // Shared by the search button and the Enter key; the trimmed text becomes the filter, and
        // because IndexOf with an empty string returns 0, searching with blank text lists every
        // sent message.
        Action findMail = () => ListFolder("搜索结果", search.Text.Trim());
        find.Click += (_, __) => findMail();
        // The modern skin gets a search button; the classic skin gets a drawn magnifier panel and
        // a cue banner instead, so only Enter starts a search there.
        if (!imported) searchPanel.Controls.Add(find); else {
            var icon = new Panel { Dock = DockStyle.Left, Width = 20, BackColor = Color.White };
            icon.Paint += (_, e) => DrawIndicator(e.Graphics, 4, 1, 1, 17);
            searchPanel.BackColor = Color.White; searchPanel.Padding = new Padding(1, 2, 1, 0); searchPanel.Margin = new Padding(3, 7, 0, 0);
            searchPanel.Controls.Add(icon);
            search.BorderStyle = BorderStyle.None;
            search.AccessibleDescription = "邮件全文搜索，按回车搜索";
            Cue(search, "邮件全文搜索...");
        }
        tools.Controls.Add(searchPanel);
        header.Controls.Add(tools);
        if (imported) {
            tools.BringToFront();
            // Keeps the caption from running under the right-hand tools: width is what remains
            // after the tools and an 8 pixel gap, capped at 360 and at least 1. With a 700 pixel
            // header, 700 - 270 - 220 - 8 gives 202.
            header.SizeChanged += (_, __) => accountCaption.Width = Math.Max(1, Math.Min(360, header.ClientSize.Width - tools.Width - accountCaption.Left - 8));
        }
        // SuppressKeyPress stops the Return key from also reaching the TextBox after the search
        // runs.
        search.KeyDown += (_, e) => { if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; findMail(); } };

        var content = new Panel { Dock = DockStyle.Fill, BackColor = imported ? Color.FromArgb(205, 205, 205) : frame, Padding = imported ? new Padding(0, 0, 6, 5) : new Padding(6, 6, 4, 4) };
        var left = new Panel { Dock = DockStyle.Left, Width = imported ? 187 : 197, Padding = imported ? new Padding(0, 0, 1, 0) : new Padding(0, 0, 10, 0), BackColor = content.BackColor };
        // Fixed 110 pixel strip for the three large buttons added by AddMain; folders fills the
        // rest of the left column.
        var mainList = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 110, Padding = imported ? new Padding(0, 5, 0, 0) : Padding.Empty, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = imported ? classicSidebar : Color.White };
        var folders = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, BackColor = imported ? classicSidebar : Color.White, Padding = imported ? new Padding(17, 5, 0, 0) : new Padding(3, 5, 0, 0) };
        // Order matters in classic mode: AddMain takes the icon row from the current child count,
        // so these three buttons use rows 0, 1 and 2 of the navigation sprite.
        AddMain(mainList, "写信", "\uE70F", Compose);
        AddMain(mainList, "收信", "\uE896", () => ListFolder("收件箱"));
        AddMain(mainList, "通讯录", "\uE77B", Contacts);
        // Only the inbox, sent, deleted and trash names map to real directories in ListFolder; the
        // others always list as empty.
        foreach (string name in new[] { "收件箱", "星标邮件", "群邮件", "草稿箱", "已发送", "已删除", "垃圾箱" }) {
            var button = Nav(name, () => ListFolder(name));
            button.Size = new Size(161, imported ? 25 : 24);
            if (imported) {
                button.BackColor = classicSidebar;
                if (name == "已发送") button.Font = new Font(Font, FontStyle.Bold);
                if (name == "星标邮件") button.Paint += (_, e) => DrawIndicator(e.Graphics, 0, 59, 4, 17);
                if (name == "垃圾箱") {
                    var panel = new Panel { Size = button.Size, Margin = Padding.Empty };
                    button.Dock = DockStyle.Fill;
                    // Opens the trash with clearTrash set, so ListFolder asks for confirmation
                    // before deleting anything.
                    var clear = Nav("[清空]", () => ListFolder("垃圾箱", null, 0, null, true)); clear.Size = new Size(56, 25);
                    clear.Dock = DockStyle.Right; clear.Padding = Padding.Empty;
                    clear.ForeColor = SystemColors.GrayText; clear.BackColor = classicSidebar;
                    // The trash button and its clear link share a wrapper panel, so continue skips
                    // adding the bare button a second time.
                    panel.Controls.Add(button); panel.Controls.Add(clear); folders.Controls.Add(panel); continue;
                }
            }
            folders.Controls.Add(button);
        }
        if (imported) {
            folders.Controls.Add(new Label { Text = "QQ邮箱订阅", Height = 25, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(7, 0, 0, 0), ForeColor = ink });
            folders.Controls.Add(new Panel { Width = 161, Height = 1, BackColor = Color.FromArgb(207, 209, 211) });
        }
        // Docking is resolved starting from the last-added control, so mainList takes the very
        // top, the 5 or 1 pixel spacer sits under it and folders fills what is left; the same rule
        // puts header above content and left beside page.
        left.Controls.Add(folders);
        left.Controls.Add(new Panel { Dock = DockStyle.Top, Height = imported ? 1 : 5, BackColor = content.BackColor });
        left.Controls.Add(mainList);
        content.Controls.Add(page); content.Controls.Add(left);
        Controls.Add(content);
        Controls.Add(header);
        // Closing is cancelled when a draft is open and cannot be written, so the typed text is
        // not lost.
        FormClosing += (_, e) => { if (composing && !SaveDraft()) e.Cancel = true; };
        // Nothing is being composed yet, so BeginPage only clears the empty page before the home
        // screen is built.
        Home();
    }
    private static readonly Color classicSurface = Color.FromArgb(235, 235, 235), classicSidebar = Color.FromArgb(223, 225, 227);
    /// <summary>
    /// Only one draft exists per mailbox; Compose loads it, SaveDraft rewrites or deletes it and a
    /// successful Send removes it.
    /// </summary>
    private string DraftFile => Path.Combine(folder, "草稿.json");
    /// <summary>
    /// An Image read from a stream needs that stream to stay open, so it is copied into a new
    /// Bitmap, letting both the stream and the temporary image be disposed here.
    /// </summary>
    private static Image Art(string name) { using (var stream = typeof(PracticeMailbox).Assembly.GetManifestResourceStream(name)) using (var image = Image.FromStream(stream)) return new Bitmap(image); }
    protected override void Dispose(bool disposing) { if (disposing) { logo.Dispose(); banner.Dispose(); if (navIcons != null) { navIcons.Dispose(); classicTools.Dispose(); classicIndicators.Dispose(); classicIcon.Dispose(); } } base.Dispose(disposing); }
    private static Label Label(string text, int x, int y, int w, int h) => new Label { Text = text, Bounds = new Rectangle(x, y, w, h), TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
    /// <summary>
    /// Flat, borderless, left-aligned button that acts like a link; most clickable text in both
    /// skins is built here.
    /// </summary>
    private Button Nav(string name, Action click) {
        var button = new Button { Text = name, AccessibleName = name, Margin = Padding.Empty, FlatStyle = FlatStyle.Flat, BackColor = Color.White, ForeColor = ink, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(7, 0, 0, 0) };
        button.FlatAppearance.BorderSize = 0; button.FlatAppearance.MouseOverBackColor = Color.FromArgb(234, 243, 253);
        button.Click += (_, __) => click(); return button;
    }
    // .NET's TextBox does not expose EM_SETCUEBANNER; send the native message so the hint disappears while typing.
    internal static void Cue(TextBox field, string text, bool showOnFocus = false) {
        try { SendMessage(field.Handle, 0x1501, showOnFocus ? new IntPtr(1) : IntPtr.Zero, text); }
        catch (EntryPointNotFoundException) { }
        catch (DllNotFoundException) { }
    }
    /// <summary>
    /// Painting is skipped for a zero-sized control because a gradient brush cannot be built from
    /// an empty rectangle.
    /// </summary>
    private static void Gradient(Control control, Color top, Color bottom) => control.Paint += (_, e) => {
        if (control.ClientSize.Width == 0 || control.ClientSize.Height == 0) return;
        using (var brush = new LinearGradientBrush(control.ClientRectangle, top, bottom, LinearGradientMode.Vertical)) e.Graphics.FillRectangle(brush, control.ClientRectangle);
    };
    private static void HeaderLink(Button button) { button.BackColor = Color.Transparent; button.Padding = Padding.Empty; button.ForeColor = Color.Gainsboro; button.FlatAppearance.MouseOverBackColor = Color.FromArgb(88, 94, 101); }
    /// <summary>
    /// Large navigation button: the classic skin paints a 20 pixel icon cut from the navigation
    /// sprite, the modern one draws the glyph string in an icon font at a fixed spot.
    /// </summary>
    private void AddMain(Control owner, string name, string icon, Action action) {
        var button = Nav(name, action);
        button.Size = new Size(182, 35); button.Padding = new Padding(43, 0, 0, 0);
        button.Font = new Font(Font, FontStyle.Bold);
        // row is captured before the button is added, so the first button reads sprite row 0 (y
        // 0), the second row 1 (y 20), and so on.
        if (importedMailbox) { button.Height = 32; button.BackColor = classicSidebar; button.Padding = new Padding(53, 0, 0, 0); int row = owner.Controls.Count; button.Paint += (_, e) => e.Graphics.DrawImage(navIcons, new Rectangle(23, 6, 20, 20), new Rectangle(0, row * 20, 20, 20), GraphicsUnit.Pixel); }
        else button.Paint += (_, e) => { using (var iconFont = new Font("Segoe MDL2 Assets", 13F)) TextRenderer.DrawText(e.Graphics, icon, iconFont, new Point(10, 8), Color.SteelBlue); };
        owner.Controls.Add(button);
    }

    /// <summary>
    /// Outside classic mode, or when no file exists, the empty dictionary stays and every
    /// preference takes its fallback.
    /// </summary>
    private void LoadMailboxPreferences() {
        string path = Path.Combine(folder, MailSettingsFile);
        if (importedMailbox && File.Exists(path)) mailboxPreferences = serializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
    }
    /// <summary>
    /// Returns the fallback only for a missing key; a key that is stored with an empty value
    /// returns that empty value.
    /// </summary>
    private string MailPreference(string name, string fallback) => mailboxPreferences.TryGetValue(name, out string value) ? value : fallback;
    /// <summary>
    /// Only 25, 50 or 100 are accepted: a stored "40" or non-numeric text both yield 25.
    /// </summary>
    private int MailPageSize() => int.TryParse(MailPreference("pageSize", "25"), out int size) && (size == 25 || size == 50 || size == 100) ? size : 25;
    private string MailTextSize => MailPreference("size", "小号");
    private string MailIdentity() => MailPreference("nickname", "demo") + " <" + MailPreference("account", "student@mail.example") + ">";
    /// <summary>
    /// A missing history file gives an empty list rather than an error.
    /// </summary>
    private string[] ReadHistory() {
        string path = Path.Combine(folder, "历史联系人.json");
        return File.Exists(path) ? serializer.Deserialize<string[]>(File.ReadAllText(path)) : new string[0];
    }
    private void SaveHistory(IEnumerable<string> addresses) {
        // Merges old and new addresses without case-sensitive duplicates; Distinct keeps the first
        // spelling, so if history holds "Ann" and "ANN" is sent, "Ann" stays and nothing is added.
        string[] history = ReadHistory().Concat(addresses).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        File.WriteAllText(Path.Combine(folder, "历史联系人.json"), serializer.Serialize(history));
    }

    /// <summary>
    /// Settings screen with two working tabs; controls start from stored preferences, edits are
    /// tracked per key, and saving merges into a copy of the preferences written through a
    /// temporary file.
    /// </summary>
    private void MailboxSettings() {
        if (!BeginPage()) return;
        // FlatButtons with a 1x1 item size hides the native tab headers; the strip from
        // SettingsTabs is the visible tab row.
        var tabs = new TabControl { Dock = DockStyle.Fill, Name = "mail-settings-tabs", Appearance = TabAppearance.FlatButtons, SizeMode = TabSizeMode.Fixed, ItemSize = new Size(1, 1), Padding = Point.Empty };
        var general = new TabPage("常规") { BackColor = classicSurface, AutoScroll = true };
        var identity = new TabPage("帐户") { BackColor = classicSurface, AutoScroll = true };
        tabs.TabPages.AddRange(new[] { general, identity });
        // The other pages exist only so the strip can show their names; the Selecting handler
        // below cancels any index above 1, so they never open.
        foreach (string name in new[] { "换肤", "收信规则", "反垃圾", "文件夹和标签", "其他邮箱", "我的订阅", "信纸", "体验室" }) tabs.TabPages.Add(new TabPage(name));
        tabs.SelectedIndex = 0;
        tabs.Selecting += (_, e) => e.Cancel = e.TabPageIndex > 1;
        var strip = SettingsTabs(tabs);
        // Keys the user has touched; edit also clears the status text so an old save message
        // disappears on the next change.
        var changed = new HashSet<string>();
        var status = new Label { AutoSize = true, Margin = new Padding(12, 7, 0, 0), ForeColor = ink, AccessibleName = "保存状态" };
        Action<string> edit = key => { changed.Add(key); status.Text = ""; };
        var commands = Bar(); commands.Dock = DockStyle.Bottom; commands.BackColor = Color.FromArgb(209, 209, 209);
        Gradient(commands, Color.FromArgb(235, 235, 235), Color.FromArgb(185, 185, 185));
        // Row numbers are given explicitly and every helper adds exactly one RowStyle per row,
        // which keeps the style list aligned with the row indices; adding rows out of order would
        // give rows the wrong heights.
        var grid = SettingsGrid(general);
        SettingsSection(grid, 0, "显示");
        var language = SettingChoice(grid, 1, "语言", new[] { "自动选择", "简体中文", "English" }, MailPreference("language", "自动选择"));
        var sizes = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, FlowDirection = FlowDirection.TopDown, AccessibleName = "文字大小" };
        sizes.Padding = new Padding(0, 18, 0, 0);
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 123));
        grid.Controls.Add(new Label { Text = "文字大小：", Dock = DockStyle.Top, Height = 43, TextAlign = ContentAlignment.BottomRight, Padding = new Padding(0, 0, 12, 7) }, 0, 2);
        grid.Controls.Add(sizes, 1, 2);
        foreach (string textSize in new[] { "小号", "中号", "大号" }) {
            // The stored value travels in Tag while "小号" is displayed under a different caption;
            // the handler marks "size" as changed only when an option becomes checked.
            var sizeOption = new RadioButton { Text = textSize == "小号" ? "标准" : textSize, Tag = textSize, AutoSize = true, FlatStyle = FlatStyle.Flat, Margin = new Padding(3, 1, 0, 1), Checked = MailTextSize == textSize };
            sizeOption.CheckedChanged += (_, __) => { if (sizeOption.Checked) edit("size"); };
            sizes.Controls.Add(sizeOption);
        }
        // When the stored size matches no option the first one is checked; its CheckedChanged
        // handler is already attached, so "size" counts as edited and the default is written on
        // the next save.
        if (!sizes.Controls.OfType<RadioButton>().Any(option => option.Checked)) ((RadioButton)sizes.Controls[0]).Checked = true;
        var pageSize = SettingChoice(grid, 3, "每页显示邮件数", new[] { "25", "50", "100" }, MailPageSize().ToString());
        grid.GetControlFromPosition(0, 3).Text = "在邮件列表中：";
        var perPage = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(0, 3, 0, 0), WrapContents = false };
        perPage.Controls.Add(new Label { Text = "每页显示", AutoSize = true, Margin = new Padding(1, 5, 0, 0) });
        // pageSize.Parent is the grey border panel made by SettingChoice; adding it to perPage
        // takes it out of the grid cell so it can sit between the two text labels.
        var pageSizeFrame = pageSize.Parent; pageSizeFrame.Width = 84;
        perPage.Controls.Add(pageSizeFrame);
        perPage.Controls.Add(new Label { Text = "封邮件", AutoSize = true, Margin = new Padding(1, 5, 0, 0) });
        grid.Controls.Add(perPage, 1, 3);
        var summary = AddMailSwitch(grid, 4, "显示邮件摘要", "showSummary", "关");
        var messageSize = AddMailSwitch(grid, 5, "显示邮件大小", "showSize", "关");
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 27));
        var rule = new Panel { Dock = DockStyle.Top, Height = 1, BackColor = Color.FromArgb(226, 226, 226) };
        grid.Controls.Add(rule, 0, 6); grid.SetColumnSpan(rule, 2);
        var weather = AddMailSwitch(grid, 7, "显示天气", "showWeather", "关");
        // This caption fills column 0 of the weather row, which AddMailSwitch leaves empty.
        grid.Controls.Add(new Label { Text = "在首页上：", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 0, 12, 0) }, 0, 7);
        var city = SettingChoice(grid, 8, "所在地", new[] { "自动选择", "武汉", "孝感" }, MailPreference("weatherCity", "自动选择"));
        var location = new FlowLayoutPanel { Dock = DockStyle.Fill, Margin = Padding.Empty, WrapContents = false };
        location.Controls.Add(new Label { Text = "所在地：", AutoSize = true, Margin = new Padding(4, 6, 0, 0) });
        var cityFrame = city.Parent; cityFrame.Width = 83;
        location.Controls.Add(cityFrame);
        // The caption SettingChoice put in column 0 is disposed; the city label is shown inside
        // the location row instead.
        grid.GetControlFromPosition(0, 8).Dispose();
        grid.Controls.Add(location, 1, 8);
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 27));
        grid.Controls.Add(new Label { Text = "（自动选择，根据所在地显示当天的天气情况。）", ForeColor = SystemColors.GrayText, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 1, 9);
        var birthday = AddMailSwitch(grid, 10, "在首页显示好友的生日提醒", "showBirthday", "关");
        // General-tab rows continue from row 11, and the returned getters are keyed by preference
        // name.
        var generalValues = AddGeneralMailSettings(grid, 11);
        var accountGrid = SettingsGrid(identity);
        SettingsSection(accountGrid, 0, "帐户信息");
        var alias = Field(accountGrid, 1, "默认账户昵称", MailPreference("nickname", "demo"));
        var accountValues = new Dictionary<string, Func<string>>();
        // Account-tab getters are merged into the general ones; keys must be distinct across both
        // tabs because Dictionary.Add throws on a duplicate.
        var account = AddMailAccountSettings(accountGrid, accountValues);
        foreach (var pair in accountValues) generalValues.Add(pair.Key, pair.Value);
        Command(commands, "保存更改", () => {
            // Edits go into a copy, so a failed validation or write leaves mailboxPreferences as
            // it was.
            var preferences = new Dictionary<string, string>(mailboxPreferences);
            string address = MailPreference("account", "student@mail.example");
            // The account is only parsed when it differs from the stored one; MailAddress keeps
            // only the address part, so an entry written as a display name plus address is saved
            // as the bare address.
            if (account.Text.Trim() != address) {
                try { address = new MailAddress(account.Text.Trim()).Address; }
                catch (Exception exception) when (exception is FormatException || exception is ArgumentException) {
                    tabs.SelectedTab = identity; status.Text = "请输入有效的发信账号。"; account.Focus(); return;
                }
            }
            // Exactly one size option is checked, since the options share a panel and one is
            // forced on when none matched, so Single finds it.
            string size = (string)sizes.Controls.OfType<RadioButton>().Single(option => option.Checked).Tag;
            var values = new Dictionary<string, string> {
                { "nickname", alias.Text.Trim() }, { "account", address }, { "size", size }, { "pageSize", pageSize.Text },
                { "showSummary", summary.Checked ? "开" : "关" }, { "showSize", messageSize.Checked ? "开" : "关" }, { "language", language.Text },
                { "showWeather", weather.Checked ? "开" : "关" }, { "weatherCity", city.Text }, { "showBirthday", birthday.Checked ? "开" : "关" }
            };
            // Key collisions between these getters and the fixed keys above would make Add throw.
            foreach (var value in generalValues) values.Add(value.Key, value.Value());
            // Getter-backed keys are always written, while fixed keys are written only when
            // edited; an untouched language therefore stays absent from the file, whereas every
            // general and account switch is stored on each save.
            foreach (var value in values) if (generalValues.ContainsKey(value.Key) || changed.Contains(value.Key)) preferences[value.Key] = value.Value;
            try {
                // Writing a temporary file first and then replacing or moving it leaves a complete
                // old or new settings file even if the write fails.
                string path = Path.Combine(folder, MailSettingsFile), temporary = path + ".tmp";
                File.WriteAllText(temporary, serializer.Serialize(preferences));
                if (File.Exists(path)) File.Replace(temporary, path, null); else File.Move(temporary, path);
            } catch (IOException exception) { status.Text = "保存失败：" + exception.Message; return; }
            catch (UnauthorizedAccessException exception) { status.Text = "保存失败：" + exception.Message; return; }
            // In-memory preferences, the account box and the header caption are only updated after
            // the file write succeeds.
            mailboxPreferences = preferences;
            account.Text = address;
            accountCaption.Text = MailIdentity();
            status.Text = "邮箱设置已保存";
            // Modal confirmation; ToBitmap returns a new bitmap, which is disposed once the dialog
            // closes.
            using (var notice = new Form { Text = "提示", ClientSize = new Size(175, 132), StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog, ShowInTaskbar = false, MaximizeBox = false, MinimizeBox = false }) {
                var icon = new PictureBox { Image = SystemIcons.Information.ToBitmap(), Bounds = new Rectangle(24, 26, 32, 32) };
                var text = Label(status.Text, 63, 22, 104, 39);
                var ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Bounds = new Rectangle(71, 92, 86, 27) };
                notice.Controls.AddRange(new Control[] { icon, text, ok });
                notice.AcceptButton = ok;
                notice.ShowDialog(this);
                icon.Image.Dispose();
            }
        });
        // Cancel just goes home, and BeginPage disposes the settings controls, discarding unsaved
        // edits.
        Command(commands, "取消", Home);
        commands.Controls.Add(status);
        // The heading is added last, so it docks first and sits above the tab strip; the command
        // bar docks to the bottom and tabs fills the rest.
        page.Controls.Add(tabs); page.Controls.Add(commands); page.Controls.Add(strip); page.Controls.Add(Heading("邮箱设置"));
        // Handlers are attached only after every control has its initial value, so loading stored
        // values does not mark keys as changed.
        alias.TextChanged += (_, __) => edit("nickname");
        account.TextChanged += (_, __) => edit("account");
        pageSize.SelectedIndexChanged += (_, __) => edit("pageSize");
        // Both events mark the page size, so a keyboard change and a committed dropdown pick are
        // each recorded.
        pageSize.SelectionChangeCommitted += (_, __) => edit("pageSize");
        language.SelectedIndexChanged += (_, __) => edit("language");
        city.SelectedIndexChanged += (_, __) => edit("weatherCity");
        weather.CheckedChanged += (_, __) => edit("showWeather");
        birthday.CheckedChanged += (_, __) => edit("showBirthday");
        summary.CheckedChanged += (_, __) => edit("showSummary");
        messageSize.CheckedChanged += (_, __) => edit("showSize");
    }
    /// <summary>
    /// The local helpers capture row and increment it, so each call takes the next grid row and the
    /// call order below is the visual order; each helper also registers a getter the save handler
    /// reads.
    /// </summary>
    private Dictionary<string, Func<string>> AddGeneralMailSettings(TableLayoutPanel grid, int row) {
        var values = new Dictionary<string, Func<string>>();
        Action<string> section = title => SettingsSection(grid, row++, title);
        Func<string, string, string, CheckBox> check = (key, label, fallback) => {
            var control = AddMailSwitch(grid, row++, label, key, fallback);
            values.Add(key, () => control.Checked ? "开" : "关");
            return control;
        };
        Func<string, string, int, string[], ComboBox> choice = (key, label, width, options) => {
            var control = SettingChoice(grid, row++, label, options, MailPreference(key, options[0]));
            // control.Parent is the border panel from SettingChoice, so the width is set on the
            // frame rather than on the combo box.
            control.Parent.Width = width;
            values.Add(key, () => control.Text);
            return control;
        };
        // A stored value that matches no option selects the first one; the radios share one panel,
        // so exactly one is checked and the getter's Single succeeds.
        Func<string, string, string[], RadioButton[]> radio = (key, label, options) => {
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, FlowDirection = FlowDirection.TopDown, Margin = Padding.Empty };
            string selected = MailPreference(key, options[0]);
            var controls = options.Select(text => new RadioButton { Text = text, AutoSize = true, FlatStyle = FlatStyle.Flat, Checked = text == selected, Margin = new Padding(3, 2, 3, 2) }).ToArray();
            if (!controls.Any(control => control.Checked)) controls[0].Checked = true;
            panel.Controls.AddRange(controls);
            MailSettingRow(grid, row++, label, panel, 48);
            values.Add(key, () => controls.Single(control => control.Checked).Text);
            return controls;
        };
        Func<string, string, CheckBox> option = (key, label) => check(key, label, "关");
        var navigation = new Button { Text = "定制左侧导航应用…", AutoSize = true, Anchor = AnchorStyles.Left };
        string[] navigationApps = { "明信片", "贺卡", "记事本", "日历", "文件中转站" };
        // Apps are stored joined with '|', defaulting to all five; an empty stored value splits
        // into one empty string, so no app starts checked.
        string[] visibleApps = MailPreference("navigationApps", string.Join("|", navigationApps)).Split('|');
        // Only OK replaces visibleApps; the getter reads the variable at save time, so the dialog
        // result is what gets saved.
        navigation.Click += (_, __) => {
            using (var dialog = new Form { Text = "定制左侧导航应用", StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog, ClientSize = new Size(270, 204), MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false }) {
                var list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
                foreach (string app in navigationApps) list.Items.Add(app, visibleApps.Contains(app));
                var buttons = Bar(); buttons.Dock = DockStyle.Bottom;
                Command(buttons, "确定", () => dialog.DialogResult = DialogResult.OK);
                Command(buttons, "取消", () => dialog.DialogResult = DialogResult.Cancel);
                dialog.Controls.Add(list); dialog.Controls.Add(buttons);
                if (dialog.ShowDialog(this) == DialogResult.OK) visibleApps = list.CheckedItems.Cast<string>().ToArray();
            }
        };
        MailSettingRow(grid, row++, "左侧导航栏", navigation, 38);
        values.Add("navigationApps", () => string.Join("|", visibleApps));
        option("formatToolbar", "显示格式工具条");
        var composeFont = choice("composeFont", "写信默认字体", 168, new[] { "默认", "宋体", "黑体", "楷体", "幼圆", "Arial", "Arial Black", "Times New Roman", "Verdana" });
        choice("composeFontSize", "大小", 116, new[] { "默认", "小", "中", "大", "较大", "最大" });
        var fontColor = choice("composeFontColor", "颜色", 116, new[] { "默认", "黑色", "蓝色", "红色" });
        // Colour applies only with a non-default font, matching Compose, which ignores the stored
        // colour when the font is "默认".
        Action updateColor = () => fontColor.Enabled = composeFont.SelectedIndex > 0;
        composeFont.SelectedIndexChanged += (_, __) => updateColor();
        updateColor();
        option("smartRecipients", "支持联系人智能提示");
        radio("listMode", "邮件列表视图", new[] { "标准模式", "会话模式" });
        option("groupAds", "广告邮件聚合模式");
        radio("afterMessageAction", "移动/删除/举报邮件后", new[] { "阅读下一封邮件", "回到当前邮件列表" });
        option("plainText", "使用纯文本格式");
        section("个性签名");
        choice("signature", "使用个性签名", 164, new[] { "不使用", "同学", "朋友", "同事" });
        section("发信");
        option("subjectFromBody", "未填主题时，使用正文第一句作为主题");
        // The fallback "开" matches the one Send uses when choosing the target directory.
        check("saveContacts", "收件人自动保存到历史联系人", "关").AccessibleName = "自动保存历史联系人";
        check("saveSent", "邮件自动保存到“已发送”", "开").AccessibleName = "自动保存到已发送";
        option("unicode", "始终使用Unicode编码发信");
        option("backgroundSend", "后台发信");
        section("回复/转发时");
        radio("replyQuote", "回复时", new[] { "包含原文", "不包含原文" });
        radio("replyPrefix", "回复/转发时主题", new[] { "使用中文", "使用英文" });
        section("邮件自动转发");
        // Index 1 is the second option; the forwarding address and action are enabled only while
        // it is checked.
        var forwarding = radio("forwarding", "转发服务", new[] { "关闭", "启用" })[1];
        // Its label is left-aligned because Field treats only a 58 pixel first column as the
        // compact compose layout.
        var forwardAddress = Field(grid, row++, "转发到", MailPreference("forwardAddress", ""));
        values.Add("forwardAddress", () => forwardAddress.Text.Trim());
        var forwardAction = choice("forwardAction", "已转发邮件", 154, new[] { "保留在邮箱中", "删除" });
        Action updateForwarding = () => forwardAddress.Enabled = forwardAction.Enabled = forwarding.Checked;
        forwarding.CheckedChanged += (_, __) => updateForwarding();
        updateForwarding();
        section("假期自动回复");
        var vacation = radio("vacation", "开启服务", new[] { "关闭", "启用" })[1];
        // The reply text is limited to 200 characters and enabled only while the vacation service
        // is on.
        var reply = new TextBox { AccessibleName = "自动回复内容", Multiline = true, MaxLength = 200, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = MailPreference("vacationMessage", "") };
        MailSettingRow(grid, row++, "自动回复内容", reply, 96);
        values.Add("vacationMessage", () => reply.Text);
        var contactsOnly = option("vacationContacts", "仅对联系人中的邮件地址进行回复");
        var reminder = option("vacationReminder", "在首页提示我已设置自动回复");
        Action updateVacation = () => reminder.Enabled = contactsOnly.Enabled = reply.Enabled = vacation.Checked;
        vacation.CheckedChanged += (_, __) => updateVacation();
        updateVacation();
        return values;
    }
    /// <summary>
    /// Fills rows 2 to 31 of the account tab (rows 0 and 1 are the section heading and nickname),
    /// adds getters for every value, and returns the account combo so the save handler can validate
    /// it.
    /// </summary>
    private ComboBox AddMailAccountSettings(TableLayoutPanel grid, Dictionary<string, Func<string>> values) {
        var birthday = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, Margin = Padding.Empty };
        var calendar = MailChoice("生日历法", new[] { "公历", "农历" }, MailPreference("birthdayCalendar", "公历"), 75);
        var month = MailChoice("生日月份", Enumerable.Range(1, 12).Select(n => n.ToString()).ToArray(), MailPreference("birthdayMonth", "1"), 66);
        var day = MailChoice("生日日期", new string[0], "", 66);
        // Gregorian months use DaysInMonth in the leap year 2000, so February gives 29; the other
        // calendar gets 30 days for every month. The chosen day is clamped: day 31 with April
        // selected becomes 30 (index 29), and non-numeric text becomes 1.
        Action<string> updateDays = preferred => {
            int days = calendar.Text == "公历" ? DateTime.DaysInMonth(2000, month.SelectedIndex + 1) : 30;
            if (!int.TryParse(preferred, out int chosen)) chosen = 1;
            day.Items.Clear();
            day.Items.AddRange(Enumerable.Range(1, days).Select(n => n.ToString()).ToArray());
            day.SelectedIndex = Math.Max(1, Math.Min(chosen, days)) - 1;
        };
        // The current day is passed back in, so changing month or calendar keeps it where the new
        // month allows.
        calendar.SelectedIndexChanged += (_, __) => updateDays(day.Text);
        month.SelectedIndexChanged += (_, __) => updateDays(day.Text);
        updateDays(MailPreference("birthdayDay", "1"));
        birthday.Controls.AddRange(new Control[] { calendar, month, Unit("月"), day, Unit("日") });
        MailSettingRow(grid, 2, "我的生日", birthday, 33);
        var visible = AddMailSwitch(grid, 3, "好友可见我的生日", "birthdayVisible", "开");
        values.Add("birthdayCalendar", () => calendar.Text);
        values.Add("birthdayMonth", () => month.Text);
        values.Add("birthdayDay", () => day.Text);
        values.Add("birthdayVisible", () => visible.Checked ? "开" : "关");
        SettingsSection(grid, 4, "默认发信账号");
        string current = MailPreference("account", "student@mail.example");
        // The stored account comes first and duplicates of the sample accounts are removed
        // regardless of case.
        string[] accounts = new[] { current, "learner1@mail.example", "learner2@mail.example", "demo@foxmail.com" }.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        var account = SettingChoice(grid, 5, "默认发信账号", accounts, current);
        account.Parent.Width = 205;
        // DropDown lets an address outside the list be typed; the text is reassigned after the
        // style change so the stored account shows, and the save handler validates whatever is
        // typed.
        account.DropDownStyle = ComboBoxStyle.DropDown;
        account.Text = current;
        // The caption is blanked because the section heading above already names the row.
        grid.GetControlFromPosition(0, 5).Text = "";
        SettingsSection(grid, 6, "邮箱账号");
        // These command rows are disabled buttons that only fill out the page.
        MailAccountCommand(grid, 7, "英文邮箱账号", "注册 @qq.com 英文账号…");
        MailAccountCommand(grid, 8, "Foxmail 邮箱账号", "注册 foxmail.com 邮箱账号…");
        MailAccountCommand(grid, 9, "手机号邮箱账号", "注册手机号邮箱账号…");
        SettingsSection(grid, 10, "数字账号");
        MailAccountCommand(grid, 11, "", "关闭数字账号…");
        SettingsSection(grid, 12, "账号管理");
        var list = new ListView { View = View.Details, HeaderStyle = ColumnHeaderStyle.Nonclickable, FullRowSelect = true, Dock = DockStyle.Fill, AccessibleName = "邮箱账号列表" };
        list.Columns.Add("账号名", 170);
        list.Columns.Add("类型", 92);
        list.Columns.Add("昵称", 98);
        foreach (string address in accounts) {
            // Addresses with the suffix tested here are listed with the POP type and all others
            // with the other type; each row shows the same nickname.
            string type = address.EndsWith("@foxmail.com", StringComparison.OrdinalIgnoreCase) ? "POP 邮箱" : "QQ 邮箱";
            list.Items.Add(new ListViewItem(new[] { address, type, MailPreference("nickname", "demo") }));
        }
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 124));
        grid.Controls.Add(list, 0, 13); grid.SetColumnSpan(list, 2);
        SettingsSection(grid, 14, "域名邮箱");
        MailAccountCommand(grid, 15, "", "管理域名邮箱…");
        SettingsSection(grid, 16, "帐户安全");
        // Only the chosen mode is kept; EditMailPassword returns no password, so the typed
        // password is never stored.
        string passwordMode = MailPreference("independentPasswordMode", "");
        var password = new Button { Text = "设置独立密码…", AutoSize = true, Anchor = AnchorStyles.Left };
        password.Click += (_, __) => { string mode = EditMailPassword(passwordMode); if (mode != null) passwordMode = mode; };
        MailSettingRow(grid, 17, "独立密码", password, 36);
        values.Add("independentPasswordMode", () => passwordMode);
        MailAccountCommand(grid, 18, "文件夹区域加锁", "加锁文件夹区域…");
        SettingsSection(grid, 19, "POP3 / IMAP / SMTP / Exchange / CardDAV / CalDAV 服务");
        var services = new List<CheckBox>();
        string[] serviceNames = { "POP3/SMTP", "IMAP/SMTP", "Exchange", "CardDAV/CalDAV" };
        // Service switches are stored under keys "service0" to "service3" in this order.
        for (int index = 0; index < serviceNames.Length; index++) services.Add(AddAccountSwitch(grid, 20 + index, serviceNames[index] + " 服务", "service" + index, values));
        var receive = SettingChoice(grid, 24, "收取选项", new[] { "所有邮件", "最近 30 天的邮件", "从现在开始的邮件" }, MailPreference("receiveRange", "所有邮件"));
        receive.Parent.Width = 160;
        values.Add("receiveRange", () => receive.Text);
        var receiveFolders = AddAccountSwitch(grid, 25, "收取“我的文件夹”", "receiveFolders", values);
        var subscriptions = AddAccountSwitch(grid, 26, "收取“QQ邮件订阅”", "receiveSubscriptions", values);
        var keepSent = AddAccountSwitch(grid, 27, "SMTP 发信后保存到服务器", "serverSent", values);
        var quarantine = AddAccountSwitch(grid, 28, "收取垃圾邮件隔离提醒", "receiveQuarantine", values);
        var keepDeleted = AddAccountSwitch(grid, 29, "禁止收信软件删信", "preventRemoteDelete", values);
        // Receive options need any of the first three services, while the last two switches need
        // the first service alone; turning on only the fourth enables none of them.
        Action updateOptions = () => {
            bool enabled = services.Take(3).Any(checkBox => checkBox.Checked);
            receive.Enabled = receiveFolders.Enabled = subscriptions.Enabled = keepSent.Enabled = enabled;
            quarantine.Enabled = keepDeleted.Enabled = services[0].Checked;
        };
        foreach (var service in services) service.CheckedChanged += (_, __) => updateOptions();
        updateOptions();
        SettingsSection(grid, 30, "关闭邮箱");
        MailAccountCommand(grid, 31, "", "关闭邮箱…");
        return account;
    }
    private static Label Unit(string text) => new Label { Text = text, AutoSize = true, Margin = new Padding(1, 6, 4, 0) };
    private CheckBox AddAccountSwitch(TableLayoutPanel grid, int row, string text, string key, Dictionary<string, Func<string>> values) {
        var option = AddMailSwitch(grid, row, text, key, "关");
        values.Add(key, () => option.Checked ? "开" : "关");
        return option;
    }
    private static void MailAccountCommand(TableLayoutPanel grid, int row, string label, string text) =>
        MailSettingRow(grid, row, label, new Button { Text = text, AutoSize = true, Anchor = AnchorStyles.Left, Enabled = false }, 36);
    /// <summary>
    /// Returns the chosen mode when confirmed or null when cancelled; a blank or mismatched
    /// password only sets the status text and keeps the dialog open because DialogResult stays
    /// unset.
    /// </summary>
    private string EditMailPassword(string currentMode) {
        using (var dialog = new Form { Text = "设置独立密码", StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(510, 280), FormBorderStyle = FormBorderStyle.FixedDialog, ShowInTaskbar = false, MinimizeBox = false, MaximizeBox = false }) {
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(14, 12, 14, 0), FlowDirection = FlowDirection.TopDown, WrapContents = false };
            var password = new TextBox { AccessibleName = "独立密码", UseSystemPasswordChar = true, Width = 245 };
            var repeat = new TextBox { AccessibleName = "确认独立密码", UseSystemPasswordChar = true, Width = 245 };
            // The first option is checked unless the current mode is exactly "进入邮箱时", so an empty
            // or unknown mode defaults to it.
            var always = new RadioButton { Text = "始终需要输入独立密码", AutoSize = true, Checked = currentMode != "进入邮箱时" };
            var onEntry = new RadioButton { Text = "通过 QQ 处理新邮件，进入邮箱时才需要输入独立密码", AutoSize = true, Checked = !always.Checked };
            var status = new Label { AutoSize = true, ForeColor = Color.DarkRed };
            layout.Controls.AddRange(new Control[] { new Label { Text = "请设置你的独立密码", AutoSize = true }, password, repeat, new Label { Text = "从 QQ 登录时", AutoSize = true, Margin = new Padding(3, 12, 3, 2) }, always, onEntry, new Label { Text = "请使用练习密码。", AutoSize = true, Margin = new Padding(3, 12, 3, 2) }, status });
            var buttons = Bar(); buttons.Dock = DockStyle.Bottom;
            var confirm = Command(buttons, "确认", () => {
                if (string.IsNullOrWhiteSpace(password.Text) || password.Text != repeat.Text) status.Text = "请输入一致的独立密码。";
                else dialog.DialogResult = DialogResult.OK;
            });
            var cancel = Command(buttons, "取消", () => dialog.DialogResult = DialogResult.Cancel);
            dialog.Controls.Add(layout); dialog.Controls.Add(buttons);
            dialog.AcceptButton = confirm; dialog.CancelButton = cancel;
            return dialog.ShowDialog(this) == DialogResult.OK ? always.Checked ? "始终" : "进入邮箱时" : null;
        }
    }
    /// <summary>
    /// Generic labelled row with a fixed height; the caption is top-aligned so it lines up with the
    /// first line of taller controls.
    /// </summary>
    private static void MailSettingRow(TableLayoutPanel grid, int row, string caption, Control control, int height) {
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
        grid.Controls.Add(new Label { Text = caption, Dock = DockStyle.Fill, TextAlign = ContentAlignment.TopRight, Padding = new Padding(0, 5, 12, 0) }, 0, row);
        grid.Controls.Add(control, 1, row);
    }
    /// <summary>
    /// Builds the visible tab row: the first two pages get clickable buttons that select them, and
    /// the rest are plain bold labels sized to their text plus 10 pixels.
    /// </summary>
    private FlowLayoutPanel SettingsTabs(TabControl tabs) {
        var strip = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40, Padding = new Padding(6, 8, 0, 0), BackColor = Color.FromArgb(202, 202, 202), WrapContents = false };
        for (int index = 0; index < tabs.TabCount; index++) {
            string text = tabs.TabPages[index].Text;
            int width = TextRenderer.MeasureText(text, Font).Width + 10;
            if (index < 2) {
                int selected = index;
                var tab = Nav(text, () => tabs.SelectedIndex = selected);
                tab.Size = new Size(width, 32); tab.TextAlign = ContentAlignment.MiddleCenter; tab.Padding = Padding.Empty;
                tab.Font = new Font(Font, FontStyle.Bold);
                strip.Controls.Add(tab);
            } else strip.Controls.Add(new Label { Text = text, Size = new Size(width, 32), Margin = Padding.Empty, Font = new Font(Font, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter });
        }
        // The selected one of the two live tabs takes the page colour and the other takes the
        // strip colour, so it looks attached to the page below.
        Action highlight = () => { for (int i = 0; i < 2; i++) strip.Controls[i].BackColor = tabs.SelectedIndex == i ? classicSurface : strip.BackColor; };
        tabs.SelectedIndexChanged += (_, __) => highlight();
        highlight();
        return strip;
    }
    /// <summary>
    /// AutoSize with top docking lets the grid grow with its rows, so the AutoScroll tab page
    /// scrolls when the grid is taller than the window.
    /// </summary>
    private static TableLayoutPanel SettingsGrid(TabPage page) {
        var grid = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, ForeColor = Color.Black, Padding = new Padding(18, 8, 27, 14) };
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 158));
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        page.Controls.Add(grid);
        return grid;
    }
    /// <summary>
    /// Section titles span both columns at 35 pixels and paint a one-pixel line along their bottom
    /// edge.
    /// </summary>
    private void SettingsSection(TableLayoutPanel grid, int row, string text) {
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 35));
        var title = Heading(text);
        title.Dock = DockStyle.Fill; title.Margin = new Padding(0, 4, 0, 4);
        title.BackColor = classicSurface; title.ForeColor = Color.Black; title.Padding = Padding.Empty;
        title.Paint += (_, e) => e.Graphics.DrawLine(SystemPens.ControlDark, 0, title.Height - 1, title.Width, title.Height - 1);
        grid.Controls.Add(title, 0, row);
        grid.SetColumnSpan(title, 2);
    }
    /// <summary>
    /// The combo box sits inside a grey panel with 1 pixel padding to draw a border; callers reach
    /// that panel through Parent to resize or move it.
    /// </summary>
    private static ComboBox SettingChoice(TableLayoutPanel grid, int row, string label, string[] options, string initial) {
        var choice = MailChoice(label, options, initial, 96);
        var border = new Panel { Size = new Size(choice.Width, 23), Padding = new Padding(1), BackColor = Color.FromArgb(128, 128, 128), Margin = new Padding(3, 4, 3, 0) };
        choice.Dock = DockStyle.Fill;
        border.Controls.Add(choice);
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 33));
        grid.Controls.Add(new Label { Text = label, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 0, 12, 0) }, 0, row);
        grid.Controls.Add(border, 1, row);
        return choice;
    }
    /// <summary>
    /// An initial value not among the options selects the first item; with no options nothing is
    /// selected, which is how the birthday day box starts before updateDays fills it.
    /// </summary>
    private static ComboBox MailChoice(string label, string[] options, string initial, int width) {
        var choice = new ComboBox { AccessibleName = label, Width = width, FlatStyle = FlatStyle.Flat, DropDownStyle = ComboBoxStyle.DropDownList };
        choice.Items.AddRange(options);
        choice.SelectedItem = initial;
        if (choice.SelectedIndex < 0 && choice.Items.Count > 0) choice.SelectedIndex = 0;
        return choice;
    }
    /// <summary>
    /// Checked exactly when the stored value, or the fallback, is "开"; the switch sits in column 1
    /// and leaves column 0 empty.
    /// </summary>
    private CheckBox AddMailSwitch(TableLayoutPanel grid, int row, string label, string key, string fallback) {
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 25));
        var option = new CheckBox { Text = label, AccessibleName = label, AutoSize = true, FlatStyle = FlatStyle.Flat, Checked = MailPreference(key, fallback) == "开" };
        grid.Controls.Add(option, 1, row);
        return option;
    }

    /// <summary>
    /// Every screen calls this first: a failed draft save returns false and leaves the compose
    /// screen in place. Disposing a child removes it from the collection, so always disposing index
    /// 0 empties the page.
    /// </summary>
    private bool BeginPage() { if (composing && !SaveDraft()) return false; composing = false; while (page.Controls.Count > 0) page.Controls[0].Dispose(); return true; }
    private Label Heading(string text) => new Label { Text = text, Dock = DockStyle.Top, Height = importedMailbox ? 34 : 38, Padding = new Padding(12, 0, 0, 0), Font = new Font(Font, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft };
    /// <summary>
    /// Home screen; the modern layout is built here, while the classic layout is handed to
    /// ClassicHome after the page is cleared.
    /// </summary>
    private void Home() {
        if (!BeginPage()) return;
        if (importedMailbox) { ClassicHome(); return; }
        page.Controls.Add(Heading("您好，" + MailPreference("nickname", "demo") + "。"));
        page.Controls.Add(Label("✉  邮件：0 封未读邮件", 18, 39, 350, 23));
        var inbox = Nav("收件箱（0）", () => ListFolder("收件箱")); inbox.Bounds = new Rectangle(20, 66, 120, 27);
        page.Controls.Add(inbox);
        // Width follows the page's current width with a 300 pixel minimum, and the right anchor
        // keeps it stretching as the window resizes.
        var panel = new Panel { Bounds = new Rectangle(15, 99, Math.Max(300, page.ClientSize.Width - 30), 150), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White };
        var art = new PictureBox { Image = banner, SizeMode = PictureBoxSizeMode.Zoom, Dock = DockStyle.Fill, AccessibleName = "邮箱推荐" };
        panel.Controls.Add(art);
        var label = Heading("邮箱推荐"); label.Height = 29; label.BackColor = Color.FromArgb(236, 243, 250);
        panel.Controls.Add(label);
        page.Controls.Add(panel);
    }

    /// <summary>
    /// Classic home screen, built onto a page BeginPage has already cleared; the unread counts
    /// shown are fixed text.
    /// </summary>
    private void ClassicHome() {
        var title = Heading("您好，" + MailPreference("nickname", "demo") + "。"); title.ForeColor = Color.Black; title.Height = 51; title.Padding = new Padding(18, 0, 0, 0);
        page.Controls.Add(title);
        var status = Label("邮件：0 封未读邮件", 18, 43, 340, 22); status.Padding = new Padding(22, 0, 0, 0);
        status.Paint += (_, e) => DrawIndicator(e.Graphics, 5, 0, 2, 19);
        page.Controls.Add(status); status.BringToFront();
        var inbox = Nav("收件箱( 0 )", () => ListFolder("收件箱")); inbox.Font = new Font(Font, FontStyle.Bold);
        inbox.Bounds = new Rectangle(35, 64, 87, 26); page.Controls.Add(inbox);
        var groups = Label("群邮件( 0 )　订阅中心( 0 )　阅读空间( 0 )", 126, 64, 430, 26); groups.Font = new Font(Font, FontStyle.Bold);
        page.Controls.Add(groups);
        var box = new Panel { Bounds = new Rectangle(17, 105, Math.Max(300, page.ClientSize.Width - 29), 252), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Padding = new Padding(1) };
        box.Paint += (_, e) => { using (var pen = new Pen(Color.FromArgb(211, 211, 211))) e.Graphics.DrawRectangle(pen, 0, 0, box.Width - 1, box.Height - 1); };
        var content = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3, Padding = new Padding(20, 8, 0, 6) };
        content.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 36F)); content.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 64F));
        // Three equal rows; each app goes to column i % 2 and row i / 2, so item 3 lands in column
        // 1, row 1.
        for (int i = 0; i < 3; i++) content.RowStyles.Add(new RowStyle(SizeType.Percent, 100F / 3));
        var apps = new[] { "iPhone版", "明信片 - 贺卡", "iPad版", "记事本 - 日历", "Android版", "文件中转站" };
        for (int i = 0; i < apps.Length; i++) {
            var cell = new Label { Text = apps[i], Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(32, 0, 0, 0) };
            // Each cell paints tile i from the first row of the tool sprite to the left of its
            // text.
            DrawClassicTool(cell, i, 0); content.Controls.Add(cell, i % 2, i / 2);
        }
        box.Controls.Add(content);
        var bannerRow = new Panel { Dock = DockStyle.Top, Height = 89 };
        var art = new PictureBox { Image = banner, SizeMode = PictureBoxSizeMode.StretchImage, Bounds = new Rectangle(1, 1, 657, 86), AccessibleName = "邮箱推荐" };
        bannerRow.Controls.Add(art);
        // The banner keeps a 1 pixel margin, is capped at 657 pixels and never drops below 1.
        bannerRow.SizeChanged += (_, __) => art.Width = Math.Min(657, Math.Max(1, bannerRow.ClientSize.Width - 2));
        box.Controls.Add(bannerRow);
        var label = Heading("邮箱推荐"); label.Height = 31; label.BackColor = classicSurface;
        box.Controls.Add(label);
        page.Controls.Add(box);
        page.Controls.Add(Label("企业邮箱 | 开放平台 | 体验室 | 邮箱助手 | 自助查询 | 团队博客 | 加入我们", 18, 369, 680, 25));
        var links = Label("标准版 · 基本版  |  CopyRight 1998 - 2017 Tencent Inc. All Rights Reserved", 18, 394, 680, 22);
        links.ForeColor = SystemColors.GrayText; page.Controls.Add(links);
    }

    /// <summary>
    /// Classic mode lists the saved history file; modern mode gathers the non-blank recipient and
    /// copy fields of sent messages, removing exact duplicates.
    /// </summary>
    private void Contacts() {
        if (!BeginPage()) return;
        var list = new ListBox { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, AccessibleName = "往来联系人" };
        var people = importedMailbox ? ReadHistory() :
            readFolder("已发送").SelectMany(m => new[] { m.to, m.cc }).Where(v => !string.IsNullOrWhiteSpace(v)).Distinct();
        foreach (string person in people) list.Items.Add(person);
        // Double-clicking opens Compose, which loads any saved draft, and then the chosen contact
        // replaces the draft's recipient.
        list.DoubleClick += (_, __) => { if (list.SelectedItem is string person) { Compose(); to.Text = person; } };
        page.Controls.Add(list); page.Controls.Add(Heading("通讯录 · 往来联系人"));
    }
    private FlowLayoutPanel Bar() => new FlowLayoutPanel { Dock = DockStyle.Top, Height = importedMailbox ? 36 : 39, Padding = importedMailbox ? new Padding(8, 4, 0, 2) : new Padding(12, 4, 0, 3), BackColor = importedMailbox ? Color.FromArgb(184, 183, 182) : toolbar, WrapContents = false };
    /// <summary>
    /// Classic buttons get a fixed height and a width of at least 49 pixels, measured without
    /// '&amp;' so mnemonic markers add no width; modern buttons size themselves.
    /// </summary>
    private Button Command(Control bar, string name, Action click) {
        var button = importedMailbox ? new ClassicMailButton() : new Button();
        button.Text = button.AccessibleName = name; button.Margin = new Padding(2, 1, 3, 0);
        if (importedMailbox) button.Size = new Size(Math.Max(49, TextRenderer.MeasureText(name.Replace("&", ""), Font).Width + 10), 25);
        else { button.AutoSize = true; button.Height = 26; button.UseVisualStyleBackColor = true; }
        button.Click += (_, __) => click(); bar.Controls.Add(button);
        return button;
    }
    /// <summary>
    /// Lists a folder, a search result or the draft; pageIndex, filter and notice are passed back
    /// in whenever the list rebuilds itself after an action or page change.
    /// </summary>
    private void ListFolder(string name, string filter = null, int pageIndex = 0, string notice = null, bool clearTrash = false) {
        if (!BeginPage()) return;
        Message[] records;
        // A filter searches the sent folder whatever the name; the four real folders come from
        // readFolder, the drafts entry shows the single draft when its file exists, and any other
        // name is empty. A read failure is shown and an empty list is used.
        try { records = filter != null ? readFolder("已发送") : new[] { "已发送", "收件箱", "已删除", "垃圾箱" }.Contains(name) ? readFolder(name) : name == "草稿箱" && File.Exists(DraftFile) ? new[] { LoadDraft() } : new Message[0]; }
        catch (Exception exception) { MessageBox.Show(this, exception.Message, "读取邮箱"); records = new Message[0]; }
        // Case-insensitive match against recipient, copy, subject or body, skipping null fields.
        if (filter != null) records = records.Where(m => new[] { m.to, m.cc, m.subject, m.body }.Any(s => s != null && s.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)).ToArray();
        var grid = new ListView { Dock = DockStyle.Fill, AccessibleName = "邮件列表", View = View.Details, FullRowSelect = true, MultiSelect = false, BorderStyle = BorderStyle.None, HideSelection = false };
        // Only unfiltered real folders get checkboxes, day groups, unread styling and the action
        // commands.
        bool tableMode = new[] { "已发送", "已删除", "垃圾箱", "收件箱" }.Contains(name) && filter == null;
        grid.CheckBoxes = tableMode;
        bool classicTable = importedMailbox && tableMode;
        if (classicTable) grid.HeaderStyle = ColumnHeaderStyle.None;
        // The leading blank column holds the checkbox, and in classic mode also the row icon.
        if (tableMode) grid.Columns.Add("", importedMailbox ? 100 : 68);
        bool showSummary = importedMailbox && MailPreference("showSummary", "关") == "开";
        bool showSize = importedMailbox && MailPreference("showSize", "关") == "开";
        grid.Columns.Add("收件人", importedMailbox ? 168 : 146);
        grid.Columns.Add("主题", showSummary ? 190 : 260);
        if (showSummary) grid.Columns.Add("摘要", 150);
        grid.Columns.Add("时间", 105);
        if (showSize) grid.Columns.Add("大小", 82);
        if (classicTable) grid.Columns.Add("", 25);
        // The subject column absorbs leftover width with a 115 pixel minimum; in classic mode
        // without summary or size the other columns total 100+168+105+25 = 398, so an 800 pixel
        // list gives 800 - 398 - 5 = 397.
        int subjectColumn = tableMode ? 2 : 1;
        if (importedMailbox) grid.SizeChanged += (_, __) => {
            int fixedWidth = grid.Columns.Cast<ColumnHeader>().Where((column, index) => index != subjectColumn).Sum(column => column.Width);
            grid.Columns[subjectColumn].Width = Math.Max(115, grid.ClientSize.Width - fixedWidth - 5);
        };
        // The modern skin shows everything on one page; the minimum of 1 avoids dividing by zero
        // for an empty folder.
        int pageSize = importedMailbox ? MailPageSize() : Math.Max(1, records.Length);
        // Rounds up: 51 messages at 25 per page gives (51 + 24) / 25 = 3 pages, and no messages
        // still gives 1 page.
        int pages = Math.Max(1, (records.Length + pageSize - 1) / pageSize);
        // Clamping keeps a page that no longer exists after deletions from showing empty; 3 pages
        // and index 5 become index 2.
        pageIndex = Math.Min(pageIndex, pages - 1);
        foreach (var m in records.Skip(pageIndex * pageSize).Take(pageSize)) {
            var row = new List<string>();
            if (tableMode) row.Add("");
            row.Add(m.to); row.Add(string.IsNullOrEmpty(m.subject) ? "（无主题）" : m.subject);
            if (showSummary) row.Add((m.body ?? "").Replace("\r", " ").Replace("\n", " ").Trim());
            row.Add(m.day ?? "");
            // Size is rounded up to whole KB with a minimum of 1: 1500 bytes gives (1500 + 1023) /
            // 1024 = 2 KB, and an empty file shows 1 KB.
            if (showSize) { string path = Path.Combine(folder, filter == null ? name : "已发送", m.file ?? ""); row.Add(File.Exists(path) ? Math.Max(1, (new FileInfo(path).Length + 1023) / 1024) + " KB" : ""); }
            if (classicTable) row.Add("");
            var item = new ListViewItem(row.ToArray());
            item.Tag = m;
            if (tableMode) {
                string day = m.day ?? "";
                // Groups are keyed by the day text; the count in the heading covers every record
                // with that day across all pages, not just the rows on this page.
                bool sameDay(Message msg) => msg.day == day;
                var group = grid.Groups[day];
                if (group == null) {
                    string heading = day == DateTime.Now.ToString("yyyy/MM/dd") ? "今天" : day;
                    group = new ListViewGroup(day, heading + "（" + records.Count(sameDay) + "封）");
                    grid.Groups.Add(group);
                }
                item.Group = group;
                if (File.Exists(Path.Combine(folder, name, m.file + ".unread"))) item.Font = new Font(grid.Font, FontStyle.Bold);
            }
            grid.Items.Add(item);
        }
        if (classicTable) StyleClassicRows(grid);
        // Drafts always reopen Compose, which reloads the draft file; other items open Detail with
        // enough context to return to the same folder, filter and page.
        Action open = () => { if (grid.SelectedItems.Count == 0) return; if (name == "草稿箱") Compose(); else Detail((Message)grid.SelectedItems[0].Tag, name, filter, pageIndex); };
        grid.ItemActivate += (_, __) => open(); page.Controls.Add(grid);
        var actions = Bar();
        if (importedMailbox) actions.BackColor = Color.FromArgb(206, 206, 206);
        if (tableMode) {
            // Checked rows take precedence; with none checked, the highlighted row is used.
            Func<Message[]> selected = () => grid.CheckedItems.Count > 0 ? grid.CheckedItems.Cast<ListViewItem>().Select(i => (Message)i.Tag).ToArray() : grid.SelectedItems.Cast<ListViewItem>().Select(i => (Message)i.Tag).ToArray();
            // The action string is either a marking, a permanent delete or a destination folder
            // name; anything else is treated as a move, which creates the folder and carries the
            // unread marker along. The list then rebuilds on the same page.
            Action<Message[], string> update = (items, action) => {
                if (items.Length == 0) return;
                if (action == "彻底删除" && MessageBox.Show(this, "彻底删除选中的练习邮件？", "彻底删除", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
                foreach (var item in items) {
                    string path = Path.Combine(folder, name, item.file); string marker = path + ".unread";
                    if (action == "未读") File.WriteAllText(marker, "");
                    else if (action == "已读") File.Delete(marker);
                    else if (action == "彻底删除") { File.Delete(path); File.Delete(marker); }
                    else { var target = Directory.CreateDirectory(Path.Combine(folder, action)); var targetPath = Path.Combine(target.FullName, item.file); File.Move(path, targetPath); if (File.Exists(marker)) File.Move(marker, targetPath + ".unread"); }
                }
                ListFolder(name, filter, pageIndex);
            };
            // Runs only when opened through the clear link and the trash is non-empty; it deletes
            // every record on all pages, then reloads without clearTrash so it cannot repeat.
            // Declining just shows the normal list.
            if (clearTrash && name == "垃圾箱" && records.Length > 0 && MessageBox.Show(this, "清空垃圾箱中的练习邮件？", "清空垃圾箱", MessageBoxButtons.YesNo) == DialogResult.Yes) {
                try {
                    foreach (var item in records) { string path = Path.Combine(folder, name, item.file); File.Delete(path); File.Delete(path + ".unread"); }
                } catch (IOException exception) { MessageBox.Show(this, exception.Message, "清空垃圾箱"); }
                catch (UnauthorizedAccessException exception) { MessageBox.Show(this, exception.Message, "清空垃圾箱"); }
                ListFolder(name);
                return;
            }
            // Builds the action buttons; classic mode calls it twice for the top and bottom bars,
            // and the deleted folder gets no move-to-deleted button.
            Action<Control> addCommands = owner => {
                if (name != "已删除") Command(owner, "删除", () => update(selected(), "已删除"));
                Command(owner, "彻底删除", () => update(selected(), "彻底删除"));
                // Marks every record in the folder, not only the rows on the current page.
                Command(owner, "全部标记为已读", () => update(records, "已读"));
                foreach (string menuCaption in new[] { "标记为…", "移动到…" }) {
                    var menu = new ContextMenuStrip();
                    // Move targets exclude the current folder.
                    string[] targets = menuCaption == "标记为…" ? new[] { "已读", "未读" } : new[] { "收件箱", "已发送", "已删除", "垃圾箱" }.Where(x => x != name).ToArray();
                    foreach (var target in targets) menu.Items.Add(target, null, (_, __) => update(selected(), target));
                    // menuButton is declared first so the lambda can refer to it when placing the
                    // menu under the button; the menu is disposed together with the button when
                    // the page is cleared.
                    Button menuButton = null; menuButton = Command(owner, menuCaption, () => menu.Show(menuButton, new Point(0, menuButton.Height)));
                    menuButton.Disposed += (_, __) => menu.Dispose();
                }
            };
            addCommands(actions);
            if (importedMailbox) {
                var bottom = Bar(); bottom.Dock = DockStyle.Bottom; bottom.BackColor = actions.BackColor;
                addCommands(bottom);
                var selection = Bar(); selection.Dock = DockStyle.Bottom; selection.Height = 30; selection.BackColor = Color.FromArgb(244, 244, 244);
                selection.Controls.Add(new Label { Text = "选择：", AutoSize = true, ForeColor = SystemColors.GrayText, Margin = new Padding(3, 4, 0, 0) });
                foreach (string option in new[] { "全部", "无", "已读", "未读" }) {
                    var choose = Nav(option, () => {
                        foreach (ListViewItem item in grid.Items) {
                            bool unread = File.Exists(Path.Combine(folder, name, ((Message)item.Tag).file + ".unread"));
                            item.Selected = false;
                            // Selection links rewrite the checks from the marker files: "全部"
                            // checks all rows, "无" clears all, and the other two check only read
                            // or only unread rows.
                            item.Checked = option == "全部" || option == "未读" && unread || option == "已读" && !unread;
                        }
                    });
                    choose.Size = new Size(option == "无" ? 34 : 45, 22); choose.Padding = Padding.Empty; choose.BackColor = selection.BackColor;
                    selection.Controls.Add(choose);
                }
                page.Controls.Add(selection);
                page.Controls.Add(ClassicPageBar(bottom, pageIndex, pages));
            }
        }
        // Paging buttons appear only with more than one page and are disabled at either end.
        if (pages > 1) {
            Command(actions, "上一页", () => ListFolder(name, filter, pageIndex - 1)).Enabled = pageIndex > 0;
            Command(actions, "下一页", () => ListFolder(name, filter, pageIndex + 1)).Enabled = pageIndex < pages - 1;
        }
        // Classic tables open messages only by activating a row; other lists also get a button
        // that is enabled while a row is selected.
        if (!importedMailbox || !tableMode) {
            Button read = Command(actions, name == "草稿箱" ? "继续写信" : "查看邮件", open);
            read.Enabled = false; grid.SelectedIndexChanged += (_, __) => read.Enabled = grid.SelectedItems.Count > 0;
        }
        if (name == "已发送" && classicTable) {
            if (records.Length > 0) page.Controls.Add(new Panel { Dock = DockStyle.Top, Height = 9, BackColor = Color.White });
            var deliveryStatus = Nav("查询发信投递状态", () => {
                // Shows the notice passed in by Send, or otherwise the message count.
                string status = string.IsNullOrEmpty(notice) ? records.Length + " 封练习邮件已保存到已发送。" : notice + "。";
                MessageBox.Show(this, status, "发信投递状态", MessageBoxButtons.OK, MessageBoxIcon.Information);
            });
            deliveryStatus.Dock = DockStyle.Top; deliveryStatus.Height = 27; deliveryStatus.BackColor = Color.FromArgb(255, 255, 233);
            deliveryStatus.TextAlign = ContentAlignment.MiddleCenter; page.Controls.Add(deliveryStatus);
        }
        if (classicTable) page.Controls.Add(ClassicColumnHeader(grid));
        string pageInfo = pages <= 1 ? "" : " · 第 " + (pageIndex + 1) + "／" + pages + " 页";
        // Added after the grid and the header strip, so the heading docks first at the top, then
        // the action bar, then the column header, above the list.
        page.Controls.Add(importedMailbox ? ClassicPageBar(actions, pageIndex, pages) : actions);
        page.Controls.Add(Heading(name + "（共" + records.Length + "封）" + pageInfo));
    }
    /// <summary>
    /// Moves the action buttons into a gradient panel with a page counter on the right; the panel
    /// takes the bar's dock side and height, so it works for both top and bottom bars.
    /// </summary>
    private Control ClassicPageBar(FlowLayoutPanel actions, int pageIndex, int pages) {
        var bar = new Panel { Dock = actions.Dock, Height = actions.Height, BackColor = actions.BackColor };
        var pageInfo = new Label { Text = (pageIndex + 1) + "/" + pages + " 页", Dock = DockStyle.Right, Width = 74, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 0, 8, 0) };
        actions.Dock = DockStyle.Fill; actions.BackColor = Color.Transparent; Gradient(bar, Color.FromArgb(224, 224, 224), Color.FromArgb(184, 184, 184));
        bar.Controls.Add(actions); bar.Controls.Add(pageInfo); return bar;
    }
    /// <summary>
    /// Read-only view with recipient, copy and attachment names joined by "、" ahead of the body;
    /// the back button restores the list with the same filter and page.
    /// </summary>
    private void Detail(Message m, string back, string filter, int pageIndex) {
        if (!BeginPage()) return;
        var body = new TextBox { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, BackColor = Color.White, AccessibleName = "邮件内容", Text = "收件人　" + m.to + "\r\n抄送　" + m.cc + "\r\n附件　" + string.Join("、", m.attachments) + "\r\n\r\n" + m.body };
        var actions = Bar(); Command(actions, "返回", () => ListFolder(back, filter, pageIndex));
        page.Controls.Add(body); page.Controls.Add(actions); page.Controls.Add(Heading(m.subject));
    }
    /// <summary>
    /// A missing draft file yields an empty Message, so Compose starts with blank fields.
    /// </summary>
    private Message LoadDraft() => File.Exists(DraftFile) ? serializer.Deserialize<Message>(File.ReadAllText(DraftFile)) : new Message();
    /// <summary>
    /// Returns false only when writing fails; that stops BeginPage and FormClosing, keeping the
    /// compose screen open.
    /// </summary>
    private bool SaveDraft() {
        try {
            // An all-empty form deletes any old draft instead of saving an empty one; bcc is null
            // in the modern skin.
            bool blank = new[] { to.Text, cc.Text, bcc == null ? null : bcc.Text, subject.Text, body.Text, attachment }.All(string.IsNullOrEmpty);
            if (blank) { if (File.Exists(DraftFile)) File.Delete(DraftFile); return true; }
            var draft = new Message { to = to.Text, cc = cc.Text, bcc = bcc == null ? null : bcc.Text, subject = subject.Text, body = body.Text, attachments = attachment == null ? new string[0] : new[] { attachment } };
            string file = DraftFile + ".tmp"; File.WriteAllText(file, serializer.Serialize(draft));
            // File.Move refuses to replace an existing target; File.Replace provides an atomic swap.
            if (File.Exists(DraftFile)) File.Replace(file, DraftFile, null); else File.Move(file, DraftFile);
            return true;
        } catch (IOException exception) { MessageBox.Show(this, exception.Message, "保存草稿"); return false; }
        catch (UnauthorizedAccessException exception) { MessageBox.Show(this, exception.Message, "保存草稿"); return false; }
    }
    /// <summary>
    /// A second Compose while composing just refocuses the recipient field, so the open form is not
    /// rebuilt.
    /// </summary>
    private void Compose() {
        if (composing) { to.Focus(); return; }
        var draft = LoadDraft();
        if (!BeginPage()) return;
        // Only the first stored attachment is used.
        attachment = (draft.attachments ?? new string[0]).FirstOrDefault();
        var panel = new Panel { Dock = DockStyle.Fill, Padding = importedMailbox ? new Padding(9, 4, 13, 5) : new Padding(14, 4, 16, 12), BackColor = importedMailbox ? classicSurface : Color.FromArgb(239, 245, 251) };
        // Classic has six rows (recipient, copy, blind copy, toggle links, subject, attachments)
        // and modern has four.
        var headers = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, RowCount = importedMailbox ? 6 : 4, Height = 143, Padding = new Padding(0, 4, 0, 0) };
        headers.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, importedMailbox ? 58 : 62));
        headers.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        to = Field(headers, 0, "收件人", draft.to); cc = Field(headers, 1, "抄送", draft.cc);
        // next is the subject row; the attachment row always follows it.
        int next = importedMailbox ? 4 : 2;
        if (importedMailbox) {
            bcc = Field(headers, 2, "密送", draft.bcc);
            var links = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, Margin = Padding.Empty, Padding = new Padding(3, 0, 0, 0) };
            headers.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
            headers.Controls.Add(links, 1, 3);
            AddCopyRowToggle(headers, links, 1, cc, "抄送", draft.cc);
            links.Controls.Add(new Label { Text = "·", AutoSize = true, Margin = new Padding(0, 5, 2, 0) });
            AddCopyRowToggle(headers, links, 2, bcc, "密送", draft.bcc);
            links.Controls.Add(new Label { Text = "| 分别发送", AutoSize = true, Margin = new Padding(4, 5, 0, 0) });
        }
        subject = Field(headers, next, "主题", draft.subject);
        headers.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
        var attachments = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
        var secondaryTools = new List<Label>();
        var fileName = new Label { AutoSize = true, Padding = new Padding(4, 6, 0, 0), Text = Path.GetFileName(attachment), AccessibleName = "附件名称" };
        // Choosing a file replaces the single attachment; cancelling the dialog keeps the current
        // one.
        Action chooseFile = () => { using (var dialog = new OpenFileDialog { Title = importedMailbox ? "选择文本" : "选择文件", InitialDirectory = folder, Filter = "所有文件 (*.*)|*.*" }) if (dialog.ShowDialog(this) == DialogResult.OK) { attachment = dialog.FileName; fileName.Text = Path.GetFileName(attachment); } };
        if (importedMailbox) {
            var addAttachment = Nav("添加附件", chooseFile);
            addAttachment.Size = new Size(98, 26); addAttachment.Padding = new Padding(20, 0, 0, 0); addAttachment.BackColor = classicSurface;
            DrawClassicTool(addAttachment, 0, 1); attachments.Controls.Add(addAttachment);
            foreach (string name in new[] { "超大附件", "照片", "文档", "截屏", "表情", "更多", "格式" }) {
                var item = new Label { Text = name, Size = new Size(name == "超大附件" ? 83 : 55, 26), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(19, 0, 0, 0), Margin = Padding.Empty, AutoEllipsis = true };
                DrawClassicTool(item, attachments.Controls.Count, 1); attachments.Controls.Add(item); secondaryTools.Add(item);
            }
        } else Command(attachments, "添加附件", chooseFile);
        attachments.Controls.Add(fileName);
        var remove = Command(attachments, "移除附件", () => { attachment = null; fileName.Text = ""; });
        // The remove button shows only while a file name is displayed, and in classic mode the
        // extra tool labels are hidden while an attachment is present.
        Action updateAttachment = () => { bool present = !string.IsNullOrEmpty(fileName.Text); remove.Visible = present; foreach (var item in secondaryTools) item.Visible = !present; }; updateAttachment(); fileName.TextChanged += (_, __) => updateAttachment();
        headers.Controls.Add(attachments, 1, next + 1);
        var bodyLabel = new Label { Text = "正文", Dock = DockStyle.Left, Width = importedMailbox ? 58 : 62, TextAlign = importedMailbox ? ContentAlignment.TopRight : ContentAlignment.TopLeft, Padding = new Padding(3, 4, 8, 0) };
        var bodyHolder = new Panel { Dock = DockStyle.Fill, Padding = importedMailbox ? new Padding(3, 0, 0, 0) : Padding.Empty };
        body = new TextBox { Multiline = true, AcceptsReturn = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical, AccessibleName = "正文", Text = draft.body ?? "" };
        if (importedMailbox) {
            var fonts = new Dictionary<string, string> { { "宋体", "SimSun" }, { "黑体", "SimHei" }, { "楷体", "KaiTi" }, { "幼圆", "YouYuan" } };
            string family = MailPreference("composeFont", "默认");
            if (fonts.TryGetValue(family, out string mapped)) family = mapped;
            if (family == "默认") family = Font.FontFamily.Name;
            // The base size comes from the text-size preference and a named compose size overrides
            // it: "大号" with "中" gives 11.
            float size = MailTextSize == "大号" ? 13 : MailTextSize == "中号" ? 10 : Font.Size;
            var sizes = new Dictionary<string, float> { { "小", 9 }, { "中", 11 }, { "大", 14 }, { "较大", 18 }, { "最大", 24 } };
            if (sizes.TryGetValue(MailPreference("composeFontSize", "默认"), out float named)) size = named;
            var editorFont = new Font(family, size);
            body.Font = editorFont;
            // The editor font is created here, so it is disposed together with the body box.
            body.Disposed += (_, __) => editorFont.Dispose();
            // The stored colour applies only when a font other than "默认" is set, matching the
            // settings page, which disables the colour choice otherwise.
            if (MailPreference("composeFont", "默认") != "默认") {
                string color = MailPreference("composeFontColor", "默认");
                if (color == "黑色") body.ForeColor = Color.Black; if (color == "蓝色") body.ForeColor = Color.Blue; if (color == "红色") body.ForeColor = Color.Red;
            }
            // The classic skin hides the scroll bars and wraps the body in the framed ClassicInput
            // panel.
            body.ScrollBars = ScrollBars.None;
            bodyHolder.Controls.Add(ClassicInput(body));
        } else bodyHolder.Controls.Add(body);
        // Added after the holder, so the label docks left first and the body fills the rest.
        bodyHolder.Controls.Add(bodyLabel);
        panel.Controls.Add(bodyHolder);
        if (importedMailbox) {
            var identity = new Label { Text = "发件人：" + MailIdentity() + "   |   其他选项", AccessibleName = "发件人", Dock = DockStyle.Bottom, Height = 27, Padding = new Padding(61, 0, 0, 0), TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
            panel.Controls.Add(identity);
        }
        // Added last so the headers dock at the top above the body and the sender line.
        panel.Controls.Add(headers);
        var commands = Bar(); var commandsBottom = Bar(); commandsBottom.Dock = DockStyle.Bottom;
        if (importedMailbox) Gradient(commandsBottom, Color.FromArgb(232, 232, 232), Color.FromArgb(184, 184, 184));
        // Only the bottom bar gets '&' mnemonic captions.
        ComposeCommands(commands, false); ComposeCommands(commandsBottom, true);
        page.Controls.Add(panel); page.Controls.Add(commandsBottom); page.Controls.Add(commands);
        page.Controls.Add(importedMailbox ? ClassicTabs(new[] { "普通邮件", "群邮件", "贺卡", "明信片", "音视频邮件" }, 0) : Heading("普通邮件"));
        // composing is set only after every field exists, so an early return above cannot leave a
        // half-built form that SaveDraft would read.
        composing = true; to.Focus();
    }
    /// <summary>
    /// Shows or hides the copy or blind-copy row by setting its height to 0 or 33; the header
    /// height is 125 plus both row heights, so both shown gives 191 and both hidden 125. Hiding
    /// clears the field, so its text is not kept.
    /// </summary>
    private void AddCopyRowToggle(TableLayoutPanel headers, Control links, int row, TextBox field, string text, string value) {
        var caption = headers.GetControlFromPosition(0, row);
        var toggle = Nav("添加" + text, () => { });
        toggle.AutoSize = true; toggle.MinimumSize = new Size(74, 24); toggle.BackColor = classicSurface; toggle.Padding = new Padding(2, 0, 2, 0);
        links.Controls.Add(toggle);
        Action<bool> setVisibility = show => {
            // field.Parent is the ClassicInput frame, and only the classic skin calls this.
            caption.Visible = field.Parent.Visible = show;
            headers.RowStyles[row].Height = show ? 33 : 0;
            headers.Height = 125 + (int)(headers.RowStyles[1].Height + headers.RowStyles[2].Height);
            toggle.Text = toggle.AccessibleName = (show ? "删除" : "添加") + text;
        };
        setVisibility(!string.IsNullOrWhiteSpace(value));
        toggle.Click += (_, __) => { bool hidden = headers.RowStyles[row].Height == 0; if (!hidden) field.Clear(); setVisibility(hidden); if (hidden) field.Focus(); };
    }
    /// <summary>
    /// Tiles in the tool sprite are 22 pixels apart; index picks the column and row the sprite row,
    /// drawn at 20 pixels and centred vertically.
    /// </summary>
    private void DrawClassicTool(Control control, int index, int row) => control.Paint += (_, e) => e.Graphics.DrawImage(classicTools, new Rectangle(0, (control.Height - 20) / 2, 20, 20), new Rectangle(index * 22, row * 22, 22, 22), GraphicsUnit.Pixel);
    /// <summary>
    /// Neither "存草稿" nor "关闭" saves anything directly: they leave the page, and BeginPage writes
    /// the draft because composing is still true.
    /// </summary>
    private void ComposeCommands(Control bar, bool shortcuts) {
        Command(bar, shortcuts ? importedMailbox ? "发&送" : "发送(&S)" : "发送", Send);
        if (importedMailbox) Command(bar, "定时发送", () => { }).Enabled = false;
        Command(bar, shortcuts ? importedMailbox ? "存&草稿" : "存草稿(&D)" : "存草稿", () => ListFolder("草稿箱"));
        Command(bar, shortcuts ? importedMailbox ? "关&闭" : "关闭(&C)" : "关闭", Home);
    }
    /// <summary>
    /// The tabs are plain labels, so only the selected one looks different and none switches mode.
    /// </summary>
    private FlowLayoutPanel ClassicTabs(string[] names, int selected) {
        var tabs = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32, Padding = new Padding(6, 4, 0, 0), BackColor = Color.White, WrapContents = false };
        for (int i = 0; i < names.Length; i++) tabs.Controls.Add(new Label { Text = names[i], TextAlign = ContentAlignment.MiddleCenter, BackColor = i == selected ? Color.FromArgb(184, 183, 182) : Color.FromArgb(223, 223, 223), ForeColor = Color.Black, Font = new Font(Font, FontStyle.Bold), Width = 116, Height = 28, Margin = new Padding(0, 0, 2, 0) });
        return tabs;
    }
    /// <summary>
    /// compact is true only for the classic compose headers with their 58 pixel first column; the
    /// TextBox is returned even when wrapped in a frame.
    /// </summary>
    private TextBox Field(TableLayoutPanel panel, int row, string label, string value) {
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 33));
        bool compact = importedMailbox && panel.ColumnStyles[0].Width == 58;
        panel.Controls.Add(new Label { Text = label, Dock = DockStyle.Fill, TextAlign = compact ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft, Padding = compact ? new Padding(0, 0, 4, 0) : Padding.Empty, Margin = compact ? Padding.Empty : new Padding(3) }, 0, row);
        var input = new TextBox { Dock = DockStyle.Fill, AccessibleName = label, Text = value ?? "" };
        Control control = importedMailbox ? ClassicInput(input) : input;
        if (importedMailbox) {
            control.Dock = DockStyle.Top; control.Height = 24; control.Margin = new Padding(3, 5, 3, 0);
        }
        panel.Controls.Add(control, 1, row);
        return input;
    }
    /// <summary>
    /// Delivery is local: the message is written as a file into the sent folder, or a hidden folder
    /// when saving to sent is off. Invalid addresses or an oversized attachment throw and are
    /// reported below.
    /// </summary>
    private void Send() {
        if (string.IsNullOrWhiteSpace(to.Text)) { MessageBox.Show(this, "请填写收件人。", "发送邮件"); to.Focus(); return; }
        try {
            string sent = Path.Combine(folder, MailPreference("saveSent", "开") == "开" ? "已发送" : ".交卷邮件");
            Directory.CreateDirectory(sent);
            using (var message = new MailMessage()) {
                message.From = new MailAddress(MailPreference("account", "student@mail.example"), MailPreference("nickname", "demo"));
                // The trimmed text may hold several comma-separated addresses;
                // MailAddressCollection parses them all.
                message.To.Add(to.Text.Trim());
                if (!string.IsNullOrWhiteSpace(cc.Text)) message.CC.Add(cc.Text.Trim());
                if (bcc != null && !string.IsNullOrWhiteSpace(bcc.Text)) message.Bcc.Add(bcc.Text.Trim());
                message.Subject = subject.Text;
                // The subject comes from the text before the first sentence end or line break: a
                // body of "明天见。谢谢" gives "明天见", and an empty body gives an empty subject.
                if (importedMailbox && string.IsNullOrWhiteSpace(message.Subject) && MailPreference("subjectFromBody", "关") == "开")
                    message.Subject = body.Text.Trim().Split(new[] { '。', '！', '？', '!', '?', '\r', '\n' }, 2)[0].Trim();
                message.Body = body.Text;
                message.SubjectEncoding = message.BodyEncoding = Encoding.UTF8;
                // The limit is 4 × 1024 × 1024 = 4194304 bytes; a larger file throws before it is
                // attached.
                if (attachment != null) { if (new FileInfo(attachment).Length > 4 * 1024 * 1024) throw new IOException("练习附件上限为 4 MB。"); message.Attachments.Add(new Attachment(attachment)); }
                using (var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = sent }) client.Send(message);
                // Recipients and copies go to history; blind copies do not.
                if (importedMailbox && MailPreference("saveContacts", "关") == "开")
                    SaveHistory(message.To.Select(m => m.Address).Concat(message.CC.Select(m => m.Address)));
            }
        } catch (Exception exception) { MessageBox.Show(this, exception.Message, "发送失败"); return; }
        // Clearing composing first stops BeginPage from saving a new draft, and the old draft file
        // is removed.
        composing = false;
        if (File.Exists(DraftFile)) File.Delete(DraftFile);
        ListFolder("已发送", null, 0, importedMailbox ? "模拟邮件已发送" : "");
    }
    /// <summary>
    /// Draws a sunken edge around a borderless TextBox: darker left and top (the top 2 pixels
    /// thick) and lighter right and bottom. Clicking the frame padding focuses the box.
    /// </summary>
    private static Panel ClassicInput(TextBox input) {
        var frame = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(2, 2, 2, 1) };
        frame.Paint += (_, e) => ControlPaint.DrawBorder(e.Graphics, frame.ClientRectangle,
            Color.FromArgb(137, 137, 137), 1, ButtonBorderStyle.Solid, Color.FromArgb(137, 137, 137), 2, ButtonBorderStyle.Solid,
            Color.FromArgb(237, 237, 237), 1, ButtonBorderStyle.Solid, Color.FromArgb(237, 237, 237), 1, ButtonBorderStyle.Solid);
        input.BorderStyle = BorderStyle.None;
        frame.Controls.Add(input);
        frame.Click += (_, __) => input.Focus();
        return frame;
    }
    /// <summary>
    /// The indicator sprite is one row of 20 pixel tiles; index picks the tile, drawn at the given
    /// size.
    /// </summary>
    private void DrawIndicator(Graphics graphics, int index, int x, int y, int size) => graphics.DrawImage(classicIndicators, new Rectangle(x, y, size, size), new Rectangle(index * 20, 0, 20, 20), GraphicsUnit.Pixel);
    /// <summary>
    /// Painted header for classic tables whose native header is hidden: titles are laid out from
    /// the current column widths and repainted when a width changes, and the select-all box stays
    /// in step with the row checks.
    /// </summary>
    private Panel ClassicColumnHeader(ListView grid) {
        var header = new Panel { Dock = DockStyle.Top, Height = 27, BackColor = Color.FromArgb(246, 244, 242), AccessibleName = "邮件列表表头" };
        var all = new CheckBox { Size = new Size(19, 19), Location = new Point(6, 4), AccessibleName = "全选本页邮件", FlatStyle = FlatStyle.Flat, BackColor = header.BackColor };
        all.Click += (_, __) => { foreach (ListViewItem item in grid.Items) item.Checked = all.Checked; };
        // Setting Checked from code does not raise Click, so this sync does not recheck every row
        // again.
        grid.ItemChecked += (_, __) => all.Checked = grid.Items.Count > 0 && grid.CheckedItems.Count == grid.Items.Count;
        header.Controls.Add(all);
        grid.ColumnWidthChanged += (_, __) => header.Invalidate();
        header.Paint += (sender, e) => {
            int x = 0;
            foreach (ColumnHeader column in grid.Columns) {
                // x is the running left edge, so each title starts 8 pixels into its column and a
                // separator is drawn before every column except the first.
                var rect = new Rectangle(x + 8, 0, Math.Max(1, column.Width - 8), header.Height);
                TextRenderer.DrawText(e.Graphics, column.Text, Font, rect, Color.Black, TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                if (x > 0) e.Graphics.DrawLine(SystemPens.ControlLight, x, 0, x, header.Height);
                x += column.Width;
            }
            DrawIndicator(e.Graphics, 6, 30, 3, 19);
            e.Graphics.DrawLine(SystemPens.ControlLight, 0, header.Height - 1, header.Width, header.Height - 1);
        };
        return header;
    }
    /// <summary>
    /// Owner-draws the rows: column 0 draws a checkbox and an icon, the last column an icon, column
    /// 1 an icon with text shifted 20 pixels, and other columns text shifted 8; each row gets a
    /// bottom separator line.
    /// </summary>
    private void StyleClassicRows(ListView grid) {
        grid.OwnerDraw = true;
        grid.DrawItem += (sender, e) => { var brush = e.Item.Selected ? SystemBrushes.Highlight : SystemBrushes.Window; e.Graphics.FillRectangle(brush, e.Bounds); };
        grid.DrawSubItem += (sender, e) => {
            Rectangle bounds = e.Bounds;
            if (e.ColumnIndex == 0) {
                var box = new Rectangle(bounds.Left + 6, bounds.Top + (bounds.Height - 13) / 2, 13, 13);
                ControlPaint.DrawCheckBox(e.Graphics, box, e.Item.Checked ? ButtonState.Checked : ButtonState.Normal);
                DrawIndicator(e.Graphics, 1, bounds.Left + 41, bounds.Top + (bounds.Height - 17) / 2, 17);
            } else if (e.ColumnIndex == grid.Columns.Count - 1) {
                DrawIndicator(e.Graphics, 3, bounds.Left + 2, bounds.Top + (bounds.Height - 17) / 2, 17);
            } else {
                if (e.ColumnIndex == 1) { DrawIndicator(e.Graphics, 2, bounds.Left + 4, bounds.Top + (bounds.Height - 17) / 2, 17); bounds.X += 20; bounds.Width -= 20; }
                else { bounds.X += 8; bounds.Width -= 8; }
                // e.Item.Font carries the bold unread style; NoPrefix keeps '&' in subjects from
                // turning into an underline.
                if (bounds.Width > 0) TextRenderer.DrawText(e.Graphics, e.SubItem.Text, e.Item.Font ?? Font, bounds, e.Item.Selected ? SystemColors.HighlightText : Color.Black, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            }
            e.Graphics.DrawLine(SystemPens.ControlLight, bounds.Left, e.Bounds.Bottom - 1, e.Bounds.Right, e.Bounds.Bottom - 1);
        };
    }

    /// <summary>
    /// Button that paints a raised 3D edge, or a sunken one while the left mouse button is held on
    /// it.
    /// </summary>
    internal sealed class ClassicMailButton : Button {
        private bool held;
        internal ClassicMailButton() { UseVisualStyleBackColor = false; FlatStyle = FlatStyle.Flat; }
        protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); held = e.Button == MouseButtons.Left; Invalidate(); }
        protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); held = false; Invalidate(); }
        /// <summary>
        /// Losing mouse capture, for example when released outside the button, clears the pressed
        /// look.
        /// </summary>
        protected override void OnMouseCaptureChanged(EventArgs e) { base.OnMouseCaptureChanged(e); if (!Capture) { held = false; Invalidate(); } }
        protected override void OnPaint(PaintEventArgs e) {
            e.Graphics.FillRectangle(SystemBrushes.Control, ClientRectangle);
            ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, held ? Border3DStyle.Sunken : Border3DStyle.Raised);
            // HidePrefix drops the '&' and its underline, so "发&送" displays as "发送".
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? SystemColors.ControlText : SystemColors.GrayText, TextFormatFlags.HidePrefix | TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            if (Focused && ShowFocusCues) { var rect = ClientRectangle; rect.Inflate(-4, -4); ControlPaint.DrawFocusRectangle(e.Graphics, rect); }
        }
    }
}
