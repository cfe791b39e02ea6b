/*
 * Nested holder classes whose fields are captured by the event handlers and delegates of the
 * simulated security pages. Their constructors set nothing, so the caller must fill in owner, the
 * view panel and the other fields before any handler runs. Most methods only forward to the owning
 * window's Show methods to move between pages. The rest write string settings through Set, keyed
 * by an environment and a label, and then call a refresh or rebuild delegate so the page shows the
 * new value.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

internal sealed partial class WindowsTaskWindow : Form {
    /// <summary>
    /// Keeps the resize handler in a field so that OnContentDisposed can detach the same delegate
    /// instance that was attached to content.SizeChanged.
    /// </summary>
    sealed class SecurityPageState {
        public QualemexScrollPanel content;
        public Panel help;
        public EventHandler resize;
        public WindowsTaskWindow owner;
        public SecurityPageState() {
        }
        public void OnContentResize(object sender, EventArgs e) {
            owner.LayoutQualemexSecurityHelp(content, help);
        }
        public void OnContentDisposed(object sender, EventArgs e) {
            content.SizeChanged -= resize;
        }
    }
    sealed class SecurityLinkState {
        public SecurityPageState page;
        public string name;
        public SecurityLinkState() {
        }
        /// <summary>
        /// Opens the subpage named by name inside the page's content panel, so every link shares
        /// one SecurityPageState.
        /// </summary>
        public void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            page.owner.OpenQualemexSecurityPage(page.content, name);
        }
    }
    sealed class SecurityTabState {
        public SecurityLinkState link;
        public SecurityPageState page;
        public string symbol;
        public int referenceSymbol;
        public LinkLabel tab;
        public SecurityTabState() {
        }
        /// <summary>
        /// A Tag of true marks the selected tab and draws a 4×23 blue bar at its left edge. A 32×32
        /// symbol centred vertically is tried next; for a 40-pixel tab its top is (40−32)/2 = 4. If
        /// that draw reports success, painting stops. Otherwise the glyph string is drawn in Segoe
        /// MDL2 Assets.
        /// </summary>
        public void OnTabPaint(object sender, PaintEventArgs e) {
            if (tab.Tag is bool && (bool)tab.Tag)
                using (var lineBrush = new SolidBrush(WindowsBlue))
                    e.Graphics.FillRectangle(lineBrush, 0, 9, 4, 23);
            if (DrawQualemexSettingsSymbol(
                e.Graphics, referenceSymbol,
                new Rectangle(2, (tab.Height - 32) / 2, 32, 32))) return;
            using (var icon = new Font("Segoe MDL2 Assets", 12f))
                TextRenderer.DrawText(e.Graphics, symbol, icon,
                    new Rectangle(6, 0, 23, tab.Height),
                    Color.FromArgb(35, 35, 35),
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
    sealed class OverviewBackState {
        public WindowsTaskWindow owner;
        public Panel content;
        public OverviewBackState() {
        }
        public void ShowOverview() {
            owner.ShowQualemexSecurityOverview(content);
        }
    }
    sealed class UpdateLauncherState {
        public WindowsTaskWindow owner;
        public Panel view;
        public UpdateLauncherState() {
        }
        public void ShowUpdateLauncher() {
            // The launcher is shown in the view's parent rather than the view itself, so the
            // parent must be a Panel or the cast throws.
            owner.ShowQualemexUpdateLauncher((Panel)view.Parent, "Windows 安全中心");
        }
    }
    sealed class VirusProtectionState {
        public WindowsTaskWindow owner;
        public Panel view;
        public VirusProtectionState() {
        }
        public void ShowOverview() {
            owner.ShowQualemexSecurityOverview(view);
        }
        /// <summary>
        /// The back delegate of the subpage returns to the virus protection page. The saved option
        /// defaults to 快速扫描. The arrays options, details and tops are parallel by index, with four
        /// entries each.
        /// </summary>
        public void ShowScanOptions() {
            owner.SecuritySubpage(view, "扫描选项", delegate() {
                owner.ShowQualemexVirusProtection(view);
            }, null);
            var selected = owner.Setting(QualemexSecurityEnvironment, "扫描选项", "快速扫描");
            var options = new[] { "快速扫描", "完全扫描", "自定义扫描", "Windows Defender 脱机版扫描" };
            SecurityText(view, "运行快速、完全、自定义或 Windows Defender 脱机版扫描。", 24, 77);
            SecurityText(view, "当前没有威胁。" + Environment.NewLine + "上次扫描时间:不可用", 24, 128);
            owner.AddQualemexThreatLinks(view, 175);
            var details = new[] {
                "检查系统中经常发现威胁的文件夹。",
                "检查硬盘上的所有文件和正在运行的程序。此扫描所需时间可能超过一小时。",
                "选择要检查的文件和位置。",
                "某些恶意软件可能特别难以从设备中删除。Windows Defender 脱机版可帮助你使用最新的威胁定义查找并删除它们。这将重启设备，所需时间约为 15 分钟。"
            };
            // Vertical offsets of the four radio buttons inside optionsPanel. Each description
            // label sits 30 pixels lower and 30 pixels to the right of its radio button.
            var tops = new[] { 0, 80, 177, 256 };
            var optionsPanel = new Panel { Bounds = new Rectangle(24, 300, 510, 357) };
            view.Controls.Add(optionsPanel);
            for (var i = 0; i < options.Length; i++) {
                var option = options[i];
                var top = tops[i];
                // A radio is checked only when the stored string equals its option exactly. A
                // stored value that matches none of the options leaves all four unchecked.
                var radio = new RadioButton {
                    Text = option, AutoSize = true, Location = new Point(0, top), Checked = selected == option
                };
                radio.CheckedChanged += delegate(object sender, EventArgs e) {
                    if (radio.Checked) owner.Set(QualemexSecurityEnvironment, "扫描选项", option);
                };
                // Click also saves, because clicking an already checked radio does not raise
                // CheckedChanged. Each iteration declares its own option and radio, so every
                // closure keeps the right pair.
                radio.Click += delegate(object sender, EventArgs e) {
                    if (radio.Checked) owner.Set(QualemexSecurityEnvironment, "扫描选项", option);
                };
                optionsPanel.Controls.Add(radio);
                optionsPanel.Controls.Add(new Label {
                    Text = details[i], ForeColor = Color.DimGray, AutoSize = true,
                    MaximumSize = new Size(484, 0), Location = new Point(30, top + 30)
                });
            }
            // The status label lies below the scan button at 665. The button only writes a
            // completion message into it.
            var status = TextAt(view, "", 24, 709);
            ActionAt(view, "立即扫描", 24, 665, delegate() {
                status.Text = "模拟扫描已完成。";
            });
        }
        public void ShowProtectionSettings() {
            owner.ShowQualemexProtectionSettings(view);
        }
    }
    sealed class ProtectionSettingsState {
        public WindowsTaskWindow owner;
        public Panel view;
        public ProtectionSettingsState() {
        }
        public void ShowVirusProtection() {
            owner.ShowQualemexVirusProtection(view);
        }
        public void ShowControlledAccess() {
            owner.ShowQualemexControlledAccess(view);
        }
        public void ShowExclusions() {
            owner.ShowQualemexExclusions(view);
        }
    }
    sealed class ControlledAccessState {
        public CheckBox control;
        public LinkLabel history;
        public Button folders;
        public LinkLabel allow;
        public Panel recovery;
        public Action layout;
        public WindowsTaskWindow owner;
        public Panel view;
        public ControlledAccessState() {
        }
        public void ShowProtectionSettings() {
            owner.ShowQualemexProtectionSettings(view);
        }
        public void ShowProtectedFolders() {
            owner.ShowQualemexProtectedFolders(view);
        }
        /// <summary>
        /// The history link, the folders button and the allow link are shown only while control is
        /// checked. The recovery panel moves from 313 down to 406 to make room for them.
        /// </summary>
        public void UpdateLayout() {
            history.Visible = folders.Visible = allow.Visible = control.Checked;
            recovery.Top = control.Checked ? 406 : 313;
        }
        /// <summary>
        /// Goes through the layout delegate, which must be assigned before the checkbox changes.
        /// </summary>
        public void OnControlChanged(object sender, EventArgs e) {
            layout();
        }
    }
    sealed class ProtectedFoldersState {
        public Action refresh;
        public WindowsTaskWindow owner;
        public Panel view;
        public ProtectedFoldersState() {
        }
        public void ShowControlledAccess() {
            owner.ShowQualemexControlledAccess(view);
        }
        public void ShowProtectedFolders() {
            owner.ShowQualemexProtectedFolders(view);
        }
        /// <summary>
        /// The list is refreshed after the edit dialog returns, whatever the outcome, so that any
        /// saved folder appears.
        /// </summary>
        public void AddProtectedFolder() {
            owner.EditQualemexSecurityEntry("添加受保护的文件夹", ProtectedFolder, "输入文件夹的完整路径");
            refresh();
        }
    }
    sealed class ExclusionsState {
        public Action refresh;
        public ContextMenuStrip menu;
        public Button add;
        public WindowsTaskWindow owner;
        public Panel view;
        public ExclusionsState() {
        }
        public void ShowProtectionSettings() {
            owner.ShowQualemexProtectionSettings(view);
        }
        public void ShowExclusions() {
            owner.ShowQualemexExclusions(view);
        }
        /// <summary>
        /// Opens the add menu at an offset of (84, −20) relative to the add button.
        /// </summary>
        public void OnAddClicked(object sender, EventArgs e) {
            menu.Show(add, new Point(84, -20));
        }
        /// <summary>
        /// The context menu strip is disposed explicitly from this handler.
        /// </summary>
        public void OnMenuDisposed(object sender, EventArgs e) {
            menu.Dispose();
        }
    }
    /// <summary>
    /// One instance is shared by every item of a kind; the kind text is used in both the dialog
    /// title and the prompt choice.
    /// </summary>
    sealed class ExclusionKindState {
        public string kind;
        public ExclusionKindState() {
        }
    }
    sealed class ExclusionItemState {
        public ExclusionKindState kindState;
        public ExclusionsState exclusions;
        public string label;
        public ExclusionItemState() {
        }
        /// <summary>
        /// The prompt asks for a full folder path only when the kind is 文件夹; every other kind asks
        /// for a process name. The exclusions list is refreshed afterwards.
        /// </summary>
        public void OnItemClicked(object sender, EventArgs e) {
            exclusions.owner.EditQualemexSecurityEntry("添加" + kindState.kind, label, kindState.kind == "文件夹" ? "输入文件夹的完整路径" : "输入进程名称");
            exclusions.refresh();
        }
    }
    sealed class RemoveEntryState {
        public WindowsTaskWindow owner;
        public string label;
        public Action refresh;
        public RemoveEntryState() {
        }
        /// <summary>
        /// An entry is removed by writing an empty string under its label, and the list is then
        /// rebuilt.
        /// </summary>
        public void RemoveEntry() {
            owner.Set(owner.SecurityEnvironment, label, "");
            refresh();
        }
    }
    /// <summary>
    /// Shared by EditInputState to learn which window and which setting label the dialog edits.
    /// </summary>
    sealed class EditEntryState {
        public WindowsTaskWindow owner;
        public string label;
        public EditEntryState() {
        }
    }
    sealed class EditDialogState {
        public Form dialog;
        public EditDialogState() {
        }
    }
    sealed class EditInputState {
        public EditDialogState dialogState;
        public EditEntryState entry;
        public TextBox input;
        public Button confirm;
        public EditInputState() {
        }
        /// <summary>
        /// Blank input is ignored and the dialog stays open. In the "security" environment, file
        /// types lose their leading dots (".log" becomes "log"). Folder paths lose trailing
        /// separators and keep only the last segment ("C:\Data\Logs\" becomes "Logs"). If this
        /// leaves nothing, as with "\\" or "...", the value is rejected. Only a non-empty value is
        /// saved before DialogResult is set to OK.
        /// </summary>
        public void Confirm() {
            var value = input.Text.Trim();
            if (value.Length == 0) return;
            if (entry.owner.SecurityEnvironment == "security") {
                if (entry.label == "排除文件类型") value = value.TrimStart('.');
                if (entry.label == "排除文件夹") {
                    value = value.TrimEnd('\\', '/');
                    value = value.Substring(value.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                }
            }
            if (value.Length == 0) return;
            entry.owner.Set(entry.owner.SecurityEnvironment, entry.label, value);
            dialogState.dialog.DialogResult = DialogResult.OK;
        }
        /// <summary>
        /// Enables confirm only for non-blank text. Confirm still checks again, because trimming
        /// dots or separators can empty the value.
        /// </summary>
        public void OnInputChanged(object sender, EventArgs e) {
            confirm.Enabled = input.Text.Trim().Length > 0;
        }
    }
    sealed class FirewallState {
        public WindowsTaskWindow owner;
        public Panel view;
        public FirewallState() {
        }
        public void ShowOverview() {
            owner.ShowQualemexSecurityOverview(view);
        }
    }
    sealed class FirewallProfileState {
        public FirewallState firewallState;
        public string profile;
        public FirewallProfileState() {
        }
        public void ShowProfile() {
            firewallState.owner.ShowQualemexFirewallProfile(firewallState.view, profile);
        }
        /// <summary>
        /// Saves 开 under the profile name followed by 防火墙, then rebuilds the firewall page so the
        /// profile shows as on.
        /// </summary>
        public void TurnOn() {
            firewallState.owner.Set(QualemexSecurityEnvironment, profile + "防火墙", "开");
            firewallState.owner.ShowQualemexFirewall(firewallState.view);
        }
    }
    sealed class FirewallProfilePageState {
        public CheckBox firewall;
        public CheckBox block;
        public WindowsTaskWindow owner;
        public Panel view;
        public FirewallProfilePageState() {
        }
        public void ShowFirewall() {
            owner.ShowQualemexFirewall(view);
        }
        /// <summary>
        /// Blocking options can be changed only while the profile's firewall checkbox is checked.
        /// </summary>
        public void OnFirewallChanged(object sender, EventArgs e) {
            block.Enabled = firewall.Checked;
        }
    }
    sealed class ExternalLinkState {
        public WindowsTaskWindow owner;
        public string text;
        public ExternalLinkState() {
        }
        /// <summary>
        /// Shows an information message with the link text as its title instead of opening
        /// anything.
        /// </summary>
        public void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            MessageBox.Show(owner, "请在当前练习窗体内完成模拟设置。", text,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
    sealed class ToggleState {
        public bool legacyAccess;
        public NetworkToggle toggle;
        public WindowsTaskWindow owner;
        public string key;
        public ToggleState() {
        }
        /// <summary>
        /// legacyAccess picks the stored pair: 开启/关闭 instead of 开/关. Invalidate repaints the custom
        /// toggle so it shows the new state.
        /// </summary>
        public void OnToggleChanged(object sender, EventArgs e) {
            owner.Set(owner.SecurityEnvironment, key,
                legacyAccess ? (toggle.Checked ? "开启" : "关闭") : (toggle.Checked ? "开" : "关"));
            toggle.Invalidate();
        }
    }
}
