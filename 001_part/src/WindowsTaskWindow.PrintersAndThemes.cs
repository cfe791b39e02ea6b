/*
 * Builds the printer list rows, a multi-step add-printer wizard, and the personalization theme and
 * desktop-icon dialogs of a simulated Windows settings window, and also holds the window's
 * constructor. The wizard keeps every answer in local variables. The Next and Back handlers and
 * the show delegate all capture those locals, and show tears down and rebuilds the body panel for
 * the current stage number. Stored values are read through ReadQualemexSetting, with Setting as a
 * fallback for the printer name. Small helper objects such as PrinterEntry, ThemePage and
 * DesktopIconState receive this window and the shared state their callbacks need. The constructor
 * runs first: it fixes the question, workspace, settings dictionary and exercise page, picks the
 * starting view from question.environment, and hooks a PreferencesSaver to FormClosing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Media;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal sealed partial class WindowsTaskWindow : Form
{
    /// <summary>
    /// Adds one clickable printer row at vertical offset y. Clicks go to PrinterEntry.Open, which
    /// is given this window, the panel, the row name and the refresh callback.
    /// </summary>
    private void PrinterRow(Panel panel, string name, int y, Action refresh)
    {
        Panel panelSnapshot = panel;
        string nameSnapshot = name;
        Action refreshSnapshot = refresh;
        // The entry holds the same panel, name and refresh that the paint handler below captures,
        // so Open and PaintIcon act on this row's values.
        PrinterEntry entry = new PrinterEntry { owner = this, panel = panelSnapshot, name = nameSnapshot, refresh = refreshSnapshot };
        var button = entry.button = ButtonAt(panelSnapshot, nameSnapshot, new Rectangle(20, y, 380, 60), Color.White, Color.Black, entry.Open);
        button.AccessibleName = nameSnapshot;
        button.Padding = new Padding(61, 0, 4, 0);
        button.FlatAppearance.MouseOverBackColor = Color.FromArgb(240, 240, 240);
        // The handler paints over the button face on every repaint. It rereads the saved printer
        // name each time, so a change of printer shows on this row's next repaint.
        button.Paint += delegate(object sender, PaintEventArgs e)
        {
            // A row counts as installed when its name equals the saved printer name. The value
            // from ReadQualemexSetting wins, and Setting for the printer section is used only when
            // that returns null.
            bool installed = (ReadQualemexSetting("printerName") ?? Setting("printer", "打印机名称", "")) == nameSnapshot;
            // Installed rows get a 14-pixel light grey strip down the left edge, a bold name and
            // an extra status label.
            if (installed) e.Graphics.FillRectangle(Brushes.LightGray, 0, 0, 14, button.Height);
            using (Font font = new Font("Sitka Text", 18F, installed ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
            using (Font statusFont = new Font("Segoe UI", 10.5F))
            {
                e.Graphics.DrawString(nameSnapshot, font, Brushes.Black, new RectangleF(45, 18, 330, 28));
                if (installed) e.Graphics.DrawString("已安装", statusFont, Brushes.Black, new RectangleF(333, 18, 45, 28));
                e.Graphics.DrawString("联机/离线   状态：可用   就绪", statusFont, Brushes.Black, new RectangleF(45, 41, 330, 22));
            }
            // The entry's icon is painted last, so it lands on top of the text drawn above.
            entry.PaintIcon(sender, e);
        };
    }

    /// <summary>
    /// Records the test page as printed before the confirmation opens, so the setting is kept
    /// however the dialog is then closed.
    /// </summary>
    private void TestPage(Form owner)
    {
        Set("printer", "测试页", "已打印");
        using (Form dialog = EditorDialog("打印测试页", new Size(300, 138)))
        {
            TextAt(dialog, "打印成功。", 22, 28);
            AddDialogButtons(dialog, "确定", dialog.Close, null);
            dialog.ShowDialog(owner);
        }
    }

    /// <summary>
    /// Runs the add-printer wizard modally. stage is the page number, and all answers live in the
    /// locals below, shared by Next, Back and show. refresh runs after the dialog is gone,
    /// whichever way it closed.
    /// </summary>
    private void LegacyPrinterWizard(Action refresh)
    {
        using (Form dialog = EditorDialog("添加打印机", new Size(612, 494)))
        {
            // With no border, the Paint handler's one-pixel grey line along the top is the
            // dialog's only drawn edge.
            dialog.FormBorderStyle = FormBorderStyle.None;
            dialog.BackColor = Color.White;
            dialog.Paint += delegate(object sender, PaintEventArgs e)
            {
                using (Pen outline = new Pen(Color.FromArgb(112, 112, 112)))
                    e.Graphics.DrawLine(outline, 0, 0, dialog.Width - 1, 0);
            };
            // body holds the per-stage controls that show clears. Controls added straight to the
            // dialog persist across all stages: the close button, icon, heading and action strip.
            Panel body = new Panel { Bounds = new Rectangle(1, 78, 610, 371), BackColor = Color.White };
            dialog.Controls.Add(body);
            ButtonAt(dialog, "×", new Rectangle(582, 2, 28, 27), Color.White, Color.Black, dialog.Close).AccessibleName = "关闭";
            Panel icon = new Panel { Bounds = new Rectangle(31, 31, 29, 29) };
            icon.Paint += delegate(object sender, PaintEventArgs e)
            {
                e.Graphics.FillEllipse(Brushes.RoyalBlue, 1, 1, icon.Width - 3, icon.Height - 3);
                DrawQualemexSettingsSymbol(e.Graphics, 41, icon.ClientRectangle);
            };
            dialog.Controls.Add(icon);
            TextAt(dialog, "添加打印机", 57, 38);
            // Answers are captured locals rather than control values, so they survive each page
            // rebuild. port starts as "LPT1:", newPortType as "Local Port", maker as "Generic" and
            // model as null.
            int stage = 0;
            string port = "LPT1:";
            string existingPort = PrinterPortCaptions[0];
            string newPortType = "Local Port";
            string host = "";
            string portName = "";
            string model = null;
            string maker = "Generic";
            string displayName = "";
            string shareName = "";
            string location = "";
            string comment = "";
            bool share = false;
            bool manual = false;
            bool creatingPort = false;
            string printerName = null;
            string sharedName = null;
            string sharedLocation = null;
            string sharedComment = null;
            string sharePrinter = null;
            // createPort stays null until a new port is entered at stage 1; stage 3 then falls
            // back to port for its display.
            string createPort = null;
            string[] ports = null;
            string[] portType = null;
            string[] makers = null;
            string[][] models = null;
            // next, back and show are declared first because their handlers refer to one another.
            // show is assigned further down and first called just before ShowDialog.
            Button next = null;
            Button back = null;
            Action show = null;
            Panel actions = new Panel { Bounds = new Rectangle(1, 449, 610, 44), BackColor = Color.FromArgb(240, 240, 240) };
            dialog.Controls.Add(actions);
            next = new PracticeMailbox.ClassicMailButton { Text = "下一步", Bounds = new Rectangle(435, 11, 90, 23) };
            next.Click += delegate
            {
                // Next moves by stage: 0 to 1; 1 to 8 after the port sub-dialog; 8 to 9; 9 closes;
                // 2 to 3 to 4; 4 to 5 or 7 by the share flag; 5 to 10; 10 closes after checking
                // the share name; 7 asks whether to cancel.
                switch (stage)
                {
                    case 0:
                        stage = 1; show(); break;
                    case 1:
                        // An empty port type beeps and stays on stage 1.
                        if (string.IsNullOrEmpty(newPortType)) { SystemSounds.Hand.Play(); return; }
                        // show rebuilds stage 1 before the port sub-dialog opens. The finally
                        // clears the flag even when the sub-dialog is cancelled and the return
                        // keeps stage at 1.
                        PrinterWizardListening = true;
                        show();
                        try { if (!ReadNewPrinterPort(dialog, newPortType, ref host, ref portName)) return; }
                        finally { PrinterWizardListening = false; }
                        createPort = newPortType == "Local Port" ? "LPT:" + portName : "IP_" + host;
                        stage = 8; show(); break;
                    case 2:
                        // Both maker and model must be non-empty. printerName joins them with one
                        // space, so maker Generic and model LC-300 give "Generic LC-300".
                        if (string.IsNullOrEmpty(model) || string.IsNullOrEmpty(maker)) { SystemSounds.Hand.Play(); return; }
                        printerName = maker + " " + model;
                        displayName = printerName;
                        stage = 3; show(); break;
                    case 3:
                        stage = 4; show(); break;
                    case 4:
                        PrinterWizardListening = true;
                        try
                        {
                            using (Form nameDialog = EditorDialog("打印机名称", new Size(375, 76)))
                            {
                                TextBox name = PrinterWizardInput(nameDialog, "打印机名称", printerName, new Rectangle(143, 9, 215, 26));
                                Button ok = new PracticeMailbox.ClassicMailButton { Text = "确定", Bounds = new Rectangle(293, 11, 68, 28), DialogResult = DialogResult.OK };
                                Button cancel = new PracticeMailbox.ClassicMailButton { Text = "取消", Bounds = new Rectangle(293, 43, 68, 28), DialogResult = DialogResult.Cancel };
                                // OK follows whether the trimmed name is non-blank. Calling check
                                // once before showing sets its starting state from the prefilled
                                // printerName.
                                EventHandler check = delegate { ok.Enabled = name.Text.Trim().Length > 0; };
                                name.TextChanged += check;
                                nameDialog.Controls.AddRange(new Control[] { ok, cancel });
                                nameDialog.AcceptButton = ok; nameDialog.CancelButton = cancel; check(null, EventArgs.Empty);
                                // Cancelling returns from inside the try, so the finally still
                                // clears the flag and stage stays at 4.
                                if (nameDialog.ShowDialog(dialog) != DialogResult.OK) return;
                                printerName = name.Text.Trim(); displayName = printerName;
                            }
                        }
                        finally { PrinterWizardListening = false; }
                        // share is the value last set by the sharing checkbox on stage 4.
                        stage = share ? 5 : 7; show(); break;
                    case 5:
                        // The share name is the printer name with spaces removed and "dague"
                        // replaced by "Daigue", so "Color 900 dague" becomes "Color900Daigue". A
                        // copy of printerName is kept for stage 10.
                        sharedName = printerName.Replace(" ", "").Replace("dague", "Daigue");
                        sharedLocation = "";
                        sharedComment = "";
                        sharePrinter = printerName;
                        stage = 10; show(); break;
                    case 7:
                        // Yes closes the whole wizard; No leaves it on stage 7.
                        if (MessageBox.Show("Windows 需要能够激活脚本设置，以更新自定义配置。\n\n要取消吗?", "脚本活动已禁用", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes) dialog.Close();
                        break;
                    case 8:
                        // A local port has only a name; host is written for TCP/IP alone.
                        if ((newPortType != "Local Port" && host.Length == 0) || portName.Length == 0) { SystemSounds.Hand.Play(); return; }
                        stage = 9; show(); break;
                    // creatingPort marks that the wizard ended on the port-creation page; the
                    // dialog closes right after.
                    case 9: creatingPort = true; dialog.Close(); break;
                    case 10:
                        // A share name must have 1 to 80 characters and none of \ / : * ? < > |.
                        // "Office:2" fails on the colon, so the wizard stays on stage 10 after the
                        // warning.
                        if (sharedName.Length == 0 || sharedName.Length > 80 || sharedName.IndexOfAny(@"\/:*?<>|".ToCharArray()) >= 0)
                        {
                            SystemSounds.Hand.Play(); MessageBox.Show(dialog, "共享名称无效。\r\n请键入长度不超过 80 个字的共享名称，且共享名称不能包含下列任一字符\r\n\\ ： * ? \" < > |", "无效的共享名称", MessageBoxButtons.OK, MessageBoxIcon.Warning); return;
                        }
                        // printerName is restored from the copy stage 5 took, then the wizard
                        // closes.
                        printerName = sharePrinter; dialog.Close(); break;
                }
            };
            Button cancelButton = new PracticeMailbox.ClassicMailButton { Text = "取消", Bounds = new Rectangle(534, 11, 67, 23), DialogResult = DialogResult.Cancel };
            actions.Controls.AddRange(new Control[] { next, cancelButton });
            dialog.AcceptButton = next; dialog.CancelButton = cancelButton;
            // Back does nothing on stage 0, maps some stages to fixed targets, and steps every
            // other stage down by one before rebuilding.
            back = ButtonAt(dialog, "←", new Rectangle(4, 32, 29, 29), Color.White, Color.Black, delegate
            {
                if (stage == 0) return;
                // From stage 1, or from stage 8 while manual is set, Back goes to stage 0; manual
                // stays true only on the stage-8 path. With manual false, stage 8 goes to 1
                // instead.
                if (stage == 1 || (manual && stage == 8)) { manual = stage == 8; stage = 0; }
                else if (stage == 3 && manual) stage = 1;
                else if (stage == 4) stage = 3;
                else if (stage == 8) stage = 1;
                else if (stage == 10) stage = 5;
                else stage--;
                show();
            });
            back.AccessibleName = "上一步";
            // show rebuilds the page for the current stage. Only stages with a branch below add
            // controls to body; any other stage leaves body empty.
            show = delegate
            {
                // ToArray takes a copy first, because disposing a control removes it from
                // body.Controls during the loop.
                foreach (Control control in body.Controls.OfType<Control>().ToArray()) if (control != icon) control.Dispose(); else control.Visible = false;
                foreach (Control control in actions.Controls) control.Visible = true;
                icon.Refresh();
                // Back is visible on stages 1 to 11 and hidden on stage 0.
                back.Visible = stage > 0 && stage < 12;
                icon.Visible = true;
                if (stage == 0)
                {
                    dialog.Text = "添加打印机";
                    body.Controls.Add(TextAt(body, "选择本地打印机或网络打印机。", 20, 12));
                    CheckBox localPrinter = ToggleAt(body, "连接到此计算机的本地打印机(&L)", true, 20, 42);
                    ToggleAt(body, "自动检测并安装即插即用打印机(&A)", false, 20, 74);
                    TextAt(body, "自动检测可发现大多数已连接的打印机。但是，您可能需要手动设置打印端口。", 41, 112);
                    CheckBox network = ToggleAt(body, "网络打印机，或连接到其他计算机的打印机(&W)", false, 20, 155);
                    TextAt(body, "若要单独添加网络适配器、传真或蓝牙打印机，请使用 \"添加设备\"(&V)", 41, 193);
                    CheckBox shared = ToggleAt(body, "添加共享蓝牙打印机(&E)", false, 20, 227);
                    ComboBox portTypes = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(41, 199, 330, 29) };
                    portTypes.Items.AddRange(new object[] { "Local Port", "Standard TCP/IP Port" });
                    // SelectedItem is set before the handler is attached, so restoring the saved
                    // type neither rewrites newPortType nor plays the sound.
                    portTypes.SelectedItem = newPortType;
                    TextAt(body, "端口类型:", 41, 179); body.Controls.Add(portTypes);
                    PrinterWizardListening = true;
                    portTypes.SelectedIndexChanged += delegate { newPortType = (string)portTypes.SelectedItem; SystemSounds.Asterisk.Play(); };
                    next.Visible = true;
                    // The port-type list and the shared-printer option follow the network
                    // checkbox. Either checkbox changing re-runs this check.
                    Action checkPrinterChoice = delegate
                    {
                        portTypes.Visible = network.Checked; shared.Visible = network.Checked;
                    };
                    localPrinter.CheckedChanged += delegate { checkPrinterChoice(); };
                    network.CheckedChanged += delegate { checkPrinterChoice(); };
                }
                else if (stage == 1)
                {
                    dialog.Text = "选取打印机端口";
                    PrinterWizardHeading(body, "打印机端口");
                    PrinterWizardListening = true;
                    // ManualPrinterPort lasts as long as the window, so the asterisk sound plays
                    // only on the first visit to stage 1.
                    if (!ManualPrinterPort) { SystemSounds.Asterisk.Play(); ManualPrinterPort = true; }
                    body.Controls.Add(TextAt(body, "检查现有端口, 或者为此打印机选择新端口。", 34, 37));
                    ListBox existing = PrinterDriverList(body, "现有端口:", "Existing printer ports", new Rectangle(146, 67, 305, 132));
                    existing.Items.AddRange(PrinterPortCaptions.Cast<object>().ToArray());
                    // Picking an existing port stores its caption in existingPort. A cleared
                    // selection (index -1) leaves the stored caption unchanged.
                    existing.SelectedIndexChanged += delegate { if (existing.SelectedIndex >= 0) existingPort = (string)existing.SelectedItem; };
                    ToggleAt(body, "使用新端口(\"U\"):", true, 20, 205);
                    ComboBox portTypes = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(146, 232, 305, 28) };
                    portTypes.Items.AddRange(new object[] { "Local Port", "Standard TCP/IP Port" });
                    portTypes.SelectedItem = newPortType;
                    portTypes.SelectedIndexChanged += delegate { newPortType = (string)portTypes.SelectedItem; };
                    body.Controls.Add(portTypes);
                    next.Visible = true;
                }
                else if (stage == 8)
                {
                    dialog.Text = "添加打印机";
                    PrinterWizardHeading(body, "类型端口");
                    PrinterWizardListening = true;
                    SystemSounds.Asterisk.Play();
                    body.Controls.Add(TextAt(body, "选择打印机端口, 通常情况下, 计算机连接打印机时使用电缆, 例如USB电缆; 端口则检查该电缆接哪个端口能够正常工作。", 34, 33));
                    // For a Local Port the box edits portName and a fixed port list is offered;
                    // for a TCP/IP port the box edits host.
                    string caption = newPortType == "Local Port" ? "选择要用的端口:" : "键入打印机的主机名或 IP 地址:";
                    body.Controls.Add(TextAt(body, caption, 34, 102));
                    TextBox value = new TextBox { Text = newPortType == "Local Port" ? portName : host, BorderStyle = BorderStyle.FixedSingle, Bounds = new Rectangle(49, 124, 365, 26) };
                    ListBox portList = null;
                    if (newPortType == "Local Port")
                    {
                        portList = new ListBox { Bounds = new Rectangle(49, 161, 515, 151) };
                        portList.Items.AddRange(new object[] { "COM1: (Serial Port)", "COM2: (Serial Port)", "COM3: (Serial Port)", "COM4: (Serial Port)", "FILE: (Print to File)", "LPT1: (Printer Port)", "LPT2: (Printer Port)", "LPT3: (Printer Port)" });
                        // The list is preselected from the bare port name. Array.IndexOf returns
                        // -1 when portName matches none, for example when it is empty, and that
                        // leaves nothing selected.
                        portList.SelectedIndex = Array.IndexOf(new[] { "COM1", "COM2", "COM3", "COM4", "FILE", "LPT1", "LPT2", "LPT3" }, portName);
                        // Picking "COM3: (Serial Port)" puts "COM3" in the box. The box's
                        // TextChanged handler then stores it in portName.
                        portList.SelectedIndexChanged += delegate { if (portList.SelectedIndex >= 0) value.Text = portList.SelectedItem.ToString().Split(':')[0]; };
                        body.Controls.Add(portList);
                    }
                    else body.Controls.Add(TextAt(body, "例如，192.168.0.2 或 tpcprint01-boulder.usma.edu", 49, 185));
                    // Next starts enabled only if the box already holds non-blank text. The
                    // handler keeps it in step and writes the trimmed text back to portName or
                    // host.
                    next.Visible = true; next.Enabled = value.Text.Trim().Length > 0;
                    value.TextChanged += delegate { next.Enabled = value.Text.Trim().Length > 0; if (newPortType == "Local Port") portName = value.Text.Trim(); else host = value.Text.Trim(); };
                }
                else if (stage == 9)
                {
                    // Stage 9 switches the dialog, body and action strip to a grey look and moves
                    // the icon before listing the port being created.
                    dialog.BackColor = SystemColors.ButtonFace;
                    body.BackColor = Color.FromArgb(239, 239, 239);
                    body.Bounds = new Rectangle(1, 79, 610, 370);
                    actions.BackColor = Color.FromArgb(239, 239, 239);
                    icon.Bounds = new Rectangle(22, 20, 32, 32);
                    body.Controls.Add(TextAt(body, "添加打印机", 61, 21));
                    body.Controls.Add(TextAt(body, "正在创建打印机端口...", 59, 91));
                    body.Controls.Add(TextAt(body, "端口名称:", 23, 224));
                    // Shows the new port's name as the prefix plus portName, for example
                    // "LPT:COM3".
                    body.Controls.Add(TextAt(body, (newPortType == "Local Port" ? "LPT:" : "IP_") + portName, 105, 224));
                    body.Controls.Add(TextAt(body, newPortType == "Local Port" ? "端口名称:" : "打印机名称或 IP 地址:", 23, 224));
                    body.Controls.Add(TextAt(body, newPortType == "Local Port" ? portName : host, 171, 224));
                    next.Visible = true; next.Enabled = true;
                }
                else if (stage == 2)
                {
                    dialog.Text = "安装打印机向导";
                    string[] driverModels = { "", "BJ-2000", "BJ-300", "Color 2000", "Color 300", "iP2000", "iP300", "LC-2000", "LC-300", "LC-600" };
                    string[] driverMakers = { "", "Canon", "Csiro", "Best4You", "Fujifilm", "Generic", "Dilithium", "Toshiba" };
                    // The maker array is cached in makers and reused until stage 3 clears it.
                    if (makers == null) makers = driverMakers;
                    PrinterWizardHeading(body, "安装打印机软件");
                    body.Controls.Add(TextAt(body, "正在安装打印机驱动程序...", 34, 37));
                    body.Controls.Add(TextAt(body, "现有驱动程序:", 146, 60));
                    CheckBox keep = new CheckBox { AccessibleName = "保留现有驱动程序", Text = "保留现有驱动程序(&K)", BackColor = Color.White, Bounds = new Rectangle(146, 225, 200, 25), Checked = true };
                    ListBox makerList = PrinterDriverList(body, "厂商", "驱动程序厂商", new Rectangle(146, 78, 151, 146));
                    ListBox modelList = PrinterDriverList(body, "型号", "驱动程序型号", new Rectangle(300, 78, 150, 146));
                    makerList.Items.AddRange(makers);
                    modelList.Items.AddRange(driverModels);
                    // Restoring maker and model before the handlers are attached keeps keep
                    // checked. A null or unlisted value leaves that list with no selection.
                    makerList.SelectedItem = maker;
                    modelList.SelectedItem = model;
                    // Keeping the existing driver disables both lists. Next is enabled when keep
                    // is checked or both lists have a selection.
                    keep.CheckedChanged += delegate
                    {
                        bool keepDriver = keep.Checked;
                        makerList.Enabled = !keepDriver;
                        modelList.Enabled = !keepDriver;
                        next.Enabled = keepDriver || (makerList.SelectedIndex >= 0 && modelList.SelectedIndex >= 0);
                    };
                    // Choosing any maker or model unchecks keep, which fires keep's handler and
                    // re-enables the lists.
                    makerList.SelectedIndexChanged += delegate { maker = (string)makerList.SelectedItem; keep.Checked = false; };
                    modelList.SelectedIndexChanged += delegate { model = (string)modelList.SelectedItem; keep.Checked = false; };
                    body.Controls.Add(keep);
                    next.Visible = true; next.Enabled = keep.Checked || (makerList.SelectedIndex >= 0 && modelList.SelectedIndex >= 0);
                }
                else if (stage == 3)
                {
                    // Stage 3 reloads printerName from the stored setting. It then picks one of
                    // three fixed driver captions by the manual flag and by a " V4" or "dague"
                    // ending of that name.
                    string savedName = ReadQualemexSetting("printerName") ?? Setting("printer", "打印机名称", ""); printerName = savedName;
                    string installed;
                    if (manual || printerName.EndsWith(" V4")) installed = "Amaze Color 1000 V4"; else installed = printerName.EndsWith("dague") ? "Dilithium Color 900 dague" : "Amaze Color 1000 dague";
                    dialog.Text = "安装打印机向导";
                    PrinterWizardHeading(body, "正在添加打印机");
                    body.Controls.Add(TextAt(body, "正在添加打印机...", 57, 36));
                    // createPort holds the port entered at stage 1; without one, port's value
                    // (initially "LPT1:") is shown.
                    body.Controls.Add(TextPaneAt(body, "已创建端口: " + (createPort ?? port) + "\r\n正在安装驱动程序: " + installed, 59, 125, 472, 52));
                    next.Visible = true; next.Enabled = true;
                    printerName = savedName;
                    // A set manual flag is cleared here. Otherwise, when the chosen caption equals
                    // the saved name, createPort is set to port.
                    if (manual) manual = false;
                    else if (installed == savedName) createPort = port;
                    // Clearing makers makes stage 2 rebuild its maker list from the fixed array
                    // next time.
                    makers = null; models = null;
                }
                else if (stage == 4)
                {
                    dialog.Text = "安装打印机向导";
                    TextBox shareNameInput = null;
                    PrinterWizardHeading(body, "要打印机使用默认设置吗?");
                    CheckBox useAsDefault = ToggleAt(body, "使用这台打印机作为默认打印机(&Y)", true, 38, 77);
                    CheckBox printTestPage = ToggleAt(body, "打印测试页(&P)", false, 38, 137);
                    body.Controls.Add(TextAt(body, "\"打印机\"文件夹中会显示一个共享图标, 确保远程用户可以连接上这个打印机。", 59, 157));
                    CheckBox sharing = ToggleAt(body, "共享这台打印机, 以便公司局域网上的其他人都可以找到并使用它(&S):", false, 20, 196);
                    body.Controls.Add(TextAt(body, "共享名称:", 59, 228));
                    shareNameInput = PrinterWizardInput(body, "共享名称", shareName, new Rectangle(181, 224, 290, 26)); body.Controls.Add(shareNameInput);
                    body.Controls.Add(TextAt(body, "位置:", 59, 262));
                    TextBox inputLocation = PrinterWizardInput(body, "位置", location, new Rectangle(181, 259, 290, 26));
                    body.Controls.Add(inputLocation);
                    body.Controls.Add(TextAt(body, "注释:", 59, 296));
                    TextBox inputComment = PrinterWizardInput(body, "注释", comment, new Rectangle(181, 293, 290, 26));
                    body.Controls.Add(inputComment);
                    ToggleAt(body, "要在打印机上列出驱动程序吗?", false, 20, 332);
                    Button windowsUpdate = new PracticeMailbox.ClassicMailButton { Text = "Windows 更新...(&U)", Bounds = new Rectangle(59, 353, 125, 24) };
                    Button others = new PracticeMailbox.ClassicMailButton { Text = "其他...(&O)", Bounds = new Rectangle(186, 353, 105, 24), Enabled = false };
                    body.Controls.AddRange(new Control[] { windowsUpdate, others });
                    // The sharing checkbox drives both the share flag that Next reads and whether
                    // the share name box can be edited.
                    sharing.CheckedChanged += delegate { shareNameInput.Enabled = sharing.Checked; share = sharing.Checked; };
                    // Default printer is checked when displayName equals printerName. Test page is
                    // checked when displayName is printerName plus " V4", and the line after
                    // forces it off whenever default is unchecked.
                    useAsDefault.Checked = displayName == printerName;
                    printTestPage.Checked = displayName == printerName + " V4";
                    if (!useAsDefault.Checked) printTestPage.Checked = false;
                    // Assigning share after the handler is attached fires it when share is true,
                    // which also enables the share name box.
                    sharing.Checked = share;
                    inputLocation.Text = location;
                    inputComment.Text = comment;
                    next.Visible = true; next.Enabled = true;
                }
                else if (stage == 10)
                {
                    dialog.Text = "安装打印机向导";
                    PrinterWizardHeading(body, "共享打印机");
                    body.Controls.Add(TextAt(body, "为了让其他网络用户可随时使用此共享的打印机, 它必须始终打开并联机。", 20, 40));
                    CheckBox keepShareName = ToggleAt(body, "不更改共享名称(&C)", true, 59, 80);
                    CheckBox enterShareOptions = ToggleAt(body, "输入共享选项(&T):", false, 59, 112);
                    body.Controls.Add(TextAt(body, "共享名称(&H):", 101, 144));
                    TextBox shareInput = new TextBox { BorderStyle = BorderStyle.FixedSingle, Bounds = new Rectangle(219, 141, 162, 26) };
                    body.Controls.Add(shareInput);
                    body.Controls.Add(TextAt(body, "位置(&L):", 101, 176));
                    TextBox locationInput = PrinterWizardInput(body, "位置", sharedLocation, new Rectangle(219, 173, 162, 26));
                    body.Controls.Add(TextAt(body, "注释(&M):", 101, 208));
                    TextBox commentInput = PrinterWizardInput(body, "注释", sharedComment, new Rectangle(219, 205, 162, 26));
                    ToggleAt(body, "您可以在网络上共享打印机, 以便网络上其他计算机可以使用它。例如共享打印机", false, 20, 241);
                    keepShareName.AccessibleName = "不更改共享名称"; enterShareOptions.AccessibleName = "输入共享选项"; shareInput.AccessibleName = "共享名称"; locationInput.AccessibleName = "位置"; commentInput.AccessibleName = "注释";
                    // These handlers copy each box into the shared locals that stage 10's Next
                    // check reads.
                    shareInput.TextChanged += delegate { sharedName = shareInput.Text; };
                    locationInput.TextChanged += delegate { sharedLocation = locationInput.Text; };
                    commentInput.TextChanged += delegate { sharedComment = commentInput.Text; };
                    // updateShare enables the three boxes to match enterShareOptions. While
                    // keepShareName is checked, it resets the name to the derived one and clears
                    // location and comment.
                    Action updateShare = delegate { shareInput.Enabled = enterShareOptions.Checked; locationInput.Enabled = enterShareOptions.Checked; commentInput.Enabled = enterShareOptions.Checked; if (keepShareName.Checked) { sharedName = printerName.Replace(" ", "").Replace("dague", "Daigue"); sharedLocation = ""; sharedComment = ""; } };
                    keepShareName.CheckedChanged += delegate { updateShare(); };
                    enterShareOptions.CheckedChanged += delegate { updateShare(); };
                    // Setting shareInput.Text fires its handler and writes sharedName. updateShare
                    // is then called directly, because setting Checked = true on an already
                    // checked box raises no event.
                    keepShareName.Checked = true; shareInput.Text = sharedName ?? printerName.Replace(" ", "").Replace("dague", "Daigue"); locationInput.Text = sharedLocation ?? ""; commentInput.Text = sharedComment ?? ""; updateShare(); next.Visible = true; next.Enabled = true;
                }
                else if (stage == 11)
                {
                    dialog.Text = "安装打印机向导";
                    PrinterWizardHeading(body, "您已成功添加打印机");
                    body.Controls.Add(TextPaneAt(body, "您可以共享此打印机, 或将其设置为默认打印机。", 35, 44, 480, 44));
                    CheckBox finish = ToggleAt(body, "完成(&F)", true, 35, 107);
                    CheckBox printTestPage = ToggleAt(body, "打印测试页(&P)", false, 35, 146);
                    // Ticking the test-page box prints the test page, then hides the wizard, shows
                    // the privilege error and closes it.
                    printTestPage.CheckedChanged += delegate
                    {
                        if (printTestPage.Checked) TestPage(dialog);
                        body.Parent.Visible = false; MessageBox.Show(dialog, "You do not have sufficient privilege to perform this operation.", "Add Printer", MessageBoxButtons.OK, MessageBoxIcon.Error); dialog.Close();
                    };
                    // Setting Checked after the handler is attached runs it during show. Building
                    // this page therefore runs the whole sequence above at once.
                    printTestPage.Checked = true;
                    next.Visible = false;
                }
            };
            // The first call builds stage 0 before the dialog appears.
            show();
            dialog.ShowDialog(this);
        }
        // refresh runs after the using block has disposed the dialog.
        refresh();
    }

    /// <summary>
    /// Adds a stage title at a fixed spot in body, in dark blue at 12 points using the window
    /// font's family.
    /// </summary>
    private void PrinterWizardHeading(Panel body, string caption)
    {
        Label heading = TextAt(body, caption, 34, 9);
        heading.ForeColor = Color.FromArgb(0, 51, 153);
        heading.Font = new Font(Font.FontFamily, 12F);
    }

    /// <summary>
    /// Wraps a borderless owner-drawn list and its heading label in a bordered panel, and returns
    /// the list for the caller to fill.
    /// </summary>
    private ListBox PrinterDriverList(Panel body, string heading, string accessibleName, Rectangle bounds)
    {
        Panel shell = new Panel { Bounds = bounds, BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White };
        body.Controls.Add(shell);
        Label label = new Label { Text = heading, Dock = DockStyle.Top, Height = 20, BackColor = SystemColors.Control, Padding = new Padding(4, 1, 0, 0) };
        ListBox list = new ListBox { AccessibleName = accessibleName, Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, IntegralHeight = false, DrawMode = DrawMode.OwnerDrawFixed, ItemHeight = 18 };
        list.DrawItem += delegate(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            // An empty list can raise DrawItem with index -1. For that index only the background
            // is drawn.
            if (e.Index >= 0)
                e.Graphics.DrawString(list.Items[e.Index].ToString(), e.Font, SystemBrushes.ControlText, e.Bounds.X, e.Bounds.Y + 1);
        };
        // The list is added before the label, so the label comes later in the collection. WinForms
        // docks it first at the top, and the filled list takes only the space below it.
        shell.Controls.Add(list); shell.Controls.Add(label);
        return list;
    }

    /// <summary>
    /// PrinterWizardListening is set while wizard pages and their sub-dialogs are open.
    /// ManualPrinterPort records that stage 1 has been visited at least once.
    /// </summary>
    private bool PrinterWizardListening, ManualPrinterPort;
    /// <summary>
    /// Creates an auto-sized checkbox at (x, y) in parent. The accessible name equals the text,
    /// including any &amp; mnemonic.
    /// </summary>
    private static CheckBox ToggleAt(Control parent, string text, bool on, int x, int y)
    {
        CheckBox toggle = new CheckBox { Text = text, AccessibleName = text, Checked = on, AutoSize = true, Location = new Point(x, y) };
        parent.Controls.Add(toggle);
        return toggle;
    }

    /// <summary>
    /// Creates a fixed-size label at the given bounds, so longer text wraps inside it instead of
    /// growing the label.
    /// </summary>
    private static Label TextPaneAt(Control parent, string text, int x, int y, int width, int height)
    {
        Label pane = new Label { Text = text, Bounds = new Rectangle(x, y, width, height) };
        parent.Controls.Add(pane);
        return pane;
    }

    /// <summary>
    /// Creates a single-line bordered text box with the given accessible name and starting text,
    /// adds it to parent and returns it.
    /// </summary>
    private static TextBox PrinterWizardInput(Control parent, string caption, string value, Rectangle bounds)
    {
        TextBox input = new TextBox { AccessibleName = caption, Text = value, BorderStyle = BorderStyle.FixedSingle, Bounds = bounds };
        parent.Controls.Add(input);
        return input;
    }

    /// <summary>
    /// Asks for the details of a new port: one box for a local port, or host plus port name for
    /// TCP/IP. ref values are written only on OK; Cancel returns false and leaves both unchanged.
    /// </summary>
    private bool ReadNewPrinterPort(Form owner, string portType, ref string host, ref string portName)
    {
        bool localPort = portType == "Local Port";
        using (Form dialog = EditorDialog(localPort ? "端口名" : "添加端口", new Size(375, localPort ? 90 : 158)))
        {
            dialog.BackColor = Color.FromArgb(239, 239, 239);
            TextAt(dialog, localPort ? "输入端口名(E):" : "主机名或 IP 地址:", 23, 12);
            TextBox value = PrinterWizardInput(dialog, localPort ? "端口名称" : "主机名或 IP 地址", localPort ? portName : host, new Rectangle(20, 37, 234, 26));
            // For a local port, name is the same box as value, so a single box supplies portName
            // and host is left untouched.
            TextBox name = value;
            if (!localPort)
            {
                TextAt(dialog, "端口名称:", 23, 78);
                name = PrinterWizardInput(dialog, "端口名称", portName, new Rectangle(20, 103, 234, 26));
            }
            Button ok = new PracticeMailbox.ClassicMailButton { Text = "确定", Bounds = new Rectangle(293, 13, 68, 28), DialogResult = DialogResult.OK };
            Button cancel = new PracticeMailbox.ClassicMailButton { Text = "取消", Bounds = new Rectangle(293, 48, 68, 28), DialogResult = DialogResult.Cancel };
            // OK needs both boxes non-blank after trimming. For a local port the same box is
            // checked twice.
            EventHandler check = delegate { ok.Enabled = value.Text.Trim().Length > 0 && name.Text.Trim().Length > 0; };
            value.TextChanged += check;
            name.TextChanged += check;
            dialog.Controls.AddRange(new Control[] { ok, cancel });
            dialog.AcceptButton = ok; dialog.CancelButton = cancel; check(dialog, EventArgs.Empty);
            if (dialog.ShowDialog(owner) != DialogResult.OK) return false;
            if (!localPort) host = value.Text.Trim();
            portName = name.Text.Trim();
            return true;
        }
    }

    /// <summary>
    /// Lays out the theme page: current-theme preview, shortcut rows, save button, theme cards and
    /// related links. The cards, shortcuts and save share one ThemePage holding the current state
    /// and callbacks.
    /// </summary>
    private void ShowPersonalizationTheme(Panel content, Panel view, Action<string> navigate, Action refresh, QualemexSettingPage desktop)
    {
        Panel page = new Panel { Location = new Point(20, 0), Width = 975, Height = 625 };
        content.Controls.Add(page);
        // The minimum scroll size equals the page height, so content scrolls vertically when the
        // window is shorter than 625 pixels.
        content.AutoScrollMinSize = new Size(0, page.Height);
        string current = ReadQualemexSetting("theme") ?? "Windows";
        string savedName = ReadQualemexSetting("savedThemeName");
        // Without a stored active name, a current theme of "风景" is shown as "Windows 10"; any
        // other theme shows its own name.
        string active = ReadQualemexSetting("activeThemeName") ?? (current == "风景" ? "Windows 10" : current);
        DisplayCaption(page, "当前主题：" + active, 0, 1, true);
        Panel preview = new Panel { Bounds = new Rectangle(0, 45, 320, 178), AccessibleName = "当前主题预览" };
        preview.Paint += (sender, paint) => PaintThemePreview(paint.Graphics, preview.ClientRectangle, current == "风景" ? "风景" : "Windows", false);
        page.Controls.Add(preview);
        ThemePage theme = new ThemePage { current = current, savedName = savedName, preview = preview, owner = this, view = view, navigate = navigate, refresh = refresh, desktop = desktop };

        ThemeShortcut(page, "背景", ReadQualemexSetting("background") ?? "图片", "\uEB9F", 24, () => navigate("背景"));
        ThemeShortcut(page, "颜色", ReadQualemexSetting("accent") ?? "默认蓝色", "\uE790", 78, () => navigate("颜色"));
        ThemeShortcut(page, "声音", "Windows 默认", "\uE767", 132, () => navigate("声音"));
        // The pointer scheme is cut at the first '(', so "Windows 默认 (系统方案)" shows "Windows 默认 "
        // with its trailing space.
        ThemeShortcut(page, "鼠标光标", (ReadQualemexSetting("mousePointerScheme") ?? "Windows 默认").Split('(')[0], "\uE962", 186, theme.ShowMousePointers);
        Button save = ActionAt(page, "保存主题", 0, 241, theme.SaveTheme);
        save.AccessibleName = "保存主题"; save.Name = "field-themeSaved";

        DisplayCaption(page, "更改主题", 0, 303, true);
        FlowLayoutPanel cards = new FlowLayoutPanel { Bounds = new Rectangle(0, 341, 700, 275), WrapContents = true, Name = "field-theme", AccessibleName = "主题" };
        page.Controls.Add(cards);
        for (int i = 0; i < ThemeNames.Length; i++)
        {
            // The third theme is keyed "风景" whatever its display name. The first two cards get one
            // thumbnail, the third five, and the rest six.
            string name = ThemeNames[i]; string key = i == 2 ? "风景" : name;
            AddThemeCard(cards, name, key, i < 2 ? 1 : i == 2 ? 5 : 6, active == name, new ThemeChoice { theme = theme, name = name, key = key }.Apply);
        }
        // A card for a saved theme is added only when a non-empty saved name exists; its preview
        // falls back to the "Windows" preset.
        if (!string.IsNullOrEmpty(savedName))
        {
            string preset = ReadQualemexSetting("savedThemePreset") ?? "Windows";
            AddThemeCard(cards, savedName, preset, 1, active == savedName, new SavedThemeChoice { theme = theme, preset = preset }.Apply);
        }

        Panel related = new Panel { Bounds = new Rectangle(723, 0, 215, 340) };
        page.Controls.Add(related);
        DisplayCaption(related, "相关的设置", 0, 0, false);
        DisplayLink(related, "桌面图标设置", 0, 24, () => ShowDesktopIconsDialog(new[] { "计算机", "回收站(满)", "回收站(空)", "用户的文件", "控制面板" }));
        // The two links given null actions here attach no command of their own.
        DisplayLink(related, "高对比度设置", 0, 63, null);
        DisplayLink(related, "同步你的设置", 0, 102, null);
        AddQualemexSettingsHelp(related, 175, 263);
    }

    /// <summary>
    /// Adds one launcher row in the shortcut column at x 346; rows are 49 pixels tall and the
    /// callers space them 54 apart.
    /// </summary>
    private void ThemeShortcut(Panel parent, string label, string value, string glyph, int y, Action action)
    {
        QualemexLauncherRow(parent, label, value, glyph, new Rectangle(346, y, 222, 49), Color.White, WindowsBlue, action, -1).AccessibleName = "主题" + label;
    }

    /// <summary>
    /// Creates a theme card button whose painted preview uses preset. The card is highlighted in
    /// light blue with a blue border when selected, and a click runs apply.
    /// </summary>
    private void AddThemeCard(Control parent, string caption, string preset, int imageCount, bool selected, Action apply)
    {
        Button card = new Button { Size = new Size(151, 115), Margin = new Padding(0, 0, 12, 12), FlatStyle = FlatStyle.Flat, AccessibleName = caption, Tag = preset, UseVisualStyleBackColor = false, BackColor = selected ? Color.FromArgb(213, 231, 246) : Color.FromArgb(247, 247, 247) };
        card.FlatAppearance.BorderColor = selected ? WindowsBlue : Color.Gainsboro;
        card.Paint += delegate(object sender, PaintEventArgs e)
        {
            PaintThemePreview(e.Graphics, new Rectangle(9, 10, 132, 82), preset, true);
            // Thumbnails are 29 by 13 white blocks every 31 pixels from x 12, so imageCount 6
            // reaches x 196, past the card's 151-pixel width.
            for (int i = 0; i < imageCount; i++) e.Graphics.FillRectangle(Brushes.White, 12 + i * 31, 95, 29, 13);
            // A card captioned "风景" with five images is labelled "Windows" and gets the extra
            // blocks drawn below.
            bool classicLandscape = caption == "风景" && imageCount == 5;
            using (Font font = new Font("Segoe UI", 9F))
                e.Graphics.DrawString(classicLandscape ? "Windows" : caption, font, Brushes.Black, new PointF(8, 96));
            if (classicLandscape)
            {
                e.Graphics.FillRectangle(Brushes.White, 74, 95, 13, 13);
                e.Graphics.FillRectangle(Brushes.White, 92, 95, 13, 13);
                e.Graphics.FillRectangle(Brushes.White, 110, 95, 13, 13);
                e.Graphics.FillRectangle(Brushes.White, 43, 95, 29, 13);
            }
        };
        card.Click += delegate { apply(); };
        parent.Controls.Add(card);
    }

    /// <summary>
    /// Paints a theme preview: a 28-degree gradient whose two colours depend on preset, blue for
    /// unknown presets, plus two translucent clouds and, when desktop is set, a mock window.
    /// </summary>
    private static void PaintThemePreview(Graphics graphics, Rectangle frame, string preset, bool desktop)
    {
        Color top = Color.FromArgb(16, 111, 185), right = Color.FromArgb(51, 192, 217);
        if (preset == "鲜花") { top = Color.FromArgb(107, 43, 101); right = Color.FromArgb(229, 146, 153); }
        if (preset == "海雾") { top = Color.FromArgb(20, 81, 111); right = Color.FromArgb(160, 211, 204); }
        if (preset == "风景") { top = Color.FromArgb(22, 81, 88); right = Color.FromArgb(140, 185, 153); }
        if (preset == "Windows (浅色主题)") { top = Color.FromArgb(50, 131, 214); right = Color.FromArgb(187, 226, 251); }
        using (LinearGradientBrush brush = new LinearGradientBrush(frame, top, right, 28F)) graphics.FillRectangle(brush, frame);
        using (SolidBrush cloud = new SolidBrush(Color.FromArgb(60, Color.White)))
        {
            // For the card frame (9, 10, 132, 82), the first cloud starts at (75, 20) and is 44 by
            // 61.
            graphics.FillEllipse(cloud, frame.X + frame.Width / 2, frame.Y + frame.Height / 8, frame.Width / 3, frame.Height * 3 / 4);
            graphics.FillEllipse(cloud, frame.X + frame.Width * 2 / 3, frame.Y + frame.Height / 4, frame.Width / 4, frame.Height / 2);
        }
        // The current-theme preview passes desktop false, so it shows only the gradient and
        // clouds.
        if (!desktop) return;
        // For the same card frame, the mock window is at (25, 31), 73 wide and 35 tall; only the
        // light preset gets a white body.
        Rectangle window = new Rectangle(frame.X + 16, frame.Y + 21, frame.Width * 5 / 9, frame.Height - 47);
        using (SolidBrush body = new SolidBrush(preset == "Windows (浅色主题)" ? Color.White : Color.FromArgb(27, 40, 54))) graphics.FillRectangle(body, window);
        using (SolidBrush title = new SolidBrush(top))
        {
            graphics.FillRectangle(title, window.X, window.Y, window.Width, 12);
            for (int i = 0; i < 4; i++) graphics.FillRectangle(title, window.X + 13, window.Y + 26 + i * 17, 90 - i * 9, 4);
        }
    }

    /// <summary>
    /// Shows the desktop icon settings dialog. One DesktopIconState is shared by the checkboxes,
    /// the restore button, the icon picker and the saver, so each of them sees the same chosen
    /// icons.
    /// </summary>
    private void ShowDesktopIconsDialog(string[] options)
    {
        using (Form dialog = EditorDialog("桌面图标设置", new Size(460, 480)))
        using (Font mdl2 = new Font("Segoe MDL2 Assets", 22F))
        {
            dialog.BackColor = Color.FromArgb(239, 239, 239);
            GroupBox group = new GroupBox { Text = "桌面图标", Bounds = new Rectangle(15, 16, 430, 111) };
            dialog.Controls.Add(group);
            // The stored list is split on '|'. When nothing is stored, the result is an array
            // holding one empty entry.
            string[] existing = (ReadQualemexSetting("desktop") ?? "").Split('|');
            DesktopIconState iconState = new DesktopIconState { dialogScope = new DesktopIconsDialogScope { dialog = dialog }, existing = existing };
            CheckBox[] boxes = options.Select(iconState.CreateBox).ToArray();
            group.Controls.AddRange(boxes);
            ListView icons = new ListView { AccessibleName = "桌面图标预览", View = View.LargeIcon, MultiSelect = false, HideSelection = false, Bounds = new Rectangle(15, 143, 430, 197) };
            dialog.Controls.Add(icons);
            int[] defaults = { 0, 1, 2, 3, 4 };
            // Each of the five slots takes its stored desktopIcon index if it parses and lies
            // within DesktopIconGlyphs; otherwise it takes its default. A stored "-1" in slot 2
            // gives 2.
            int[] chosen = defaults.Select((value, i) => { int saved; return int.TryParse(ReadQualemexSetting("desktopIcon" + i), out saved) && saved >= 0 && saved < DesktopIconGlyphs.Length ? saved : value; }).ToArray();
            iconState.boxes = boxes; iconState.icons = icons; iconState.defaults = defaults; iconState.chosen = chosen;
            using (ImageList images = new ImageList { ImageSize = new Size(34, 34), ColorDepth = ColorDepth.Depth32Bit })
            {
                for (int i = 0; i < DesktopIconGlyphs.Length; i++)
                {
                    // Each glyph is drawn centred in WindowsBlue into its own 34-pixel bitmap. The
                    // Disposed hook frees these bitmaps together with the dialog.
                    Bitmap image = new Bitmap(34, 34);
                    using (Graphics graphics = Graphics.FromImage(image))
                        TextRenderer.DrawText(graphics, DesktopIconGlyphs[i], mdl2, new Rectangle(0, 0, 34, 34), WindowsBlue, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                    images.Images.Add(image);
                    dialog.Disposed += delegate { image.Dispose(); };
                }
                icons.LargeImageList = images;
                // One item per slot, labelled from DesktopIconNames and showing the chosen image
                // index.
                for (int i = 0; i < chosen.Length; i++) icons.Items.Add(new ListViewItem(DesktopIconNames[i], chosen[i]));
                PracticeMailbox.ClassicMailButton change = new PracticeMailbox.ClassicMailButton { Text = "更改图标(H)…", Bounds = new Rectangle(211, 352, 114, 29), Enabled = false };
                PracticeMailbox.ClassicMailButton restore = new PracticeMailbox.ClassicMailButton { Text = "还原默认值(S)", Bounds = new Rectangle(331, 352, 114, 29), Enabled = false };
                dialog.Controls.AddRange(new Control[] { change, restore });
                // Change and restore are enabled only while exactly one icon is selected.
                icons.SelectedIndexChanged += delegate { change.Enabled = icons.SelectedItems.Count == 1; restore.Enabled = icons.SelectedItems.Count == 1; };
                restore.Click += iconState.RestoreDefault;
                DesktopIconPicker picker = new DesktopIconPicker { iconState = iconState, dialogScope = iconState.dialogScope, images = images, owner = this };
                change.Click += picker.ChangeIcon;
                // The checkbox starts checked only when the stored value is exactly "开".
                CheckBox allow = new CheckBox { Text = "允许主题更改桌面图标(L)", AccessibleName = "允许主题更改桌面图标", Checked = ReadQualemexSetting("themeCanChangeIcons") == "开", Bounds = new Rectangle(15, 397, 340, 24) };
                dialog.Controls.Add(allow);
                UseClassicMouseControls(dialog);
                // The dialog's confirm button calls DesktopIconsSettings.Save with the shared
                // state, both buttons, the checkbox and the picker.
                AddDeviceDialogButtons(dialog, new DesktopIconsSettings { iconState = iconState, dialogScope = iconState.dialogScope, change = change, restore = restore, allow = allow, picker = picker }.Save);
                dialog.ShowDialog(this);
            }
        }
    }

    /// <summary>
    /// Sets up the settings simulator for one question. It copies the answers and chooses the
    /// settings store, the exercise page and the first view, and saving preferences is left to the
    /// close handler.
    /// </summary>
    public WindowsTaskWindow(Question question, string workspace, string[] answers, JavaScriptSerializer json, Dictionary<string, string> practiceSettings)
    {
        this.question = question; this.workspace = workspace; this.json = json;
        string preferences = Path.Combine(workspace, "界面偏好.json");
        // For wz2026 questions, settings come from 界面偏好.json in the workspace, or an empty
        // dictionary if that file is absent; otherwise the caller's dictionary is used. answers is
        // cloned into a separate array.
        this.practiceSettings = question.wz2026 ? File.Exists(preferences) ? json.Deserialize<Dictionary<string, string>>(File.ReadAllText(preferences)) : new Dictionary<string, string>() : practiceSettings; values = (string[])answers.Clone();
        // The first step's label picks the settings page; other labels leave exerciseGroup and
        // exercisePage unchanged.
        switch (question.steps[0].label)
        {
            case "分辨率": exerciseGroup = "系统"; exercisePage = "显示"; break;
            case "任务名": exerciseGroup = "系统"; exercisePage = "任务计划程序"; break;
            case "模式": exerciseGroup = "系统"; exercisePage = "电源和睡眠"; break;
        }
        Text = "Windows 10 设置 · 模拟操作环境"; StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(1336, 676); MinimumSize = new Size(760, 500);
        Font = new Font("Microsoft YaHei UI", 10F); BackColor = Color.White;
        Panel view = new Panel { Dock = DockStyle.Fill, BackColor = Color.White }; Controls.Add(view);
        // The first view is chosen by environment: the security environment and most "qualemex-"
        // ones open the launcher, ethernet and network open the settings page directly, "security"
        // opens the update launcher, and anything else the home view.
        if (question.environment == QualemexSecurityEnvironment) { ClientSize = new Size(1336, 676); ShowQualemexSettingsLauncher(view, true); }
        else if (question.environment != null && question.environment.StartsWith("qualemex-")) { if (question.environment == "qualemex-ethernet" || question.environment == "qualemex-network") ShowQualemexSettings(view, null, 0); else { ClientSize = new Size(1336, 676); ShowQualemexSettingsLauncher(view, true); } }
        else if (question.environment == "security") { ClientSize = new Size(1336, 676); ShowQualemexUpdateLauncher(view, "Windows 更新"); }
        else ShowHome(view);
        // On closing, a PreferencesSaver receives this window, the question, the serializer and
        // the preferences path.
        FormClosing += new PreferencesSaver { context = new PreferencesContext { owner = this, question = question, json = json }, preferences = preferences }.OnFormClosing;
    }

    /// <summary>
    /// The home view is the settings launcher called with false, used when no environment matches.
    /// </summary>
    private void ShowHome(Panel view) { ShowQualemexSettingsLauncher(view, false); }
}
