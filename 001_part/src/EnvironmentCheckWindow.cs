/*
 * Checks at startup that each required external program is found and that the client's bundled
 * runtime files exist next to the executable. If everything is present, it closes itself with OK
 * straight away. Otherwise it lists each requirement with its status and waits for the user to
 * recheck or exit. The detect delegate is called once when the window is shown and again from the
 * recheck button. It is declared before it is assigned so that the button's lambda can capture it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
internal class EnvironmentCheckWindow : ExamWindow {
    public EnvironmentCheckWindow() {
        Text = "技考云 · 考试环境检测"; ClientSize = new Size(540, 405); StartPosition = FormStartPosition.CenterParent;
        FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false;
        Font = new Font("Microsoft YaHei", 10); BackColor = Canvas; Padding = new Padding(12);
        var status = new Label { Dock = DockStyle.Top, Height = 53, Padding = new Padding(14, 4, 12, 4),
            BackColor = Navy, ForeColor = White, TextAlign = ContentAlignment.MiddleLeft };
        var checks = new ListView { View = View.Details, Dock = DockStyle.Fill, FullRowSelect = true,
            GridLines = true, ForeColor = Ink, BackColor = White, AccessibleName = "软件检测结果" };
        checks.Columns.Add("所需软件", 265); checks.Columns.Add("检查结果", 205);
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 53, Padding = new Padding(9),
            BackColor = Surface, FlowDirection = FlowDirection.RightToLeft };
        Action detect = null;
        // The lambda calls detect at click time, so the later assignment below is the one that
        // runs.
        var recheck = ActionButton(buttons, "重新检测", new Rectangle(0, 0, 98, 30), Green, 14, () => detect());
        var exit = ActionButton(buttons, "退出", new Rectangle(0, 0, 83, 30), Red, 14, () => DialogResult = DialogResult.Cancel);
        // The filled list is added first so that the top status bar and bottom button bar dock
        // before it, and the list takes only the space left between them.
        Controls.Add(checks); Controls.Add(status); Controls.Add(buttons);
        CancelButton = exit; AcceptButton = recheck;
        detect = delegate {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // names and found are matched by index and must stay the same length and order.
            string[] names = { "WPS 文字", "WPS 表格", "WPS 演示", "Adobe Photoshop", "PyCharm",
                "Python 3", "Navicat for MySQL", "Microsoft Edge", "客户端自带判分和 MySQL" };
            bool[] found = {
                ExamApps.Word != null, ExamApps.Excel != null, ExamApps.Slides != null,
                ExamApps.Photoshop != null, ExamApps.PyCharm != null, ExamApps.Python != null,
                ExamApps.Navicat != null, ExamApps.Edge != null,
                File.Exists(Path.Combine(root, "runtime\\python.exe")) &&
                File.Exists(Path.Combine(root, "mysql5.7.43\\bin\\mysqld.exe")) &&
                File.Exists(Path.Combine(root, "判卷.py")) &&
                File.Exists(Path.Combine(root, "万维设置页.json")) &&
                File.Exists(Path.Combine(root, "practice-hub\\index.html"))
            };
            // Setting DialogResult on a modal form closes it, so a fully ready environment never
            // shows the list.
            if (found.All(value => value)) { DialogResult = DialogResult.OK; return; }
            checks.BeginUpdate();
            try {
                checks.Items.Clear();
                for (int i = 0; i < names.Length; i++) {
                    var row = new ListViewItem(new[] { names[i], found[i] ? "已找到" : "未找到" });
                    // Missing items are drawn in red, and odd rows get the surface colour to
                    // stripe the list.
                    if (!found[i]) row.ForeColor = Red; if (i % 2 != 0) row.BackColor = Surface;
                    checks.Items.Add(row);
                }
                // The status text is only ever set on failure, so it keeps this message after
                // later rechecks too.
                status.Text = "请确认缺少的软件已安装、客户端已完整解压，再点重新检测。";
            } finally { checks.EndUpdate(); }
        };
        Shown += delegate { detect(); };
    }
}
