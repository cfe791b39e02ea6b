/*
 * Switches one window among three overlapping full-size panels (sign-in, lobby, confirmation),
 * with Page keeping exactly one visible. Sign-in either logs in through OnlineExam on a background
 * task or goes offline with only an account name. Both paths end in EnterLobby, which stores the
 * access object and user, then fills the notice, paper and history lists. Each paper row carries
 * its PracticePaper as the item Tag, which Choose reads back for the confirmation text. Begin
 * starts the attempt window and disables the hub until that window closes. The online field is
 * shared state that LogOut and form closing dispose.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
/// <summary>
/// The main window: public notices and sign-in, then the papers with notices and history, then the
/// identity confirmation before a paper opens.
/// </summary>
internal sealed class PracticeHub : ExamWindow {
    /// <summary>
    /// Marks the process DPI-aware, so Windows does not bitmap-scale its windows.
    /// </summary>
    [DllImport("user32.dll")] static extern bool SetProcessDPIAware();
    /// <summary>
    /// Creates no window. Where user32 lacks the call (Mono), the default DPI mode stays.
    /// </summary>
    internal static void EnterNativeWindowDpi() {
        try { SetProcessDPIAware(); } catch (EntryPointNotFoundException) { } catch (DllNotFoundException) { }
    }
    /// <summary>
    /// The three panels occupy the same area; visibility alone decides which page shows.
    /// </summary>
    readonly Panel signIn = new Panel { Dock = DockStyle.Fill }, lobby = new Panel { Dock = DockStyle.Fill },
        confirm = new Panel { Dock = DockStyle.Fill };
    readonly TextBox account = new TextBox { AccessibleName = "练习账号", Bounds = new Rectangle(560, 70, 300, 28) },
        password = new TextBox { AccessibleName = "密码", UseSystemPasswordChar = true, Bounds = new Rectangle(560, 140, 300, 28) };
    readonly ListView notices = Table("公告", new[] { "公告", "内容" }, new[] { 150, 300 }),
        latest = Table("最新公告", new[] { "公告", "内容" }, new[] { 120, 226 }),
        papers = Table("试卷列表", new[] { "试卷", "类型", "题数", "满分", "时长" }, new[] { 250, 80, 50, 50, 60 }),
        history = Table("成绩记录", new[] { "试卷", "交卷时间", "成绩" }, new[] { 150, 126, 70 });
    readonly Label message, welcome, identity;
    readonly Button login, offline;
    /// <summary>
    /// online is null while offline or logged out; user holds the trimmed account name used for the
    /// confirmation text and the practice records.
    /// </summary>
    OnlineExam online;
    string user;
    PracticePaper chosen;
    public PracticeHub() {
        Text = "技考云 · 计算机类技能高考模拟练习"; ClientSize = new Size(960, 600); MinimumSize = new Size(960, 600);
        StartPosition = FormStartPosition.CenterScreen; BackColor = Canvas; Font = new Font("Microsoft YaHei", 10);
        // The Fill panels are added before the top bar, so the bar docks first and each panel
        // fills only the area below its 64 pixels.
        Controls.Add(signIn); Controls.Add(lobby); Controls.Add(confirm);
        var top = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = Navy };
        Controls.Add(top);
        Caption(top, "计算机类技能高考模拟练习", 18, 8, 420, 31, 22, White);
        Caption(top, "考试练习一体化客户端", 19, 39, 385, 16, 12, LightText);

        Caption(signIn, "考务公告", 24, 16, 300, 30, 17, White);
        notices.Bounds = new Rectangle(24, 50, 470, 460); signIn.Controls.Add(notices);
        Caption(signIn, "练习账号", 560, 40, 300, 26, 15, White); signIn.Controls.Add(account);
        Caption(signIn, "密码", 560, 110, 300, 26, 15, White); signIn.Controls.Add(password);
        login = ActionButton(signIn, "登录", new Rectangle(560, 192, 140, 38), Gold, 16, LogIn, Ink);
        // Offline entry needs only a non-blank account; the password is ignored and EnterLobby
        // receives null access.
        offline = ActionButton(signIn, "离线练习", new Rectangle(720, 192, 140, 38), Green, 15, () => {
            if (account.Text.Trim().Length == 0) { message.Text = "请输入练习账号。"; return; }
            EnterLobby(null, account.Text.Trim());
        });
        message = Caption(signIn, "", 560, 244, 380, 60, 14, Gold);
        // Pressing Enter in either sign-in box runs LogIn.
        AcceptButton = login;

        welcome = Caption(lobby, "", 24, 16, 500, 30, 17, White);
        papers.Bounds = new Rectangle(24, 50, 520, 410); lobby.Controls.Add(papers);
        // A double-click on a row does the same as the start button.
        papers.DoubleClick += delegate { Choose(); };
        ActionButton(lobby, "开始练习", new Rectangle(24, 474, 140, 38), Gold, 16, Choose, Ink);
        ActionButton(lobby, "刷新题库", new Rectangle(176, 474, 120, 38), Surface, 15, () => RefreshPapers(true), Ink);
        ActionButton(lobby, "退出登录", new Rectangle(424, 474, 120, 38), Red, 15, LogOut);
        Caption(lobby, "最新公告", 566, 16, 300, 30, 17, White);
        latest.Bounds = new Rectangle(566, 50, 370, 170); lobby.Controls.Add(latest);
        Caption(lobby, "成绩记录", 566, 230, 300, 30, 17, White);
        history.Bounds = new Rectangle(566, 264, 370, 244); lobby.Controls.Add(history);

        Caption(confirm, "身份确认", 240, 36, 480, 40, 24, White);
        identity = new Label { Bounds = new Rectangle(240, 86, 480, 200), ForeColor = White,
            Font = new Font("Microsoft YaHei", 16, GraphicsUnit.Pixel) };
        confirm.Controls.Add(identity);
        ActionButton(confirm, "确认", new Rectangle(240, 310, 140, 38), Gold, 16, Begin, Ink);
        ActionButton(confirm, "返回", new Rectangle(396, 310, 120, 38), White, 15, () => Page(lobby), Ink);

        Page(signIn);
        Shown += async delegate {
            // The notices need no login; without the service they are simply left out.
            try { Fill(notices, (await Task.Run(() => OnlineExam.GetAnnouncements())).Select(n => new[] { n.title, n.body })); }
            catch (Exception) { }
        };
        // Releases any online session still held when the hub closes.
        FormClosed += delegate { if (online != null) online.Dispose(); };
    }
    static ListView Table(string name, string[] columns, int[] widths) {
        var list = new ListView { View = View.Details, FullRowSelect = true, GridLines = true, MultiSelect = false,
            HideSelection = false, BackColor = White, ForeColor = Ink, AccessibleName = name };
        for (int i = 0; i < columns.Length; i++) list.Columns.Add(columns[i], widths[i]);
        return list;
    }
    /// <summary>
    /// When tags is given, it must have at least as many entries as rows, because row i takes
    /// tags[i] as its Tag.
    /// </summary>
    static void Fill(ListView list, System.Collections.Generic.IEnumerable<string[]> rows, object[] tags = null) {
        list.BeginUpdate();
        list.Items.Clear();
        int i = 0;
        // The post-increment tests the old index, so rows 1, 3, 5 (the second, fourth, sixth) get
        // the Surface stripe.
        foreach (var row in rows) { var item = new ListViewItem(row) { Tag = tags == null ? null : tags[i] }; if (i++ % 2 != 0) item.BackColor = Surface; list.Items.Add(item); }
        list.EndUpdate();
    }
    void Page(Panel page) {
        foreach (var each in new[] { signIn, lobby, confirm }) each.Visible = each == page;
    }
    async void LogIn() {
        // The account name is trimmed but the password is used exactly as typed.
        string name = account.Text.Trim(), secret = password.Text;
        if (name.Length == 0 || secret.Length == 0) { message.Text = "请输入练习账号和密码。"; return; }
        // Both buttons stay disabled during the request, so neither login nor offline entry can
        // start twice; finally re-enables them on every outcome.
        login.Enabled = offline.Enabled = false; message.Text = "正在登录…";
        try {
            EnterLobby(await Task.Run(() => OnlineExam.Login(name, secret)), name);
            message.Text = "";
        } catch (ClientUpdate.RequiredException) {
            message.Text = "";
            ClientUpdate.Prompt(true);
            Close();
        } catch (Exception error) {
            message.Text = error.Message;
        } finally {
            login.Enabled = offline.Enabled = true;
        }
    }
    /// <summary>
    /// online is null for offline practice, which lists only the bundled papers.
    /// </summary>
    void EnterLobby(OnlineExam access, string name) {
        // The password box is emptied so the secret does not stay in the sign-in page after
        // leaving it.
        online = access; user = name; password.Text = "";
        welcome.Text = "练习账号  " + name + (access == null ? "（离线）" : "");
        Fill(latest, (access == null ? new OnlineExam.Announcement[0] : access.Announcements).Select(n => new[] { n.title, n.body }));
        ListPapers();
        ShowHistory();
        Page(lobby);
    }
    void ListPapers() {
        PracticePaper[] bundled;
        try { bundled = PracticePaper.Load(AppDomain.CurrentDomain.BaseDirectory); }
        catch (InvalidDataException error) { bundled = new PracticePaper[0]; MessageBox.Show(this, error.Message, "本机练习卷"); }
        // Exam papers come first, then the cached practice papers, then the bundled ones.
        var all = (online == null ? new PracticePaper[0] : online.Papers).Concat(bundled).ToArray();
        // The type column checks Online first, then Materials; the tags are the same array, so row
        // i's Tag is all[i].
        Fill(papers, all.Select(p => new[] { p.Title, p.Online != null ? "考试" : p.Materials != null ? "练习" : "本机",
            p.Count.ToString(), p.Total.ToString(), p.DurationMinutes + " 分钟" }), all);
    }
    async void ShowHistory() {
        // Local records are always shown; remote ones are added only online, and an IOException
        // leaves just the local list.
        var local = PracticeRecord.Load(user);
        PracticeRecord[] remote = new PracticeRecord[0];
        if (online != null) try { remote = await Task.Run(() => online.GetHistory()); } catch (IOException) { }
        // Records are sorted newest first by submitted, a count of seconds from
        // PracticeRecord.Epoch converted to local time.
        Fill(history, remote.Concat(local).OrderByDescending(r => r.submitted).Select(r => new[] { r.title,
            PracticeRecord.Epoch.AddSeconds(r.submitted).ToLocalTime().ToString("yyyy-MM-dd HH:mm"), r.score + " / " + r.maximum }));
    }
    async void RefreshPapers(bool asked) {
        // asked is true only for the refresh button, so automatic refreshes stay silent on errors;
        // the list is rebuilt either way.
        if (online != null) try { await Task.Run(() => online.RefreshPractice()); } catch (IOException error) { if (asked) MessageBox.Show(this, error.Message, "刷新题库"); }
        ListPapers();
    }
    void LogOut() {
        if (online != null) online.Dispose();
        // The paper and history lists are not cleared here; the next EnterLobby refills them.
        online = null; Fill(latest, new string[0][]); Page(signIn);
    }
    void Choose() {
        if (papers.SelectedItems.Count == 0) { MessageBox.Show(this, "请先选择试卷。", "开始练习"); return; }
        // The Tag was set by ListPapers, so it is the PracticePaper shown in that row.
        chosen = (PracticePaper)papers.SelectedItems[0].Tag;
        identity.Text = "练习账号：" + user + "\n试卷：" + chosen.Title + "\n题量：" + chosen.Count + " 题\n满分：" +
            chosen.Total + " 分\n时长：" + chosen.DurationMinutes + " 分钟";
        Page(confirm);
    }
    void Begin() {
        // Any result other than OK from the notice dialog leaves the confirmation page open.
        using (var notice = new ExamNoticeWindow(chosen.DurationMinutes))
            if (notice.ShowDialog(this) != DialogResult.OK) return;
        // paper may be replaced by the started attempt, while chosen keeps the listed entry for
        // the next start.
        var paper = chosen;
        PracticeWindow window;
        try {
            // A listed exam paper has no questions until its attempt starts.
            if (paper.Online != null) paper = paper.Online.Start();
            window = new PracticeWindow(user, paper, ScorerModule.Refresh());
        } catch (IOException error) {
            MessageBox.Show(this, error.Message, "开始练习");
            return;
        }
        // The attempt window hides itself while a task runs, which would end a modal loop, so it is
        // shown modeless and the hub is disabled until it closes.
        window.FormClosed += delegate {
            // BeginInvoke defers this work until FormClosed has returned, so the attempt window
            // finishes closing before its result is shown and it is disposed.
            BeginInvoke((MethodInvoker)delegate {
                Enabled = true;
                window.ShowResultIfSubmitted();
                window.Dispose();
                Page(lobby);
                ShowHistory();
                // false keeps a background refresh failure from showing a message box after the
                // attempt.
                RefreshPapers(false);
            });
        };
        MatchWindow(window, this);
        Enabled = false;
        // Passing this makes the hub the owner of the attempt window.
        window.Show(this);
    }
}
