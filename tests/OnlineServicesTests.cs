/*
 * Tests run OnlineExam against a local Python stub of the exam service. The fixture starts
 * server.py on port 0, takes the URL from the first line it prints, sets JNGK_EXAM_ENDPOINT from
 * it and stamps client-build.txt with the current UTC time. One fixture instance serves the whole
 * collection, and tests run one at a time, so the environment variable, build file and server
 * state are shared in sequence.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts stubs/exam-service/server.py on a free port and points OnlineExam at it before the class is first touched.</summary>
public sealed class ExamServiceFixture : IDisposable {
    readonly Process server;
    public ExamServiceFixture() {
        // CallerFilePath gives the path of this source file at compile time, so the script is
        // found relative to the source tree, not the output folder.
        string script = Path.Combine(Path.GetDirectoryName(Source()), "..", "stubs", "exam-service", "server.py");
        server = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" --port 0") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        // Standard error is read and discarded asynchronously so a full pipe cannot block the
        // server.
        server.ErrorDataReceived += delegate { };
        server.BeginErrorReadLine();
        string line = server.StandardOutput.ReadLine();
        // The URL starts at the first "http" in the line, and the client API path is appended.
        Environment.SetEnvironmentVariable("JNGK_EXAM_ENDPOINT", line.Substring(line.IndexOf("http", StringComparison.Ordinal)) + "jngk/api/client/");
        Build(DateTime.UtcNow.ToString("yyyyMMddHHmmss"));
    }
    static string Source([CallerFilePath] string path = null) { return path; }
    /// <summary>
    /// Overwrites the build stamp; an older stamp makes Login demand an update.
    /// </summary>
    internal static void Build(string build) {
        File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client-build.txt"), "JNGK-CLIENT-BUILD:" + build);
    }
    public void Dispose() { server.Kill(); server.Dispose(); }
}

[CollectionDefinition("exam service")]
public sealed class ExamServiceCollection : ICollectionFixture<ExamServiceFixture> { }

[Collection("exam service")]
public sealed class OnlineServicesTests {
    [Fact]
    public void LoginListsPapersAndSubmittedMarksComeBackInHistory() {
        using (OnlineExam online = OnlineExam.Login("student01", "jngk2027")) {
            Assert.Equal("模拟考试安排", online.Announcements.Single().title);
            PracticePaper listed = online.Papers.Single(p => p.Online != null);
            Assert.Equal(new object[] { "2027计算机类模拟考试", 3, 10, 90 }, new object[] { listed.Title, listed.Count, listed.Total, listed.DurationMinutes });
            PracticePaper paper = listed.Online.Start();
            Assert.Equal(3, paper.Questions.Length);
            // The server grades the choices itself (first right, second wrong) and keeps the client's 4 for the program.
            MarkItem[][] marks = paper.Online.Submit(paper.Questions, new[] { new[] { "B. 1024" }, new[] { "A. 键盘" }, new[] { "", "Python" } },
                new[] { 0, 2, 4 }.Select(score => new[] { new MarkItem { earned = score } }).ToArray());
            // 2 + 0 + 4 gives the 6 that history later reports.
            Assert.Equal(new[] { 2, 0, 4 }, marks.Select(row => row.Single().earned));
            Assert.Equal("答案不正确", marks[1][0].note);
            PracticeRecord record = online.GetHistory().Single();
            Assert.Equal(new object[] { "2027计算机类模拟考试", 6, 10 }, new object[] { record.title, record.score, record.maximum });
        }
    }

    [Fact]
    public void LoginRefusesWrongPasswordAndOldBuild() {
        Assert.Equal("账号或密码错误。", Assert.Throws<IOException>(() => OnlineExam.Login("student01", "wrong")).Message);
        ExamServiceFixture.Build("20250101000000");
        try {
            Assert.Throws<ClientUpdate.RequiredException>(() => OnlineExam.Login("student01", "jngk2027"));
        } finally {
            // The current stamp is restored so later logins in the collection succeed.
            ExamServiceFixture.Build(DateTime.UtcNow.ToString("yyyyMMddHHmmss"));
        }
    }

    [Fact]
    public void ResultTheServerRefusesStaysPendingWithoutStoppingTheNextLogin() {
        string leftover = null;
        try {
            using (OnlineExam online = OnlineExam.Login("student02", "kaoshi2027")) {
                PracticePaper paper = online.Papers.Single(p => p.Online != null).Online.Start();
                // The server refuses this attempt id, so Submit returns null and keeps the result
                // as expired.dat.
                paper.Online.AttemptId = "expired";
                Assert.Null(paper.Online.Submit(paper.Questions, paper.Questions.Select(q => new string[q.steps.Length]).ToArray(), paper.Questions.Select(q => new MarkItem[0]).ToArray()));
            }
            leftover = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Practice2027"), "expired.dat", SearchOption.AllDirectories).Single();
            using (OnlineExam online = OnlineExam.Login("student02", "kaoshi2027")) Assert.NotEmpty(online.Papers);
            Assert.True(File.Exists(leftover));
        } finally {
            if (leftover != null) File.Delete(leftover);
        }
    }

    [Fact]
    public void PracticePackIsDownloadedCachedAndKeptWhenUnchanged() {
        using (OnlineExam online = OnlineExam.Login("student02", "kaoshi2027")) {
            PracticePaper pack = online.Papers.Single(p => p.Online == null);
            Assert.Equal("2027计算机类专项练习一", pack.Title);
            Assert.True(File.Exists(Path.Combine(pack.Materials, "2", "run_sample.py")));
            // The second catalog call sends the revision it has and gets {"packs":null}.
            Assert.False(online.RefreshPractice());
            Assert.Equal(pack.Revision, online.Papers.Single(p => p.Online == null).Revision);
        }
    }
}
