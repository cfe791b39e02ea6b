using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[Collection("exam service")]
public sealed class PracticeHubTests {
    static T Field<T>(PracticeHub hub, string name) {
        return (T)typeof(PracticeHub).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hub);
    }
    static void Pump(Func<bool> done) {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(30)) { Application.DoEvents(); Thread.Sleep(20); }
        Assert.True(done());
    }

    [Fact]
    public void LoginShowsServerErrorThenListsPapersNoticesAndHistory() {
        var local = new PracticePaper("[{\"type\":\"choice\",\"steps\":[{\"points\":2}]}]", "本机记录卷", new System.Web.Script.Serialization.JavaScriptSerializer(), null);
        PracticeRecord.Save("student02", local, new[] { new[] { new MarkItem { earned = 1, possible = 2 } } });
        using (var hub = new PracticeHub()) {
            hub.Show();
            Field<TextBox>(hub, "account").Text = "student02";
            Field<TextBox>(hub, "password").Text = "wrong";
            Field<Button>(hub, "login").PerformClick();
            Pump(() => Field<Label>(hub, "message").Text == "账号或密码错误。");
            Field<TextBox>(hub, "password").Text = "kaoshi2027";
            Field<Button>(hub, "login").PerformClick();
            var papers = Field<ListView>(hub, "papers");
            Pump(() => papers.Items.Count > 0 && Field<ListView>(hub, "history").Items.Count > 0);
            // Exam papers first, then the cached practice pack, then the bundled papers.
            var rows = papers.Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text).ToArray();
            Assert.Equal("考试", rows.First());
            Assert.Equal(new[] { "考试", "练习", "本机" }, rows.Distinct());
            Assert.Equal("模拟考试安排", Field<ListView>(hub, "latest").Items[0].Text);
            Assert.Contains(Field<ListView>(hub, "history").Items.Cast<ListViewItem>(), item => item.Text == "本机记录卷" && item.SubItems[2].Text == "1 / 2");
        }
    }
}
