/*
 * Tests drive the practice window and the built-in scorer through reflection on non-public
 * members, and most of them compare an "earned/possible" string built by Earned. Some tests build
 * a PracticeWindow, put answers into its fields or question folders and hand in through HandIn,
 * which reads back finalMarks. Others go through Grade, which writes a paper, an answer array and
 * question folders into a temporary session directory, runs ScorerModule.BuiltIn.Grade on it and
 * reads back scores.json. The SQL and MySQL tests also run queries against the practice table,
 * both in the window and through a started database helper.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

public sealed class GraderTests {
    /// <summary>
    /// Passed as the root argument to the scorer and to the mailbox reader.
    /// </summary>
    static readonly string Root = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Instance and static, public and non-public, so private members can be reached; GetMethod
    /// with these flags throws AmbiguousMatchException if more than one overload has the name.
    /// </summary>
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

    /// <summary>
    /// A Type target means a static call with a null instance, as in Call(typeof(PracticeWindow),
    /// "ReadMailboxFolder", ...); any other target gets an instance call on its runtime type.
    /// </summary>
    static object Call(object target, string name, params object[] args) {
        var type = target as Type ?? target.GetType();
        return type.GetMethod(name, Members).Invoke(target is Type ? null : target, args);
    }
    /// <summary>
    /// A wrong field name makes GetField return null, so the test fails with a
    /// NullReferenceException rather than an assertion.
    /// </summary>
    static T Field<T>(object target, string name) {
        return (T)target.GetType().GetField(name, Members).GetValue(target);
    }
    static PracticeWindow Window(string paper) {
        return new PracticeWindow("s2-grader", new PracticePaper(paper, "判卷测试", new JavaScriptSerializer(), null), ScorerModule.BuiltIn);
    }
    /// <summary>
    /// The session path is read before Dispose, so the folder can still be deleted afterwards.
    /// </summary>
    static void Discard(PracticeWindow window) {
        string session = Field<string>(window, "session");
        window.Dispose();
        if (Directory.Exists(session)) Directory.Delete(session, true);
    }
    /// <summary>
    /// Questions are joined with "|" and steps with ","; a choice worth 2/2 and a query question
    /// scoring 2/2 and 0/2 give "2/2|2/2,0/2".
    /// </summary>
    static string Earned(MarkItem[][] marks) {
        return string.Join("|", marks.Select(question => string.Join(",", question.Select(item => item.earned + "/" + item.possible))));
    }
    /// <summary>Hands in through Submit(true) and pumps messages until the window closes; a message box fails the test.</summary>
    static MarkItem[][] HandIn(PracticeWindow window) {
        // A WindowsFormsSynchronizationContext is installed so work posted back to the UI context
        // can run in the DoEvents loop below; the previous context is restored in finally.
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        string shown = null;
        try {
            // Every 200 ms any open form other than the window, such as a message box, is closed
            // and its title recorded, which makes Assert.Null(shown) fail.
            using (var watch = new System.Windows.Forms.Timer { Interval = 200 }) {
                watch.Tick += (sender, e) => {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(form => form != window).ToArray()) { shown = form.Text; form.Close(); }
                };
                window.Show(); watch.Start();
                Call(window, "Submit", true);
                var clock = Stopwatch.StartNew();
                // The loop stops when the window is disposed, a stray form is caught, or 60
                // seconds pass; the 20 ms sleep keeps it from spinning.
                while (!window.IsDisposed && shown == null && clock.Elapsed < TimeSpan.FromSeconds(60)) { Application.DoEvents(); Thread.Sleep(20); }
            }
            Assert.Null(shown);
            Assert.True(window.IsDisposed);
            return Field<MarkItem[][]>(window, "finalMarks");
        } finally {
            SynchronizationContext.SetSynchronizationContext(previous);
            // If hand-in did not close the window, its session folder is still removed.
            if (!window.IsDisposed) Discard(window);
        }
    }
    /// <summary>Grades a prepared session with the built-in scorer and returns earned/possible per step.</summary>
    static string Grade(string paper, string[][] answers, Action<Func<int, string>> prepare) {
        // A fresh GUID-named folder keeps calls from sharing files.
        string session = Path.Combine(Path.GetTempPath(), "s2-grader-" + Guid.NewGuid().ToString("N"));
        try {
            Directory.CreateDirectory(session);
            // Papers are written with single quotes and turned into JSON here; an apostrophe
            // inside a value would be replaced too.
            File.WriteAllText(Path.Combine(session, "试卷.json"), paper.Replace('\'', '"'));
            File.WriteAllText(Path.Combine(session, "answers.json"), new JavaScriptSerializer().Serialize(answers));
            // The callback maps a zero-based question index to its folder, so 0 gives "第01题";
            // CreateDirectory returns the existing folder if it is already there, so repeated
            // calls are fine.
            prepare(n => Directory.CreateDirectory(Path.Combine(session, "第" + (n + 1).ToString("00") + "题")).FullName);
            ScorerModule.BuiltIn.Grade(Root, session);
            return Earned(new JavaScriptSerializer().Deserialize<MarkItem[][]>(File.ReadAllText(Path.Combine(session, "scores.json"))));
        } finally { Directory.Delete(session, true); }
    }
    /// <summary>
    /// SpecifiedPickupDirectory writes the message as a file into the "已发送" subfolder instead of
    /// contacting a server.
    /// </summary>
    static void Send(string folder, string to, string subject, string attachment) {
        using (var message = new MailMessage("student@mail.example", to) { Subject = subject, Body = "您好：\r\n附件是设备验收清单。", SubjectEncoding = Encoding.UTF8, BodyEncoding = Encoding.UTF8 })
        using (var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = Directory.CreateDirectory(Path.Combine(folder, "已发送")).FullName }) {
            message.Attachments.Add(new Attachment(attachment));
            client.Send(message);
        }
    }

    [Fact]
    public void HandInGradesTheFrozenAnswers() {
        var window = Window(@"[{""module"":""计算机基础"",""type"":""choice"",""title"":""1 KB=?"",""options"":[""A. 1000"",""B. 1024""],""steps"":[{""label"":""答案"",""want"":""B. 1024"",""points"":2}]},
            {""module"":""数据库应用"",""type"":""sql"",""title"":""查询"",""steps"":[{""label"":""A 队"",""want"":""SELECT * FROM records WHERE team='A';"",""points"":2},{""label"":""最高分"",""want"":""SELECT MAX(score) FROM records"",""points"":2}]}]");
        Field<string[][]>(window, "answers")[0][0] = "B. 1024";
        // The second question's folder is used only after Prepare has run for index 1.
        Call(window, "Prepare", 1);
        string folder = (string)Call(window, "Folder", 1);
        // A BOM, a comment and different columns and ordering still earn the first step; MIN in
        // place of MAX earns nothing.
        File.WriteAllText(Path.Combine(folder, "tj01.sql"), "\uFEFF-- A 队\r\nselect id, team, score from records where team = 'A' order by score;");
        File.WriteAllText(Path.Combine(folder, "tj02.sql"), "SELECT MIN(score) FROM records;");
        Assert.Equal("2/2|2/2,0/2", Earned(HandIn(window)));
    }

    [Fact]
    public void SettingsBookmarksAndChoicesCompareTheirSlots() {
        string paper = @"[{'type':'settings','title':'分辨率','steps':[{'label':'分辨率','want':'1920 × 1080','points':3},{'label':'方向','want':'横向','points':1}]},
            {'type':'bookmark','bookmark':{'site':'校园生活站','page':'课表'},'title':'收藏','steps':[{'label':'收藏夹','want':'学习','points':2},{'label':'名称','want':'课表','points':2},{'label':'网页','want':'detail.html','points':1}]},
            {'type':'bookmark','wz2026':true,'bookmark':{},'title':'收藏并保存','steps':[{'label':'收藏','points':2},{'label':'保存网页','points':2},{'label':'保存图片','points':1}]},
            {'type':'choice','title':'1 KB=?','options':['A. 1000','B. 1024'],'steps':[{'label':'答案','want':'B. 1024','points':2}]},
            {'type':'settings','title':'未答','steps':[{'label':'类型','want':'A','points':1},{'label':'截图','review':'人工核对','points':1}]}]";
        var answers = new[] { new[] { "1920 × 1080", "纵向" }, new[] { "学习", "课表", "index.html" }, new[] { "武汉/美食文化", "已保存", "" }, new[] { "A. 1000" }, new[] { "", "" } };
        // Expected: 纵向 against 横向 loses the orientation point, index.html against detail.html
        // loses the page point, an empty third answer loses 保存图片, A. 1000 earns 0/2, and the
        // unanswered question gets 0/1 with the review step worth 0/0.
        Assert.Equal("3/3,0/1|2/2,2/2,0/1|2/2,2/2,0/1|0/2|0/1,0/0", Grade(paper, answers, folder => { }));
    }

    [Fact]
    public void ProgramsCallSolveInPythonAndC() {
        // key holds the argument list as JSON and want the expected return value.
        string steps = "'steps':[{'label':'solve(10)','key':'[10]','want':'30','points':3},{'label':'solve(4)','key':'[4]','want':'6','points':1}]";
        string paper = "[" + string.Join(",", Enumerable.Repeat("{'type':'python','title':'偶数和','starter':'def solve(n):','cStarter':''," + steps + "}", 4)) +
            ",{'type':'python','title':'负数','starter':'def solve(v):','cStarter':'','steps':[{'label':'[3,0,-1,8]','key':'[[3,0,-1,8]]','want':'2','points':2}]}]";
        var answers = new[] {
            new[] { "def solve(n):\n    return sum(range(0, n + 1, 2))\n", "Python" },
            new[] { "def solve(n):\n    return n * 3\n", "Python" },
            new[] { "int solve(int n) {\n    int s = 0;\n    for (int i = 2; i <= n; i += 2) s += i;\n    return s;\n}\n", "C" },
            new[] { "int solve(int n) {\n    return n * 3\n}\n", "C" },
            new[] { "int solve(int values[], int n) {\n    int c = 0;\n    for (int i = 0; i < n; i++) if (values[i] <= 0) c++;\n    return c;\n}\n", "C" } };
        // Evens up to 10 sum to 30 and up to 4 to 6; n * 3 gives 30 and 12, so only the first step
        // passes; the C version without a semicolon earns nothing; [3,0,-1,8] has two values at or
        // below zero.
        Assert.Equal("3/3,1/1|3/3,0/1|3/3,1/1|0/3,0/1|2/2", Grade(paper, answers, folder => { }));
    }

    [Fact]
    public void FileRulesMailAndDocumentsCheckTheQuestionFolder() {
        // Each rule lines up with one step: 待整理 is created so "absent" fails, the backup says A02
        // so "same" fails, and only 设备.txt is made read-only.
        string paper = @"[{'type':'files','title':'整理','fileRules':[{'op':'exists','path':'归档/设备.txt'},{'op':'absent','path':'待整理'},{'op':'contains','path':'归档/设备.txt','value':'A01'},{'op':'same','path':'归档/设备.txt','source':'备份.txt'},{'op':'readonly','path':'归档/设备.txt'},{'op':'readonly','path':'备份.txt'}],
                'steps':[{'label':'归档','points':1},{'label':'移走','points':1},{'label':'内容','points':1},{'label':'一致','points':1},{'label':'只读','points':1},{'label':'备份只读','points':1}]},
            {'type':'mail','title':'发信','steps':[{'label':'收件人','want':'boss@mail.example','points':2},{'label':'主题','want':'周报','points':2},{'label':'发送','points':1}]},
            {'type':'docx','title':'排版','fileRules':[{'op':'contains','path':'作答.docx','value':'技能高考'},{'op':'contains','value':'<w:b/>'},{'op':'contains','value':'9525'}],'steps':[{'label':'标题','points':2},{'label':'加粗','points':1},{'label':'字号','points':1}]},
            {'type':'files','title':'未答','steps':[{'label':'归档','points':1}]},
            {'type':'xlsx','title':'成绩','fileRules':[{'op':'contains','value':'95'},{'op':'contains','value':'96'}],'steps':[{'label':'相邻','points':1},{'label':'单格','points':1}]}]";
        // The empty fourth answer marks that question unanswered, giving 0/1.
        var answers = new[] { new[] { "x" }, new[] { "x" }, new[] { "x" }, new[] { "" }, new[] { "x" } };
        // The sent subject 验收报告 earns 0/2 even though the draft says 周报; 技能 and 高考 in separate
        // runs still match, 9525 appears only as an attribute and earns 0/1, and 9 and 5 in
        // adjacent cells do not count as 95.
        Assert.Equal("1/1,0/1,1/1,0/1,1/1,0/1|2/2,0/2,1/1|2/2,0/1,0/1|0/1|0/1,1/1", Grade(paper, answers, folder => {
            Directory.CreateDirectory(Path.Combine(folder(0), "待整理"));
            Directory.CreateDirectory(Path.Combine(folder(0), "归档"));
            File.WriteAllText(Path.Combine(folder(0), "归档", "设备.txt"), "设备：显示器\r\n编号：A01");
            File.WriteAllText(Path.Combine(folder(0), "备份.txt"), "设备：显示器\r\n编号：A02");
            File.SetAttributes(Path.Combine(folder(0), "归档", "设备.txt"), FileAttributes.ReadOnly);
            File.WriteAllText(Path.Combine(folder(1), "验收清单.txt"), "设备验收清单");
            Send(folder(1), "boss@mail.example", "验收报告", Path.Combine(folder(1), "验收清单.txt"));
            // A draft counts only for a 草稿箱 question.
            File.WriteAllText(Path.Combine(folder(1), "草稿.json"), "{\"subject\":\"周报\"}");
            using (var document = ZipFile.Open(Path.Combine(folder(2), "作答.docx"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(document.CreateEntry("word/document.xml").Open()))
                writer.Write("<w:document><w:p w:rsidR=\"9525\"><w:r><w:t>技能</w:t></w:r><w:r><w:t>高考</w:t></w:r></w:p></w:document>");
            using (var workbook = ZipFile.Open(Path.Combine(folder(4), "作答.xlsx"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(workbook.CreateEntry("xl/worksheets/sheet1.xml").Open()))
                writer.Write("<worksheet><sheetData><row r=\"1\"><c r=\"A1\"><v>9</v></c><c r=\"B1\"><v>5</v></c><c r=\"C1\"><v>96</v></c></row></sheetData></worksheet>");
        }));
    }

    [Fact]
    public void SqlWindowRunsTheQueryOnThePracticeTable() {
        var window = Window(@"[{""module"":""数据库应用"",""type"":""sql"",""title"":""查询"",""steps"":[{""label"":""A 队"",""want"":""SELECT 1"",""points"":2}]}]");
        try {
            Call(window, "Prepare", 0);
            // QueryFile(0, 0) gives the file the SQL window runs.
            File.WriteAllText((string)Call(window, "QueryFile", 0, 0), "SELECT team, SUM(score) FROM records GROUP BY team ORDER BY team;");
            using (var form = (Form)Call(window, "SqlWindow", 0)) {
                form.Show();
                // Flattens the form's controls one level deep, so anything nested further is not
                // searched.
                var controls = form.Controls.Cast<Control>().SelectMany(control => new[] { control }.Concat(control.Controls.Cast<Control>())).ToArray();
                controls.OfType<Button>().Single(button => button.Text == "执行查询").PerformClick();
                // The single read-only text box holds the output, one tab-separated row per team.
                var output = controls.OfType<TextBox>().Single(box => box.ReadOnly).Text;
                Assert.Contains("A\t171", output);
                Assert.Contains("B\t76", output);
            }
        } finally { Discard(window); }
    }

    [Fact]
    public void MailboxFolderReaderListsSentMessages() {
        string folder = Path.Combine(Path.GetTempPath(), "s2-mailbox-" + Guid.NewGuid().ToString("N"));
        try {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "验收清单.txt"), "设备验收清单");
            Send(folder, "boss@mail.example", "验收报告 第1次", Path.Combine(folder, "验收清单.txt"));
            // ReadMailboxFolder is static and reads the named subfolder under the given folder.
            var sent = (PracticeMailbox.Message[])Call(typeof(PracticeWindow), "ReadMailboxFolder", Root, folder, "已发送");
            var message = Assert.Single(sent);
            Assert.True(File.Exists(Path.Combine(folder, "已发送", message.file)));
            Assert.Equal(new[] { "验收报告 第1次", "boss@mail.example", "验收清单.txt" }, new[] { message.subject, message.to, message.attachments.Single() });
            Assert.Contains("附件是设备验收清单", message.body);
            // Nothing was written to 收件箱, so it reads as empty.
            Assert.Empty((PracticeMailbox.Message[])Call(typeof(PracticeWindow), "ReadMailboxFolder", Root, folder, "收件箱"));
        } finally { Directory.Delete(folder, true); }
    }

    [Fact]
    public void DatabaseHelperServesPracticeUntilTheWindowClosesAndMysqlAnswersAreGraded() {
        var window = Window(@"[{""module"":""数据库应用"",""type"":""mysql"",""title"":""practice"",""steps"":[{""label"":""tj11.sql"",""want"":""SELECT name FROM students WHERE team='A'"",""points"":5},{""label"":""tj12.sql"",""want"":""SELECT COUNT(*) FROM records"",""points"":5}]}]");
        Call(window, "Prepare", 0);
        Call(window, "StartDatabase", 0);
        var connection = Field<object>(window, "connection");
        int port = (int)connection.GetType().GetProperty("port").GetValue(connection);
        string password = (string)connection.GetType().GetProperty("password").GetValue(connection);
        // -N drops the column header so the output is just the number; 247 equals the 171 + 76
        // team totals in the SQL window test.
        var query = new ProcessStartInfo("mariadb", "--protocol=TCP -h 127.0.0.1 -P " + port + " -u candidate -p" + password + " -N -e \"SELECT SUM(score) FROM records\" practice")
            { UseShellExecute = false, RedirectStandardOutput = true };
        using (var client = Process.Start(query)) { Assert.Equal("247", client.StandardOutput.ReadToEnd().Trim()); client.WaitForExit(); }
        string folder = (string)Call(window, "Folder", 0);
        // The alias and BOM still earn 5/5, while deleting rows and counting students earns 0/5.
        File.WriteAllText(Path.Combine(folder, "tj11.sql"), "\uFEFFSELECT s.name FROM students s WHERE s.team = 'A';");
        File.WriteAllText(Path.Combine(folder, "tj12.sql"), "DELETE FROM records; SELECT COUNT(*) FROM students;");
        Assert.Equal("5/5,0/5", Earned(HandIn(window)));
        // Closing the window closed the helper's stdin, which stopped the server.
        Assert.Null(Field<Process>(window, "dbHost"));
        // Connecting to the same port must now be refused.
        Assert.ThrowsAny<SocketException>(() => new TcpClient("127.0.0.1", port).Dispose());
    }
}
