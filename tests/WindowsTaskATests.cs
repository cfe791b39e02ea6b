using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

public sealed class WindowsTaskATests {
    static IEnumerable<Control> All(Control root) {
        foreach (Control child in root.Controls) { yield return child; foreach (Control inner in All(child)) yield return inner; }
    }
    static T Find<T>(Control root, Func<T, bool> match) where T : Control { return All(root).OfType<T>().First(match); }
    static string[] Run(Question question, Action<WindowsTaskWindow> drive) {
        string folder = Path.Combine(Path.GetTempPath(), "wta-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try {
            using (var window = new WindowsTaskWindow(question, folder, new string[question.steps.Length], new JavaScriptSerializer(), new Dictionary<string, string>())) {
                window.Show();
                // The launcher tile 系统 leads to the System screens.
                Find<Button>(window, b => b.AccessibleName == "系统").PerformClick();
                drive(window);
                window.Close();
            }
            return new JavaScriptSerializer().Deserialize<string[]>(File.ReadAllText(Path.Combine(folder, "设置.json")));
        } finally {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void SystemPowerPageRecordsScreenTimeoutInItsStepSlot() {
        var question = new Question { type = "settings", environment = "qualemex-system", steps = new[] { new Criterion { key = "screen", label = "屏幕" } } };
        string[] saved = Run(question, window => {
            Find<Button>(window, b => b.AccessibleName == "电源和睡眠").PerformClick();
            Find<ComboBox>(window, c => c.AccessibleName == "接通电源时关闭屏幕").SelectedItem = "10分钟";
        });
        Assert.Equal(new[] { "10分钟" }, saved);
    }

    [Fact]
    public void TaskSchedulerCreatesTaskThatRecordsItsFourAnswers() {
        var question = new Question { type = "settings", environment = "system", steps = new[] { "任务名", "触发器", "时间", "状态" }.Select(label => new Criterion { label = label }).ToArray() };
        string[] saved = Run(question, window => {
            Find<Button>(window, b => b.Text == "任务计划程序").PerformClick();
            var timer = new Timer { Interval = 50 };
            timer.Tick += delegate {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "创建基本任务" && f.Visible);
                if (dialog == null) return;
                timer.Dispose();
                Find<TextBox>(dialog, t => t.AccessibleName == "名称").Text = "备份";
                ((Button)dialog.AcceptButton).PerformClick();
                Find<ComboBox>(dialog, c => c.AccessibleName == "触发器").SelectedItem = "每天";
                Find<TextBox>(dialog, t => t.AccessibleName == "时间").Text = "08:30";
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
            Find<Button>(window, b => b.Text == "创建基本任务…").PerformClick();
        });
        Assert.Equal(new[] { "备份", "每天", "08:30", "启用" }, saved);
    }
}
