/*
 * Holder classes whose fields the window fills in, and whose methods serve as event handlers and
 * callbacks. Settings-launcher tiles route clicks to the owner's settings pages. The update
 * launcher keeps one selected sidebar row and rebuilds the right-hand page for each section.
 * Launcher search opens the first option that contains the typed text.
 */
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
    private sealed class SettingsLauncherPage
    {
        public Panel body; public Panel hub; public Action center; public Panel searchBox; public TextBox search; public WindowsTaskWindow owner; public Panel view; public bool original;

        /// <summary>
        /// Centres the hub but keeps it at least 4 px from the left edge. With body 800 and hub
        /// 600, Left is 100. With body 500, the result of -50 becomes 4.
        /// </summary>
        public void CenterHub() { hub.Left = Math.Max(4, (body.ClientSize.Width - hub.Width) / 2); }
        public void BodyResized(object sender, EventArgs e) { center(); }
        public void PaintSearchBox(object sender, PaintEventArgs e) { using (Pen pen = new Pen(Color.FromArgb(153, 153, 153), 2)) e.Graphics.DrawRectangle(pen, 1, 1, searchBox.Width - 2, searchBox.Height - 2); }
        public void ShowSearchCue(object sender, EventArgs e) { PracticeMailbox.Cue(search, "查找设置", true); }
    }

    private sealed class SettingsLauncherTile
    {
        public SettingsLauncherPage launcher; public string name; public string route; public string detail; public int symbol; public Button tile;

        public void Open()
        {
            bool regularTile;
            // The listed names return without opening anything. regularTile is false only when the
            // launcher is original and the tile is 更新和安全, which opens the update launcher instead.
            switch (name) { case "手机": case "应用": case "帐户": case "轻松使用": case "搜索": case "Cortana": case "游戏": case "隐私": return; default: regularTile = !launcher.original || name != "更新和安全"; break; }
            if (!regularTile) launcher.owner.ShowQualemexUpdateLauncher(launcher.view, "Windows 更新");
            else if (launcher.owner.question.environment != null && launcher.owner.question.environment.StartsWith("qualemex-") && QualemexSettings.Pages(launcher.owner.question.environment)[0].group == route) launcher.owner.ShowQualemexSettings(launcher.view, null, 0);
            else if (route == "网络和 Internet" || Pages.ContainsKey(route)) launcher.owner.ShowGroup(launcher.view, route, null);
        }

        public void PaintTile(object sender, PaintEventArgs e)
        {
            DrawQualemexSettingsSymbol(e.Graphics, symbol, new Rectangle(15, 16, 36, 36));
            string display = name == "帐户" ? "账户" : name;
            TextRenderer.DrawText(e.Graphics, display, launcher.owner.Font, new Point(68, 14), Color.Black, TextFormatFlags.NoPadding);
            // Wider detail boxes for the 手机 and 更新和安全 tiles (225) and 帐户 (190), against 177 for
            // the rest, set where the text wraps.
            int detailWidth = name == "手机" || name == "更新和安全" ? 225 : name == "帐户" ? 190 : 177;
            TextRenderer.DrawText(e.Graphics, detail, launcher.owner.Font, new Rectangle(68, 36, detailWidth, 46), Color.FromArgb(119, 119, 119), TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
            // The hover border is drawn only while the cursor is inside the tile. The enter and
            // leave handlers invalidate the tile so it appears and disappears.
            if (tile.ClientRectangle.Contains(tile.PointToClient(Cursor.Position)))
                using (Pen pen = new Pen(Color.FromArgb(228, 228, 228), 2)) e.Graphics.DrawRectangle(pen, 1, 1, tile.Width - 2, tile.Height - 2);
        }

        public void RepaintOnEnter(object sender, EventArgs e) { tile.Invalidate(); }
        public void RepaintOnLeave(object sender, EventArgs e) { tile.Invalidate(); }
    }

    private sealed class UpdateLauncherNavigation
    {
        public Panel sidebar; public Panel page; public Button[] rows; public Button selected; public Action<string> navigate; public WindowsTaskWindow owner; public Panel view;

        public void BackToLauncher() { owner.ShowQualemexSettingsLauncher(view, true); }
        public void CloseToLauncher() { owner.ShowQualemexSettingsLauncher(view, true); }

        public void ShowSection(string section)
        {
            // First throws if no row has this AccessibleName, so section must match a row name
            // exactly.
            Button target = rows.First(row => row.AccessibleName == section);
            // Choosing the row that is already selected leaves the page as it is instead of
            // rebuilding it.
            if (selected == target) return;
            Button previous = selected;
            selected = target;
            // The old row goes back to the sidebar colour. PaintMarker reads selected, so the blue
            // bar moves with it.
            if (previous != null) previous.BackColor = sidebar.BackColor;
            selected.BackColor = Color.FromArgb(204, 204, 204);
            // Layout is suspended while the page is cleared and refilled, and the finally resumes
            // it even if a page builder throws.
            page.SuspendLayout();
            try
            {
                // The scroll position resets so each section starts at the top. The 恢复 section is
                // titled 备份.
                Clear(page); page.AutoScrollPosition = Point.Empty; Heading(page, section == "恢复" ? "备份" : section, 20, 19);
                if (section == "Windows 更新") owner.ShowQualemexUpdateLanding(page);
                else if (section == "Windows 安全中心") owner.ShowQualemexProtectionLauncher(page, view);
                else owner.ShowQualemexUpdateSidePage(page, section);
            }
            finally { page.ResumeLayout(true); }
        }
    }

    private sealed class UpdateSectionEntry
    {
        public UpdateLauncherNavigation navigation; public string name; public Button row;

        public void Open() { navigation.navigate(name); }

        public void PaintMarker(object sender, PaintEventArgs e)
        {
            // Only the selected row gets the 4×22 blue bar at its left edge.
            if (row == navigation.selected)
                using (SolidBrush brush = new SolidBrush(WindowsBlue)) e.Graphics.FillRectangle(brush, 0, 12, 4, 22);
        }
    }

    private sealed class UpdateCheckAction
    {
        public WindowsTaskWindow owner; public Label checkedAt;

        public void CheckClicked(object sender, EventArgs e)
        {
            // The same formatted text is both stored and shown, so the label matches the saved
            // value.
            string value = DateTime.Now.ToString("yyyy年MM月dd日，HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            owner.Set(UpdateSettings, "上次检查", value);
            checkedAt.Text = "上次检查时间:" + value;
        }
    }

    private sealed class SimulatedLinkNotice
    {
        public WindowsTaskWindow owner; public string text;

        public void ShowNotice(object sender, LinkLabelLinkClickedEventArgs e) { MessageBox.Show(owner, "此链接用于模拟环境。", text); }
    }

    private sealed class SecurityCenterLink
    {
        public WindowsTaskWindow owner; public Panel view;

        public void OpenHome() { owner.ShowQualemexSecurity(view, "主页"); }
    }

    private sealed class SecurityAreaLink
    {
        public SecurityCenterLink securityCenter; public string name;

        public void Open() { securityCenter.owner.ShowQualemexSecurity(securityCenter.view, name); }
    }

    private sealed class LauncherSearch
    {
        public TextBox search; public Action find; public string[] options; public Action<string> open;

        public void ShowSearchCue(object sender, EventArgs e) { PracticeMailbox.Cue(search, "查找设置", true); }

        public void OpenFirstMatch()
        {
            var filter = new SearchTextMatch();
            // Empty or whitespace-only text opens nothing.
            filter.launcherSearch = this; filter.text = search.Text.Trim(); if (filter.text.Length == 0) return;
            // The first option in array order wins when several match.
            string item = options.FirstOrDefault(filter.Matches); if (item != null) open(item);
        }

        /// <summary>
        /// Suppressing the key press keeps Enter out of the TextBox. The search itself runs through
        /// the find callback.
        /// </summary>
        public void SearchKeyDown(object sender, KeyEventArgs e) { if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; find(); } }

        internal sealed class SearchTextMatch
        {
            public LauncherSearch launcherSearch; public string text;

            /// <summary>
            /// Ordinal, case-insensitive substring test, so "windows" matches "Windows 更新".
            /// </summary>
            public bool Matches(string option) { return option.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0; }
        }
    }

    private sealed partial class LauncherRowPainter
    {
        public Button row; public WindowsTaskWindow owner; public string title; public string detail; public string glyph; public Color icon; public int symbol;
    }
}
