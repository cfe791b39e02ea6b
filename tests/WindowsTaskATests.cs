/*
 * Drives the System screens of WindowsTaskWindow. One test sets the screen timeout on the power
 * page, and the other creates a basic task in the scheduler dialog. Each checks the answers saved
 * to 設置.json in step order.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static WindowsTaskRun;

public sealed class WindowsTaskATests {
    // The launcher tile 系统 leads to the System screens.
    static string[] Run(Question question, Action<WindowsTaskWindow> drive) {
        return Answer(question, window => { Find<Button>(window, b => b.AccessibleName == "系统").PerformClick(); drive(window); });
    }

    [Fact]
    public void SystemPowerPageRecordsScreenTimeoutInItsStepSlot() {
        // A single keyed step, so the chosen timeout lands in slot 0.
        var question = new Question { type = "settings", environment = "qualemex-system", steps = new[] { new Criterion { key = "screen", label = "屏幕" } } };
        string[] saved = Run(question, window => {
            Find<Button>(window, b => b.AccessibleName == "电源和睡眠").PerformClick();
            Find<ComboBox>(window, c => c.AccessibleName == "接通电源时关闭屏幕").SelectedItem = "10分钟";
        });
        Assert.Equal(new[] { "10分钟" }, saved);
    }

    [Fact]
    public void TaskSchedulerCreatesTaskThatRecordsItsFourAnswers() {
        // These steps carry labels but no keys; the four answers come back in label order.
        var question = new Question { type = "settings", environment = "system", steps = new[] { "任务名", "触发器", "时间", "状态" }.Select(label => new Criterion { label = label }).ToArray() };
        string[] saved = Run(question, window => {
            Find<Button>(window, b => b.Text == "任务计划程序").PerformClick();
            // Armed before the click below, because that click shows the dialog modally and blocks
            // until the dialog closes.
            OnDialog("创建基本任务", dialog => {
                Find<TextBox>(dialog, t => t.AccessibleName == "名称").Text = "备份";
                ((Button)dialog.AcceptButton).PerformClick();
                Find<ComboBox>(dialog, c => c.AccessibleName == "触发器").SelectedItem = "每天";
                Find<TextBox>(dialog, t => t.AccessibleName == "时间").Text = "08:30";
                ((Button)dialog.AcceptButton).PerformClick();
            });
            Find<Button>(window, b => b.Text == "创建基本任务…").PerformClick();
        });
        // The test never sets 状态, so 启用 is the state the created task records on its own.
        Assert.Equal(new[] { "备份", "每天", "08:30", "启用" }, saved);
    }
}
