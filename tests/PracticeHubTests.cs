/*
 * Drives the PracticeHub form end to end. It reads its private controls by field name through
 * reflection and pumps the message loop until asynchronous results show up. The first test saves a
 * local practice record, fails one login, then logs in and checks the paper, notice and history
 * lists. The second test starts an offline attempt and uses a timer to answer each window that
 * opens in turn. It checks that the hub stays disabled until the attempt is handed in.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static WindowsTaskRun;

/// <summary>
/// Tests in the same xUnit collection never run in parallel with each other.
/// </summary>
[Collection("exam service")]
public sealed class PracticeHubTests {
    /// <summary>
    /// Reads a private instance field by name; a name that does not match makes GetField return
    /// null, so the call throws.
    /// </summary>
    static T Field<T>(PracticeHub hub, string name) {
        return (T)typeof(PracticeHub).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hub);
    }
    /// <summary>
    /// Processes window messages every 20 ms until done holds or 30 seconds pass, then asserts
    /// done, so a wait that never ends fails the test instead of hanging it.
    /// </summary>
    static void Pump(Func<bool> done) {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(30)) { Application.DoEvents(); Thread.Sleep(20); }
        Assert.True(done());
    }

    [Fact]
    public void LoginShowsServerErrorThenListsPapersNoticesAndHistory() {
        // A one-question paper whose single step is worth 2 points, so the record saved next can
        // score 1 of 2.
        var local = new PracticePaper("[{\"type\":\"choice\",\"steps\":[{\"points\":2}]}]", "本机记录卷", new System.Web.Script.Serialization.JavaScriptSerializer(), null);
        PracticeRecord.Save("student02", local, new[] { new[] { new MarkItem { earned = 1, possible = 2 } } });
        using (var hub = new PracticeHub()) {
            hub.Show();
            Field<TextBox>(hub, "account").Text = "student02";
            Field<TextBox>(hub, "password").Text = "wrong";
            Field<Button>(hub, "login").PerformClick();
            // The first login must fail with this message before the other password is tried.
            Pump(() => Field<Label>(hub, "message").Text == "账号或密码错误。");
            Field<TextBox>(hub, "password").Text = "kaoshi2027";
            Field<Button>(hub, "login").PerformClick();
            var papers = Field<ListView>(hub, "papers");
            // Both lists fill only after the login completes, so the wait covers the papers and
            // the history.
            Pump(() => papers.Items.Count > 0 && Field<ListView>(hub, "history").Items.Count > 0);
            // Exam papers first, then the cached practice pack, then the bundled papers.
            var rows = papers.Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text).ToArray();
            Assert.Equal("考试", rows.First());
            // Column 1 holds the kind; exactly these three kinds must appear, in this order of
            // first appearance.
            Assert.Equal(new[] { "考试", "练习", "本机" }, rows.Distinct());
            Assert.Equal("模拟考试安排", Field<ListView>(hub, "latest").Items[0].Text);
            // The record saved above shows as earned over possible, here 1 / 2.
            Assert.Contains(Field<ListView>(hub, "history").Items.Cast<ListViewItem>(), item => item.Text == "本机记录卷" && item.SubItems[2].Text == "1 / 2");
        }
    }

    [Fact]
    public void PracticalTaskLeavesTheAttemptOpenUntilHandIn() {
        using (var hub = new PracticeHub()) {
            hub.Show();
            Field<TextBox>(hub, "account").Text = "s19-hub";
            // The offline button is used, so only the account is filled in.
            Field<Button>(hub, "offline").PerformClick();
            Field<ListView>(hub, "papers").Items.Cast<ListViewItem>().First(item => item.Text == "2027计算机类模拟卷一").Selected = true;
            Find<Button>(hub, b => b.Text == "开始练习").PerformClick();
            PracticeWindow attempt = null;
            string asked = null;
            // Confirms the notice, presses 答题 on the docx question once the attempt is shown, and closes the result.
            using (var watch = new System.Windows.Forms.Timer { Interval = 100 }) {
                // Each tick handles whichever forms are visible, so windows shown modally by the
                // click below are answered from inside their own message loops.
                watch.Tick += delegate {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray()) {
                        if (form is ExamNoticeWindow) form.DialogResult = DialogResult.OK;
                        else if (form is ScoreWindow) form.Close();
                        else if (form.Text == "退出") { asked = form.Text; form.Close(); }
                        else if (form is PracticeWindow && attempt == null) {
                            // The attempt == null check makes the jump to question index 7 and the
                            // 答题 click happen only once.
                            attempt = (PracticeWindow)form;
                            typeof(PracticeWindow).GetMethod("ShowQuestion", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(attempt, new object[] { 7 });
                            Find<Button>(attempt, b => b.Text == "答题").PerformClick();
                        }
                    }
                };
                watch.Start();
                Find<Button>(hub, b => b.Text == "确认").PerformClick();
                // Stops once an exit prompt has been seen or a TaskPromptWindow is open over the
                // attempt.
                Pump(() => asked != null || attempt != null && Application.OpenForms.OfType<TaskPromptWindow>().Any());
                Assert.Null(asked);
                // While the task prompt is open, the attempt must still be alive and the hub must
                // still be disabled.
                Assert.False(attempt.IsDisposed || hub.Enabled);
                Application.OpenForms.OfType<TaskPromptWindow>().Single().Close();
                // Closing the task prompt must not end the attempt.
                Assert.True(attempt.Visible);
                // Hands in through the private Submit with true; any ScoreWindow that appears is
                // closed by the timer.
                typeof(PracticeWindow).GetMethod("Submit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(attempt, new object[] { true });
                // Only after hand-in does the hub re-enable and add the attempt to its history.
                Pump(() => hub.Enabled && Field<ListView>(hub, "history").Items.Count > 0);
                Assert.True(attempt.IsDisposed);
                Assert.Equal("2027计算机类模拟卷一", Field<ListView>(hub, "history").Items[0].Text);
            }
        }
    }
}
