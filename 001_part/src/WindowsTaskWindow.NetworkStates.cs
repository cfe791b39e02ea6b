/*
 * Builds the steps of a broadband connection wizard and a set of small state holders whose methods
 * serve as event handlers for the network, adapter, protocol, troubleshooter and developer
 * settings screens. ShowStep rebuilds the wizard area for one step index, and each step's handlers
 * move on by calling the wizard's show delegate with another index. Text boxes and check boxes
 * copy their values back into wizard fields on every change, so the values survive each rebuild.
 * Connect and DialEditorState.Save persist through SaveQualemexSettings, while the other holders
 * write single keys through owner.Set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal sealed partial class WindowsTaskWindow : Form {
    private sealed partial class WirelessSignIn {
        /// <summary>
        /// Step 0 offers the connection choices, 1 picks the mode, 2 collects the account and any
        /// other value shows the finished page. Each call discards the previous step's controls and
        /// builds a fresh Step object carrying this step number, so the handlers wired below act on
        /// the step they were created for.
        /// </summary>
        public void ShowStep(int step) {
            Button back; Panel stepIcon, choices; ModeStep modeStep; LinkLabel noIsp; AccountStep accountStep; Panel diagram; Button connectNow; Action pickInternet = null, pickBroadband = null;
            Step state = new Step();
            state.wizard = this; state.frame = frame; state.hostState = this.state; state.step = step;
            // The connect button sits in the footer, not in area, so clearing area leaves it in
            // place. It is disposed here so that reopening step 2 does not add a second button,
            // and AcceptButton is reset so Enter cannot trigger a disposed button.
            Clear(area);
            if (connect != null) { connect.Dispose(); connect = null; }
            frame.dialog.AcceptButton = null;
            // Only the final step relabels the cancel button as a close button, because the
            // connection has already been saved by then.
            cancel.Text = state.step == 3 ? "关闭(C)" : "取消"; cancel.AccessibleName = state.step == 3 ? "关闭" : "取消";
            back = ButtonAt(area, "←", new Rectangle(5, 1, 32, 30), Color.White, WindowsBlue, state.Back);
            // Back calls show(step - 1), so it is enabled only on steps 1 and 2. On step 0 it
            // would request step -1, which is not 0, 1 or 2 and so falls into the final-page
            // branch.
            back.Enabled = state.step == 1 || state.step == 2; back.AccessibleName = "上一步"; back.Padding = Padding.Empty;
            stepIcon = new Panel { Bounds = new Rectangle(35, 4, 17, 17) };
            stepIcon.Paint += state.PaintIcon;
            area.Controls.Add(stepIcon);
            TextAt(area, state.step == 0 ? DialWizardTitle : DialInternet, 55, 7);
            if (state.step == 0) {
                this.state.window.DialHeading(area, "选择一个连接选项");
                choices = new Panel { Bounds = new Rectangle(42, 106, 534, 288), BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White };
                area.Controls.Add(choices);
                // Only the first row gets a handler; the other two rows receive null as their
                // action.
                this.state.window.DialRow(choices, DialInternet, "设置宽带或拨号连接，连接到 Internet。", "internet", 0, pickInternet ?? (pickInternet = state.ChooseInternet));
                this.state.window.DialRow(choices, "设置新网络", "设置新的路由器和接入点。", "computer", 60, null);
                this.state.window.DialRow(choices, "连接到工作区", "设置到你的工作区的拨号或 VPN 连接。", "office", 120, null);
            } else if (state.step == 1) {
                modeStep = new ModeStep(); modeStep.step = state; modeStep.wizard = this; modeStep.frame = frame; modeStep.hostState = this.state;
                this.state.window.DialHeading(area, "你希望如何连接？");
                // The broadband row is given explicit bounds starting at y 101, and its accessible
                // name is set afterwards on the returned control.
                this.state.window.DialRow(area, DialBroadband, "使用需要用户名和密码的 DSL 或电缆连接。", "modem", 101, pickBroadband ?? (pickBroadband = state.ChooseBroadband), new Rectangle(42, 101, 534, 60)).AccessibleName = "宽带（PPPoE）";
                // The check box starts from extraOptions, and OptionsChanged writes it back, so
                // the choice persists when the user goes back and returns.
                modeStep.options = DialCheck(area, "显示此计算机设置使用的连接选项(S)", DialShowOptions, 65, 366, extraOptions); modeStep.options.CheckedChanged += modeStep.OptionsChanged;
            } else if (state.step == 2) {
                accountStep = new AccountStep(); accountStep.step = state; accountStep.wizard = this; accountStep.frame = frame; accountStep.hostState = this.state;
                this.state.window.DialHeading(area, "键入你的 Internet 服务提供商(ISP)提供的信息");
                // Each input is seeded from the wizard field it later updates. For example, a user
                // name typed here is still shown after stepping back to step 1 and forward again.
                accountStep.account = this.state.window.DialInput(area, "用户名(U):", "用户名", user, 89);
                // Masking follows the reveal flag, so reopening the step restores whichever
                // display mode the user last chose.
                accountStep.secret = this.state.window.DialInput(area, "密码(P):", "密码", password, 132); accountStep.secret.UseSystemPasswordChar = !reveal;
                accountStep.readable = DialCheck(area, "显示字符(S)", "显示字符", 204, 171, reveal);
                accountStep.remember = DialCheck(area, "记住此密码(R)", "记住此密码", 204, 196, remembered);
                accountStep.name = this.state.window.DialInput(area, "连接名称(N):", "连接名称", connection, 230); accountStep.shield = new PictureBox { Image = SystemIcons.Shield.ToBitmap(), SizeMode = PictureBoxSizeMode.StretchImage, Bounds = new Rectangle(35, 313, 15, 15) };
                // ToBitmap creates a new bitmap owned by this picture box, so ShieldDisposed frees
                // it when the control goes away.
                accountStep.shield.Disposed += accountStep.ShieldDisposed;
                area.Controls.Add(accountStep.shield);
                accountStep.sharing = DialCheck(area, "允许其他人使用此连接(A)", "允许其他人使用此连接", 62, 307, shared);
                this.state.window.DisplayCaption(area, "这个选项允许可以访问这台计算机的人使用此连接。", 78, 331, false, 0, false);
                noIsp = new LinkLabel { Text = "我没有 ISP", AutoSize = true, LinkColor = WindowsBlue, Location = new Point(35, 374) }; area.Controls.Add(noIsp);
                // The change handlers are attached after the controls receive their initial
                // values, so seeding the controls does not run the write-back handlers.
                accountStep.account.TextChanged += accountStep.AccountChanged; accountStep.secret.TextChanged += accountStep.SecretChanged; accountStep.name.TextChanged += accountStep.NameChanged; accountStep.readable.CheckedChanged += accountStep.ReadableChanged; accountStep.remember.CheckedChanged += accountStep.RememberChanged; accountStep.sharing.CheckedChanged += accountStep.SharingChanged;
                connect = DialClassicButton(footer, "连接", 450, 12, accountStep.Connect);
                // Enter in any field of this step triggers Connect.
                frame.dialog.AcceptButton = connect;
            } else {
                this.state.window.DialHeading(area, "连接已经可用");
                diagram = new Panel { Bounds = new Rectangle(106, 106, 310, 47) };
                diagram.Paint += PaintConnectionDiagram; area.Controls.Add(diagram);
                // On the final page the link simply closes the dialog; the settings were already
                // saved by Connect before this page was shown.
                connectNow = this.state.window.DisplayLink(area, "→  立即连接(N)", 34, 291, frame.dialog.Close);
                connectNow.AccessibleName = "立即连接";
                connectNow.Font = new Font(this.state.window.Font.FontFamily, 12);
            }
        }
        /// <summary>
        /// Both icons are 46 px wide, at x 0 and x 263. The line from 62 to 251 at y 27 bridges the
        /// gap between them, leaving a margin of about 12–16 px at each end.
        /// </summary>
        private static void PaintConnectionDiagram(object sender, PaintEventArgs e) {
            DrawDialIcon(e.Graphics, "computer", 0, 0, 46);
            DrawDialIcon(e.Graphics, "world", 263, 0, 46);
            e.Graphics.DrawLine(Pens.DimGray, 62, 27, 251, 27);
        }
        /// <summary>
        /// Holds the context of one rendered step, so the back, icon and choice handlers know which
        /// step they belong to and which wizard to drive.
        /// </summary>
        internal sealed class Step {
            public WirelessSignIn wizard;
            public DialogFrame frame;
            public DialogState hostState;
            public int step;
            public Step() {
            }
            public void Back() {
                wizard.show.Invoke(step - 1);
            }
            public void PaintIcon(object sender, PaintEventArgs e) {
                // Step 0 shows the computer icon and every later step shows the internet icon.
                DrawDialIcon(e.Graphics, step == 0 ? "computer" : "internet", 0, 0, 16);
            }
            public void ChooseInternet() {
                wizard.show.Invoke(1);
            }
            public void ChooseBroadband() {
                wizard.show.Invoke(2);
            }
        }
        /// <summary>
        /// Backs the options check box on step 1 and mirrors its state into the wizard's
        /// extraOptions field.
        /// </summary>
        internal sealed class ModeStep {
            public Step step;
            public WirelessSignIn wizard;
            public DialogFrame frame;
            public DialogState hostState;
            public CheckBox options;
            public ModeStep() {
            }
            public void OptionsChanged(object sender, EventArgs e) {
                wizard.extraOptions = options.Checked;
            }
        }
        /// <summary>
        /// Backs the account page: each handler copies one control's value into the matching wizard
        /// field, so the values outlive the controls that ShowStep discards.
        /// </summary>
        internal sealed class AccountStep {
            public Step step;
            public WirelessSignIn wizard;
            public DialogFrame frame;
            public DialogState hostState;
            public TextBox account;
            public TextBox secret;
            public CheckBox readable;
            public CheckBox remember;
            public TextBox name;
            public PictureBox shield;
            public CheckBox sharing;
            public AccountStep() {
            }
            public void ShieldDisposed(object sender, EventArgs e) {
                // Disposes the bitmap created with ToBitmap when the picture box is disposed.
                shield.Image?.Dispose();
            }
            public void AccountChanged(object sender, EventArgs e) {
                wizard.user = account.Text;
            }
            public void SecretChanged(object sender, EventArgs e) {
                wizard.password = secret.Text;
            }
            public void NameChanged(object sender, EventArgs e) {
                wizard.connection = name.Text;
            }
            public void ReadableChanged(object sender, EventArgs e) {
                wizard.reveal = readable.Checked;
                // Updates the masking at once so the password field reflects the check box without
                // a rebuild.
                secret.UseSystemPasswordChar = !wizard.reveal;
            }
            public void RememberChanged(object sender, EventArgs e) {
                wizard.remembered = remember.Checked;
            }
            public void SharingChanged(object sender, EventArgs e) {
                wizard.shared = sharing.Checked;
            }
            /// <summary>
            /// A connection name made only of whitespace blocks saving and moves focus to the name
            /// box. Otherwise the settings are stored, hostState.created is set and the wizard
            /// moves to step 3.
            /// </summary>
            public void Connect() {
                if (string.IsNullOrWhiteSpace(wizard.connection)) name.Focus();
                else {
                    // The user and connection names are trimmed but the password is kept as typed,
                    // and dialHost is cleared. dialShow is on when either flag is set: for
                    // example, extraOptions false with shared true still stores 开.
                    hostState.window.SaveQualemexSettings(new Dictionary<string,string> {{ "dialConnect", DialInternet }, { "dialMode", "宽带（PPPoE）" }, { "dialUser", wizard.user.Trim() }, { "dialPass", wizard.password }, { "dialName", wizard.connection.Trim() }, { "dialHost", "" }, { "dialReveal", wizard.reveal ? "开" : "关" }, { "dialRemember", wizard.remembered ? "开" : "关" }, { "dialShow", wizard.extraOptions || wizard.shared ? "开" : "关" }});
                    hostState.created = true; wizard.show.Invoke(3);
                }
            }
        }
    }
    /// <summary>
    /// Holds the fields of the dial connection editor. Save uses the same non-blank name rule as
    /// the wizard, but it writes only the name, host, user, password and remember keys.
    /// </summary>
    private sealed class DialEditorState {
        public TextBox connection;
        public TextBox host;
        public TextBox user;
        public TextBox password;
        public CheckBox remember;
        public WindowsTaskWindow owner;
        public Action close;
        public DialEditorState() {
        }
        public void Save() {
            if (string.IsNullOrWhiteSpace(connection.Text)) connection.Focus();
            else {
                owner.SaveQualemexSettings(new Dictionary<string, string> { { "dialName", connection.Text.Trim() }, { "dialHost", host.Text.Trim() }, { "dialUser", user.Text.Trim() }, { "dialPass", password.Text }, { "dialRemember", remember.Checked ? "开" : "关" } });
                // The editor closes only after a successful save; a blank name leaves it open with
                // focus on the name box.
                close();
            }
        }
    }
    /// <summary>
    /// Positions the fields panel inside the scroll panel, slightly right of centre.
    /// </summary>
    private sealed class BlueEditorLayout {
        public QualemexScrollPanel scroll;
        public Panel fields;
        public Action align;
        public BlueEditorLayout() {
        }
        public void Align() {
            // Worked example: a client width of 800 and a fields width of 500 give room 300, so
            // Left is 150 + 45 = 195. With room 60, 30 + 45 = 75 is capped to 60. A negative room
            // such as -20 is clamped up to 0.
            int room = scroll.ClientSize.Width - fields.Width;
            fields.Left = Math.Max(0, Math.Min(room, room / 2 + 45));
        }
        /// <summary>
        /// Goes through the align delegate rather than calling Align directly, so whatever action
        /// is stored in align runs on every resize.
        /// </summary>
        public void ScrollSizeChanged(object sender, EventArgs e) {
            align();
        }
    }
    /// <summary>
    /// Paints the remember check box by hand: a 20 px box filled blue with a white tick when
    /// checked, or white with a dark border when not, followed by the label in white.
    /// </summary>
    private sealed class BlueRememberState {
        public CheckBox remember;
        public WindowsTaskWindow owner;
        public Control fields;
        public BlueRememberState() {
        }
        public void PaintRemember(object sender, PaintEventArgs e) {
            // The background is cleared to the fields panel's colour so the custom drawing blends
            // with its container.
            e.Graphics.Clear(fields.BackColor);
            Rectangle box = new Rectangle(0, 2, 20, 20);
            if (remember.Checked) {
                using (SolidBrush fill = new SolidBrush(WindowsBlue)) e.Graphics.FillRectangle(fill, box);
                using (Pen tick = new Pen(Color.White, 1.6f)) e.Graphics.DrawLines(tick, new[] { new Point(3, 12), new Point(7, 16), new Point(17, 6) });
            } else {
                e.Graphics.FillRectangle(Brushes.White, box);
                ControlPaint.DrawBorder(e.Graphics, box, Color.FromArgb(48, 48, 48), ButtonBorderStyle.Solid);
            }
            TextRenderer.DrawText(e.Graphics, "记住我的登录信息", owner.Font, new Rectangle(29, 0, 310, 24), Color.White, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            // A focus rectangle is drawn only while the check box has focus, which keeps keyboard
            // navigation visible.
            if (remember.Focused) ControlPaint.DrawFocusRectangle(e.Graphics, remember.ClientRectangle);
        }
    }
    /// <summary>
    /// Draws a 2 px border around a text input. The border is blue while the frame holds focus and
    /// grey otherwise; the stored width sets its size and its height is fixed at 30.
    /// </summary>
    private sealed class BlueInputState {
        public Panel frame;
        public TextBox input;
        public Button clear;
        public int width;
        public BlueInputState() {
        }
        public void RepaintFrame(object sender, EventArgs e) {
            frame.Invalidate();
        }
        public void PaintFrame(object sender, PaintEventArgs e) {
            // The rectangle starts at 1,1 and is width - 2 wide, so the centred 2 px pen stays
            // inside a frame that is width pixels wide.
            using (Pen border = new Pen(frame.ContainsFocus ? WindowsBlue : Color.FromArgb(155, 155, 155), 2f)) e.Graphics.DrawRectangle(border, 1, 1, width - 2, 30);
        }
        public void InputGotFocus(object sender, EventArgs e) {
            // The focus handlers only invalidate the frame, and the repaint reads ContainsFocus to
            // choose the border colour.
            frame.Invalidate();
        }
        public void InputLostFocus(object sender, EventArgs e) {
            frame.Invalidate();
        }
        public void ClearInput() {
            // Clearing raises TextChanged, which hides the clear button; focus then returns to the
            // input.
            input.Clear();
            input.Focus();
        }
        public void InputTextChanged(object sender, EventArgs e) {
            // The clear button is visible only while the input has text.
            clear.Visible = input.Text.Length > 0;
        }
    }
    private sealed class ConfirmDialogState {
        public Form dialog;
        public ConfirmDialogState() {
        }
        public void Confirm() {
            // Setting DialogResult on a form shown modally closes it and returns OK to the caller
            // of ShowDialog.
            dialog.DialogResult = DialogResult.OK;
        }
    }
    private sealed class DialRowState {
        public WindowsTaskWindow owner;
        public string title;
        public string detail;
        public string symbol;
        public DialRowState() {
        }
        /// <summary>
        /// Draws a 32 px icon at 15,14, then the title in black at y 13 and the detail in grey at y
        /// 32, both starting at x 61.
        /// </summary>
        public void PaintRow(object sender, PaintEventArgs e) {
            DrawDialIcon(e.Graphics, symbol, 15, 14, 32);
            TextRenderer.DrawText(e.Graphics, title, owner.Font, new Point(61, 13), Color.Black, TextFormatFlags.NoPadding);
            TextRenderer.DrawText(e.Graphics, detail, owner.Font, new Point(61, 32), Color.Gray, TextFormatFlags.NoPadding);
        }
    }
    /// <summary>
    /// Adapts a parameterless Action to a Click event handler.
    /// </summary>
    private sealed class DialButtonState {
        public Action action;
        public DialButtonState() {
        }
        public void OnClick(object sender, EventArgs e) {
            action();
        }
    }
    private sealed class DeliveryState {
        public CheckBox toggle;
        public Panel sources;
        public WindowsTaskWindow owner;
        public DeliveryState() {
        }
        public void ToggleChanged(object sender, EventArgs e) {
            // Disabling the sources panel also disables every radio button inside it.
            sources.Enabled = toggle.Checked;
        }
    }
    private sealed class DeliverySourceState {
        public DeliveryState delivery;
        public string label;
        public RadioButton source;
        public DeliverySourceState() {
        }
        public void SourceChanged(object sender, EventArgs e) {
            // CheckedChanged fires both for the button being cleared and for the one being set, so
            // only the newly checked source is written.
            if (source.Checked) delivery.owner.Set(UpdateSettings, "传递优化下载来源", label);
        }
    }
    private sealed class TroubleshooterListState {
        public string[] labels;
        public string[] details;
        public string[] icons;
        public Panel list;
        public Action<int> render;
        public WindowsTaskWindow owner;
        public TroubleshooterListState() {
        }
        /// <summary>
        /// Rebuilds the whole list for one selected index, or -1 for none. Rows are 59 px tall and
        /// an expanded row is 118 px. For example, with selected 1, row 0 sits at top 0, row 1 at
        /// 59 and row 2 at 177.
        /// </summary>
        public void RenderList(int selected) {
            // The list grows by 58 px when one row is expanded and keeps its base height of 240
            // otherwise.
            Clear(list); list.Height = 240 + (selected >= 0 ? 58 : 0);
            int top = 0;
            for (int i = 0; i < labels.Length; i++) {
                Row row = new Row(); row.owner = this; row.index = i; row.expanded = i == selected; Panel panel = new Panel { Bounds = new Rectangle(0, top, 454, row.expanded ? 118 : 59), BackColor = row.expanded ? Color.FromArgb(241, 241, 241) : Color.White }; list.Controls.Add(panel);
                Button launcher = owner.QualemexLauncherRow(panel, labels[i], details[i], icons[i], new Rectangle(0, 0, 454, 57), panel.BackColor, Color.Black, row.Toggle, -1);
                launcher.AccessibleName = "疑难解答：" + labels[i];
                if (row.expanded) ButtonAt(panel, "运行疑难解答", new Rectangle(326, 76, 114, 31), Color.FromArgb(204, 204, 204), Color.Black, delegate {});
                top += panel.Height;
            }
        }
        internal sealed class Row {
            public TroubleshooterListState owner;
            public int index;
            public bool expanded;
            public Row() {
            }
            /// <summary>
            /// Clicking the expanded row collapses it by rendering with -1. Clicking any other row
            /// renders with its index, which also collapses the previously expanded row, because
            /// only one index is passed.
            /// </summary>
            public void Toggle() {
                owner.render((expanded ? -1 : index));
            }
        }
    }
    private sealed class DeveloperModeState {
        public string label;
        public RadioButton mode;
        public WindowsTaskWindow owner;
        public DeveloperModeState() {
        }
        public void ModeChanged(object sender, EventArgs e) {
            // Writes the mode only for the radio button that became checked, in the same way as
            // the delivery source handler.
            if (mode.Checked) owner.Set(UpdateSettings, "开发人员功能", label);
        }
    }
    private sealed class DeveloperGroupState {
        public CheckBox[] checks;
        public WindowsTaskWindow owner;
        public string title;
        public DeveloperGroupState() {
        }
        /// <summary>
        /// Stores each enabled check box under a key of the form title/text, as 开 or 关. Disabled
        /// boxes are skipped, so their stored values stay unchanged.
        /// </summary>
        public void Apply(object sender, EventArgs e) {
            foreach (CheckBox check in checks) {
                if (check.Enabled) owner.Set(UpdateSettings, title + "/" + check.Text, check.Checked ? "开" : "关");
            }
        }
    }
    private sealed class DeveloperOptionState {
        public DeveloperGroupState group;
        public string caption;
        public string key;
        public DeveloperOptionState() {
        }
        public void ShowStoredValue(object sender, LinkLabelLinkClickedEventArgs e) {
            // Reads the stored value for key from UpdateSettings, passing 开 as the default
            // argument, and shows it in a message box titled with the group title.
            string value = group.owner.Setting(UpdateSettings, key, "开");
            MessageBox.Show(group.owner, (caption + "：" + value), group.title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
    }
    private sealed class SideToggleState {
        public NetworkToggle toggle;
        public WindowsTaskWindow owner;
        public string name;
        public SideToggleState() {
        }
        public void ToggleChanged(object sender, EventArgs e) {
            // After storing the new state, the toggle is invalidated so it repaints to match.
            owner.Set(UpdateSettings, name, toggle.Checked ? "开" : "关");
            toggle.Invalidate();
        }
    }
    private sealed class NetworkConnectionsState {
        public Form connections;
        public WindowsTaskWindow owner;
        public NetworkConnectionsState() {
        }
        /// <summary>
        /// Shows a modal status dialog owned by the connections window and disposes it when
        /// ShowDialog returns. Its properties action uses the status dialog itself as the owner, so
        /// the adapter dialog opens on top of it.
        /// </summary>
        public void ShowStatus() {
            using (Form dialog = owner.EditorDialog("以太网 状态", new Size(395, 330))) {
                TextAt(dialog, "连接", 20, 23);
                TextAt(dialog, "IPv4 连接         Internet", 25, 60);
                TextAt(dialog, "媒体状态         已启用", 25, 100);
                ActionAt(dialog, "属性", 22, 211, delegate() { owner.AdapterProperties(dialog); });
                AddDialogButtons(dialog, "关闭", dialog.Close, null); dialog.ShowDialog(connections);
            }
        }
        public void OpenProperties(object sender, EventArgs e) {
            owner.AdapterProperties(connections);
        }
    }
    private sealed class EthernetMenuState {
        public NetworkConnectionsState connectionsState;
        public Action status;
        public ContextMenuStrip menu;
        public EthernetMenuState() {
        }
        /// <summary>
        /// Clicking the Ethernet entry and choosing its status menu item both call the same status
        /// action.
        /// </summary>
        public void EthernetClicked(object sender, EventArgs e) {
            status();
        }
        public void StatusClicked(object sender, EventArgs e) {
            status();
        }
        public void DisposeMenu(object sender, EventArgs e) {
            menu.Dispose();
        }
    }
    private sealed class AdapterDialogState {
        public Form form;
        public AdapterDialogState() {
        }
    }
    private sealed class AdapterProtocolState {
        public AdapterDialogState dialog;
        public ListBox protocols;
        public Button open;
        public WindowsTaskWindow owner;
        public AdapterProtocolState() {
        }
        public void OpenProtocol() {
            // Index 1 is passed as the IPv4 case, and any other enabled index opens the non-IPv4
            // path.
            owner.ProtocolProperties(dialog.form, protocols.SelectedIndex == 1);
        }
        public void SelectionChanged(object sender, EventArgs e) {
            // Index 0 and no selection (-1) both disable the open button.
            open.Enabled = protocols.SelectedIndex > 0;
        }
        public void ListDoubleClicked(object sender, EventArgs e) {
            // A double-click goes through the button, so the same enabled rule applies to it.
            if (open.Enabled) open.PerformClick();
        }
    }
    private sealed class ProtocolRequest {
        public WindowsTaskWindow owner;
        public bool ipv4;
        public ProtocolRequest() {
        }
    }
    private sealed class ProtocolDialogState {
        public Form form;
        public ProtocolDialogState() {
        }
    }
    /// <summary>
    /// Holds the controls of the protocol properties dialog. Save chooses the IPv4 or the IPv6 path
    /// from request.ipv4 and closes with OK only after its checks pass.
    /// </summary>
    private sealed class ProtocolFieldsState {
        public ProtocolDialogState dialog;
        public ProtocolRequest request;
        public TabControl tabs;
        public TabPage general;
        public RadioButton auto;
        public RadioButton manual;
        public CheckBox validation;
        public TextBox prefix;
        public string[] names;
        public IPv4AddressBox[] boxes;
        public RadioButton custom;
        public ProtocolFieldsState() {
        }
        public void CustomChanged(object sender, EventArgs e) {
            // The address boxes are editable only while the custom option is selected.
            foreach (IPv4AddressBox box in boxes) box.Enabled = custom.Checked;
        }
        public void Save() {
            if (request.ipv4) {
                // When the custom option is selected and any box still shows the text …, the
                // dialog shows a message and stays open.
                if (custom.Checked && boxes.Any(delegate(IPv4AddressBox b) { return b.Text == "…"; })) { MessageBox.Show(dialog.form, "请输入完整的四段地址。"); return; }
                // A box's text is stored only when both auto and custom are checked; in every
                // other case each name is stored as an empty string.
                for (int i = 0; i < names.Length; i++) request.owner.Set("adapter", names[i], auto.Checked && custom.Checked ? boxes[i].Text : "");
            } else {
                int length;
                // A prefix is checked only in manual mode and only when it is non-empty. For
                // example, 64 passes, while 129 or abc shows the message and keeps the dialog
                // open; an empty prefix is allowed.
                if (manual.Checked && prefix.Text.Length > 0 && (!int.TryParse(prefix.Text, out length) || length < 0 || length > 128)) { MessageBox.Show(dialog.form, "前缀长度须在 0 到 128 之间。"); return; }
                request.owner.Set("adapter", "子网前缀长度", manual.Checked ? prefix.Text.Trim() : "");
                request.owner.Set("adapter", "退出时验证设置", validation.Checked ? "是" : "否");
                // The address is taken from the first text box on the general tab with a non-null
                // Tag. First throws if there is no such box.
                request.owner.Set("adapter", "IPv6 地址", manual.Checked ? general.Controls.OfType<TextBox>().First(delegate(TextBox c) { return c.Tag != null; }).Text.Trim() : "");
            }
            // Reached only after validation, and closes the modal dialog with OK.
            dialog.form.DialogResult = DialogResult.OK;
        }
    }
    private sealed class AlternateTabState {
        public ProtocolFieldsState fields;
        public ProtocolDialogState dialog;
        public ProtocolRequest request;
        public TabPage alternate;
        public AlternateTabState() {
        }
        public void ManualChanged(object sender, EventArgs e) {
            // Manual mode removes the alternate tab. Otherwise the tab is added back only if it is
            // missing, so repeated events never add it twice.
            if (fields.manual.Checked) fields.tabs.TabPages.Remove(alternate); else if (!fields.tabs.TabPages.Contains(alternate)) fields.tabs.TabPages.Add(alternate);
        }
    }
    private sealed class Ipv6FieldState {
        public ProtocolFieldsState fields;
        public ProtocolDialogState dialog;
        public ProtocolRequest request;
        public TextBox ip;
        public Ipv6FieldState() {
        }
        public void ManualChanged(object sender, EventArgs e) {
            // The address and prefix boxes are editable only in manual mode.
            ip.Enabled = fields.prefix.Enabled = fields.manual.Checked;
        }
    }
    private sealed partial class NetworkNavigation {
        public Panel nav;
        public Panel body;
        public Panel rail;
        /// <summary>
        /// When set, GoBack calls this action. ShowStatus and ShowEthernet clear it, which makes
        /// GoBack do nothing on those pages.
        /// </summary>
        public Action returnToOverview;
        public Label subpageTitle;
        public QualemexSettingPage[] networkPages;
        public QualemexSettingPage ipPage;
        public Action<QualemexSettingPage> open;
        public Action profile;
        public Action overview;
        public Action status;
        public Action profileBack;
        public Action vpnOverview;
        public Action dataUsage;
        public Action usageDetails;
        public Action dial;
        public bool dialConnected;
        public List<Button> rows;
        public string selected;
        /// <summary>
        /// select and reset are delegates, and the page methods call these delegates rather than
        /// SelectEntry or ResetBody directly.
        /// </summary>
        public Action<string> select;
        public Action<bool> reset;
        public WindowsTaskWindow window;
        public Panel view;
        public bool imported;
        public NetworkNavigation() {
        }
        public void ReturnToLauncher() {
            window.ShowQualemexSettingsLauncher(view, imported);
        }
        public void GoBack() {
            if (returnToOverview != null) returnToOverview();
        }
        public void SelectEntry(string name) {
            // Every row is invalidated so each one repaints against the new selected name.
            selected = name; foreach (Button row in rows) row.Invalidate();
        }
        public void ResetBody(bool showNav) {
            // The rail may have been placed inside body. It is taken out before Clear so it is not
            // removed along with body's other controls, and it is then made visible and enabled
            // again for reuse.
            if (rail.Parent == body) body.Controls.Remove(rail);
            rail.Visible = true;
            rail.Enabled = true;
            Clear(body);
            body.BackColor = Color.White;
            nav.Visible = showNav;
        }
        public void DisposeRail(object sender, EventArgs e) {
            // Disposes the rail explicitly, because ResetBody can leave it detached from body.
            rail.Dispose();
        }
        public void ShowStatus() {
            StatusPage page = new StatusPage(); page.owner = this;
            // Resets the body with navigation shown and highlights the status entry; the status
            // page has no overview to return to.
            reset(true); select("状态"); returnToOverview = null;
            page.content = window.SystemPreferencesBody(body, "状态", 756); window.ShowNetworkStatusPage(page.content, page.OpenProfile, page.ShowProperties, page.OpenAdapters);
        }
        public void ShowEthernet() {
            reset(true); select("以太网"); returnToOverview = null;
            Panel content = window.SystemPreferencesBody(body, "以太网", 420);
            // profileBack is set to overview before profile runs, so the profile page's back
            // action returns to the overview.
            window.QualemexLauncherRow(content, "网络", "已连接", "\uE839", new Rectangle(22, 0, 325, 58), Color.White, Color.Black, delegate { profileBack = overview; profile(); }, -1);
            window.AddEthernetRelated(content);
        }
    }
}
