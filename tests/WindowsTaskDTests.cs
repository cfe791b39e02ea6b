/*
 * Drives the security and personalization screens through local helpers. These find controls by
 * any of their names and raise Click directly. The tests check real-time protection and a folder
 * exclusion, the wallpaper, taskbar and Start folders, and the colour choices.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static WindowsTaskRun;

public sealed class WindowsTaskDTests {
    /// <summary>
    /// Returns the first control of type T, searching depth first, whose AccessibleName, Name or
    /// Text equals the given string.
    /// </summary>
    static T Find<T>(Control root, string name) where T : Control { return All(root).OfType<T>().First(c => c.AccessibleName == name || c.Name == name || c.Text == name); }
    /// <summary>
    /// Raises Click by calling the protected OnClick on the found button instead of going through
    /// PerformClick.
    /// </summary>
    static void Click(Control root, string name) { typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Find<Button>(root, name), new object[] { EventArgs.Empty }); }

    /// <summary>
    /// Wraps the shared runner with a settings question in the given environment.
    /// </summary>
    static string[] Answer(string environment, Criterion[] steps, Action<WindowsTaskWindow> drive) {
        return WindowsTaskRun.Answer(new Question { type = "settings", environment = environment, steps = steps }, drive);
    }

    [Fact]
    public void SecurityQuestionTurnsOffRealTimeProtectionAndAddsAFolderExclusion() {
        // The protection step starts at 开; the exclusion step has no initial value.
        string[] values = Answer("security", new[] { new Criterion { label = "实时保护", initial = "开" }, new Criterion { label = "排除文件夹" } }, window => {
            Click(window, "Windows 安全中心");
            Click(window, "病毒和威胁防护");
            Click(window, "管理设置");
            Find<CheckBox>(window, "实时保护").Checked = false;
            Click(window, "添加或删除排除项");
            // Armed before the menu item below opens the folder dialog.
            OnDialog("排除文件夹", dialog => {
                // The path is typed with a trailing separator; the saved answer is its last folder
                // name, Logs.
                Find<TextBox>(dialog, "排除文件夹").Text = @"C:\Data\Logs\";
                ((Button)dialog.AcceptButton).PerformClick();
            });
            Find<Button>(window, "＋ 添加排除项").ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "文件夹").PerformClick();
        });
        // Unchecking real-time protection is saved as 关.
        Assert.Equal(new[] { "关", "Logs" }, values);
    }

    [Fact]
    public void WallpaperQuestionRecordsBackgroundTaskbarAndStartFolders() {
        string[] values = Answer("qualemex-wallpaper", new[] { new Criterion { key = "background" }, new Criterion { key = "combine" }, new Criterion { key = "startFolders" } }, window => {
            Click(window, "个性化");
            Find<ComboBox>(window, "field-background").SelectedItem = "纯色";
            Click(window, "任务栏");
            ComboBox combine = Find<ComboBox>(window, "field-combine");
            combine.SelectedIndex = 1;
            // Only the last selection counts, and index 0 is saved as 始终合并.
            combine.SelectedIndex = 0;
            Click(window, "开始");
            Click(window, "选择哪些文件夹显示在“开始”菜单上");
            NetworkToggle[] folders = All(window).OfType<NetworkToggle>().ToArray();
            // The first and third toggles are checked, and their names are saved joined by |.
            folders[0].Checked = folders[2].Checked = true;
        });
        Assert.Equal(new[] { "纯色", "始终合并", "文件资源管理器|文档" }, values);
    }

    [Fact]
    public void ColourQuestionRecordsALightSystemAreaAndTheFontsPageListsEnglishFonts() {
        string[] values = Answer("qualemex-wallpaper", new[] { new Criterion { key = "mode" }, new Criterion { key = "systemColorMode" } }, window => {
            Click(window, "个性化");
            Click(window, "颜色");
            Find<ComboBox>(window, "field-mode").SelectedItem = "自定义";
            Find<ComboBox>(window, "field-systemColorMode").SelectedItem = "浅色";
            Click(window, "字体");
            // The font filter has no step, so it adds no answer.
            Find<ComboBox>(window, "筛选字体").SelectedItem = "英语";
            Assert.NotEmpty(Find<FlowLayoutPanel>(window, "字体列表，按字母顺序从最早到最新排序").Controls);
        });
        Assert.Equal(new[] { "自定义", "浅色" }, values);
    }
}
