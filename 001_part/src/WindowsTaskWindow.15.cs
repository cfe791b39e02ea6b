using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

internal sealed partial class WindowsTaskWindow : Form
{
    private sealed class d
    {
        public Panel body; public Panel hub; public Action center; public Panel searchBox; public TextBox search; public WindowsTaskWindow ani; public Panel view; public bool original;

        public void anj() { hub.Left = Math.Max(4, (body.ClientSize.Width - hub.Width) / 2); }
        public void ank(object sender, EventArgs e) { center(); }
        public void anl(object sender, PaintEventArgs e) { using (Pen pen = new Pen(Color.FromArgb(153, 153, 153), 2)) e.Graphics.DrawRectangle(pen, 1, 1, searchBox.Width - 2, searchBox.Height - 2); }
        public void anm(object sender, EventArgs e) { PracticeMailbox.Cue(search, "查找设置", true); }
    }

    private sealed class g
    {
        public d ann; public string name; public string route; public string detail; public int symbol; public Button tile;

        public void ano()
        {
            bool c;
            switch (name) { case "手机": case "应用": case "帐户": case "轻松使用": case "搜索": case "Cortana": case "游戏": case "隐私": return; default: c = !ann.original || name != "更新和安全"; break; }
            if (!c) ann.ani.ShowQualemexUpdateLauncher(ann.view, "Windows 更新");
            else if (ann.ani.question.environment != null && ann.ani.question.environment.StartsWith("qualemex-") && QualemexSettings.Pages(ann.ani.question.environment)[0].group == route) ann.ani.ShowQualemexSettings(ann.view, null, 0);
            else if (route == "网络和 Internet" || Pages.ContainsKey(route)) ann.ani.ShowGroup(ann.view, route, null);
        }

        public void anp(object sender, PaintEventArgs e)
        {
            DrawQualemexSettingsSymbol(e.Graphics, symbol, new Rectangle(15, 16, 36, 36));
            string display = name == "帐户" ? "账户" : name;
            TextRenderer.DrawText(e.Graphics, display, ann.ani.Font, new Point(68, 14), Color.Black, TextFormatFlags.NoPadding);
            int detailWidth = name == "手机" || name == "更新和安全" ? 225 : name == "帐户" ? 190 : 177;
            TextRenderer.DrawText(e.Graphics, detail, ann.ani.Font, new Rectangle(68, 36, detailWidth, 46), Color.FromArgb(119, 119, 119), TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
            if (tile.ClientRectangle.Contains(tile.PointToClient(Cursor.Position)))
                using (Pen pen = new Pen(Color.FromArgb(228, 228, 228), 2)) e.Graphics.DrawRectangle(pen, 1, 1, tile.Width - 2, tile.Height - 2);
        }

        public void anq(object sender, EventArgs e) { tile.Invalidate(); }
        public void anr(object sender, EventArgs e) { tile.Invalidate(); }
    }

    private sealed class l
    {
        public Panel sidebar; public Panel page; public Button[] rows; public Button selected; public Action<string> navigate; public WindowsTaskWindow aom; public Panel view;

        public void aon() { aom.ShowQualemexSettingsLauncher(view, true); }
        public void aoo() { aom.ShowQualemexSettingsLauncher(view, true); }

        public void aop(string section)
        {
            Button b = rows.First(row => row.AccessibleName == section);
            if (selected == b) return;
            Button previous = selected;
            selected = b;
            if (previous != null) previous.BackColor = sidebar.BackColor;
            selected.BackColor = Color.FromArgb(204, 204, 204);
            page.SuspendLayout();
            try
            {
                Clear(page); page.AutoScrollPosition = Point.Empty; Heading(page, section == "恢复" ? "备份" : section, 20, 19);
                if (section == "Windows 更新") aom.ShowQualemexUpdateLanding(page);
                else if (section == "Windows 安全中心") aom.ShowQualemexProtectionLauncher(page, view);
                else aom.ShowQualemexUpdateSidePage(page, section);
            }
            finally { page.ResumeLayout(true); }
        }
    }

    private sealed class u
    {
        public l aos; public string name; public Button row;

        public void aot() { aos.navigate(name); }

        public void aou(object sender, PaintEventArgs e)
        {
            if (row == aos.selected)
                using (SolidBrush brush = new SolidBrush(WindowsBlue)) e.Graphics.FillRectangle(brush, 0, 12, 4, 22);
        }
    }

    private sealed class z
    {
        public WindowsTaskWindow aov; public Label checkedAt;

        public void aow(object sender, EventArgs e)
        {
            string value = DateTime.Now.ToString("yyyy年MM月dd日，HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            aov.Set(UpdateSettings, "上次检查", value);
            checkedAt.Text = "上次检查时间:" + value;
        }
    }

    private sealed class ab
    {
        public WindowsTaskWindow aox; public string text;

        public void aoy(object sender, LinkLabelLinkClickedEventArgs e) { MessageBox.Show(aox, "此链接用于模拟环境。", text); }
    }

    private sealed class ac
    {
        public WindowsTaskWindow aoz; public Panel view;

        public void apa() { aoz.ShowQualemexSecurity(view, "主页"); }
    }

    private sealed class ad
    {
        public ac apb; public string name;

        public void apc() { apb.aoz.ShowQualemexSecurity(apb.view, name); }
    }

    private sealed class ae
    {
        public TextBox search; public Action find; public string[] options; public Action<string> open;

        public void apd(object sender, EventArgs e) { PracticeMailbox.Cue(search, "查找设置", true); }

        public void ape()
        {
            var filter = new af();
            filter.apg = this; filter.text = search.Text.Trim(); if (filter.text.Length == 0) return;
            string item = options.FirstOrDefault(filter.aph); if (item != null) open(item);
        }

        public void apf(object sender, KeyEventArgs e) { if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; find(); } }

        internal sealed class af
        {
            public ae apg; public string text;

            public bool aph(string s) { return s.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0; }
        }
    }

    private sealed partial class ag
    {
        public Button row; public WindowsTaskWindow api; public string title; public string detail; public string glyph; public Color icon; public int symbol;
    }
}
