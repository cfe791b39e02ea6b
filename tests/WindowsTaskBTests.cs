/*
 * Drives the device screens, a printer wizard and the mouse page with its properties dialog, and
 * checks the saved answers slot by slot.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static WindowsTaskRun;

public sealed class WindowsTaskBTests {
    /// <summary>
    /// Each key serves as both key and label and is worth 1 point.
    /// </summary>
    static Question Devices(params string[] keys) {
        return new Question { type = "settings", environment = "qualemex-devices", steps = keys.Select(key => new Criterion { key = key, label = key, points = 1 }).ToArray() };
    }
    /// <summary>
    /// Buttons are matched by AccessibleName.
    /// </summary>
    static void Click(Control root, string name) { Find<Button>(root, b => b.AccessibleName == name).PerformClick(); }
    static string[] Run(Question question, Action<WindowsTaskWindow> drive) {
        // Opens the 设备 tile before the test's own steps.
        return Answer(question, window => { Click(window, "设备"); drive(window); });
    }

    [Fact]
    public void PrinterWizardAddsPrinterWhoseDriverAndNameAreReadBack() {
        string[] saved = Run(Devices("driver", "printerName"), window => {
            Click(window, "打印机和扫描仪");
            // Armed before the link click below opens the wizard modally.
            OnDialog("添加打印机", dialog => {
                Button next = Find<Button>(dialog, b => b.AccessibleName == "下一步");
                Find<RadioButton>(dialog, r => r.Text.StartsWith("通过手动设置")).Checked = true;
                // One shared 下一步 button walks the wizard pages; the first model is chosen and the
                // printer is named before 完成.
                next.PerformClick();
                next.PerformClick();
                Find<ListBox>(dialog, l => l.AccessibleName == "型号").SelectedIndex = 0;
                next.PerformClick();
                Find<TextBox>(dialog, t => t.AccessibleName == "打印机名称").Text = "办公室打印机";
                next.PerformClick();
                next.PerformClick();
                Find<Button>(dialog, b => b.AccessibleName == "完成").PerformClick();
            });
            Click(window, "我需要的打印机不在列表中");
            // The printers page is rebuilt with a row for the new printer.
            Assert.Contains(All(window), c => c.AccessibleName == "办公室打印机");
        });
        // The driver is whatever the first model yields, so only its presence is checked.
        Assert.False(string.IsNullOrEmpty(saved[0]));
        Assert.Equal("办公室打印机", saved[1]);
    }

    [Fact]
    public void MousePageAndPropertiesRecordWheelPointerSchemeAndClickLock() {
        string[] saved = Run(Devices("wheel", "mouseClickLock", "mousePointerScheme"), window => {
            Click(window, "鼠标");
            // Index 1 of the wheel box is saved as 一次一个屏幕.
            Find<ComboBox>(window, c => c.Name == "field-wheel").SelectedIndex = 1;
            OnDialog("鼠标 属性", dialog => {
                // The click-lock box is saved as 开 once 确定 closes the dialog.
                Find<CheckBox>(dialog, c => c.Name == "field-mouseClickLock").Checked = true;
                Find<Button>(dialog, b => b.Text == "确定").PerformClick();
            });
            // The dialog handler above waits for this click to show 鼠标 属性.
            Click(window, "指针选项");
        });
        // The properties dialog reads the wheel mode the page wrote and keeps it.
        Assert.Equal(new[] { "一次一个屏幕", "开", "Windows 默认(系统方案)" }, saved);
    }
}
