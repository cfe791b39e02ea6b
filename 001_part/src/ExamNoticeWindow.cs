/*
 * Shows a fixed pre-exam notice dialog with a navy heading, four numbered notes and two buttons.
 * The start button returns OK and the back button returns Cancel. The minutes argument only
 * changes the duration in the first note and defaults to PracticePaper.Minutes.
 */
using System.Drawing;
using System.Windows.Forms;
internal class ExamNoticeWindow : ExamWindow {
    public ExamNoticeWindow(int minutes = PracticePaper.Minutes) {
        Text = "考前须知"; ClientSize = new Size(656, 365); StartPosition = FormStartPosition.CenterParent;
        FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false; BackColor = White;
        var heading = new Panel { Dock = DockStyle.Top, Height = 60, BackColor = Navy };
        Controls.Add(heading);
        Caption(heading, "考前须知", 21, 8, 540, 43, 24, White);
        // The first two notes are rebuilt below into a four-entry array, so the final list always
        // has four notes.
        string[] notes = { "考试时长为 " + minutes + " 分钟，点击“开始练习”后开始计时。",
            "单选题选中后自动记录，可用答题卡跳题，也可标记待检查的题目。" };
        notes = new[] { notes[0], notes[1],
            "操作题从“答题”进入。在指定试题文件夹原位保存后返回试卷。",
            "时间结束会自动交卷。交卷后可查看总分和评分明细。" };
        for (int i = 0; i < notes.Length; i++) {
            // Rows are 49 pixels apart from y = 80, giving 80, 129, 178 and 227 for the four
            // notes.
            int y = 80 + i * 49;
            // Shows a two-digit index beside each note, from "01" to "04".
            Caption(this, (i + 1).ToString("00"), 24, y, 32, 42, 15, Accent);
            Controls.Add(new Label { Text = notes[i], Font = new Font("Microsoft YaHei", 15, GraphicsUnit.Pixel), Bounds = new Rectangle(68, y, 556, 42), TextAlign = ContentAlignment.MiddleLeft, ForeColor = Ink });
        }
        var bottom = new Panel { Dock = DockStyle.Bottom, Height = 64, BackColor = Surface };
        Controls.Add(bottom); var accept = ActionButton(bottom, "开始练习", new Rectangle(496, 14, 136, 36), Gold, 16, () => DialogResult = DialogResult.OK, Ink);
        var back = ActionButton(bottom, "返回身份确认", new Rectangle(356, 14, 128, 36), Green, 15, () => DialogResult = DialogResult.Cancel);
        // Enter starts the exam and Escape returns Cancel.
        AcceptButton = accept; CancelButton = back;
    }
}
