/*
 * Builds a six-stage add-printer wizard inside a borderless modal dialog, plus the small holder
 * classes whose fields and handlers the printer, theme and desktop-icon screens share by
 * reference. PrinterWizard creates the dialog and one AddPrinterWizard that keeps every answer
 * across stages. ShowStage rebuilds the body panel from those answers. OnNext copies the current
 * stage's controls back into them before advancing, and GoBack only steps down and rebuilds.
 * Answers are recorded through owner.Set and, in one environment, SaveQualemexSettings. The theme
 * and icon classes write their results through SaveQualemexSettings and then call the page's
 * refresh delegate.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO.Compression;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal sealed partial class WindowsTaskWindow : Form
{
    /// <summary>
    /// The add-printer wizard of stages 0 to 5. refresh runs after the dialog closes,
    /// however it closed.
    /// </summary>
    private void PrinterWizard(Action refresh)
    {
        // The using block disposes the dialog before refresh runs, so refresh sees the window
        // state after the dialog has closed and been released, whichever button closed it.
        using (Form dialog = EditorDialog("添加打印机", new Size(612, 494)))
        {
            dialog.FormBorderStyle = FormBorderStyle.None;
            dialog.BackColor = Color.White;
            // These empty strings are needed, not cosmetic. ShowStage reads shareName.Length and
            // OnNext reads displayName.Length, and either would throw on null. The wizard starts
            // on the generic maker, port LPT1: and the first port caption.
            AddPrinterWizard wizard = new AddPrinterWizard { formScope = new FormBorder { form = dialog }, owner = this, port = "LPT1:", existingPort = PrinterPortCaptions[0], newPortType = "Local Port", host = "", portName = "", maker = "Generic", displayName = "", shareName = "", location = "", comment = "" };
            // With the border style set to None there is no system frame or caption bar, so the
            // painted border and the close and back buttons added below stand in for them.
            dialog.Paint += wizard.formScope.Paint;
            // The body panel runs from y 78 to 78 + 371 = 449, the top of the grey action strip,
            // leaving the area above it for the back arrow and title.
            wizard.body = new Panel { Bounds = new Rectangle(1, 78, 610, 371), BackColor = Color.White };
            wizard.icon = new Panel { Bounds = new Rectangle(31, 31, 29, 29) };
            wizard.icon.Paint += wizard.PaintIcon;
            Panel actions = new Panel { Bounds = new Rectangle(1, 449, 610, 44), BackColor = Color.FromArgb(240, 240, 240) };
            wizard.next = new PracticeMailbox.ClassicMailButton { Bounds = new Rectangle(435, 11, 90, 23) };
            wizard.next.Click += wizard.OnNext;
            // Because this button's DialogResult is Cancel, clicking it ends ShowDialog without a
            // handler. CancelButton also maps Esc to it.
            Button cancel = new PracticeMailbox.ClassicMailButton { Text = "取消", Bounds = new Rectangle(534, 11, 67, 23), DialogResult = DialogResult.Cancel };
            actions.Controls.AddRange(new Control[] { wizard.next, cancel });
            dialog.Controls.AddRange(new Control[] { wizard.body, wizard.icon, actions });
            ButtonAt(dialog, "×", new Rectangle(582, 2, 28, 27), Color.White, Color.Black, dialog.Close).AccessibleName = "关闭";
            wizard.back = ButtonAt(dialog, "←", new Rectangle(4, 32, 29, 29), Color.White, Color.Black, wizard.GoBack);
            wizard.back.AccessibleName = "上一步";
            TextAt(dialog, "添加打印机", 70, 38);
            // AcceptButton sends Enter to OnNext, so the Enter key follows the same stage guards
            // as a click.
            dialog.AcceptButton = wizard.next; dialog.CancelButton = cancel;
            // OnNext and GoBack redraw through this delegate, so it must be set before the first
            // click can arrive.
            wizard.show = wizard.ShowStage;
            wizard.show();
            // ShowDialog blocks until a DialogResult is set. On the finish page OnNext sets OK,
            // and the close button, cancel button or Esc end it otherwise.
            dialog.ShowDialog(this);
        }
        refresh();
    }

    private sealed partial class AddPrinterWizard
    {
        /// <summary>
        /// Each call discards the body's controls and recreates them from the wizard's fields. A
        /// stage therefore shows only what OnNext last saved, and edits left on a stage by GoBack
        /// are lost.
        /// </summary>
        public void ShowStage()
        {
            Clear(body);
            // Back works only on stages 1 to 4. GoBack does no bounds check, so this rule is what
            // keeps the stage from going below 0 or back from the finish page.
            back.Enabled = stage > 0 && stage < 5;
            // The "&N" gives the button an Alt+N mnemonic. The accessible name drops it so screen
            // readers hear plain text.
            next.Text = stage == 5 ? "完成" : "下一步(&N)";
            next.AccessibleName = stage == 5 ? "完成" : "下一步";
            // Enabled is reset first so that each stage below only has to disable it for its own
            // rule.
            next.Enabled = true;
            if (stage == 0)
            {
                owner.PrinterWizardHeading(body, "按其他选项查找打印机");
                string[] options = new[] { "我的打印机有点老。请帮我找到它。 (R)", "按名称选择共享打印机(S)", "使用 TCP/IP 地址或主机名添加打印机(I)", "添加可检测到蓝牙、无线或网络的打印机(L)", "通过手动设置添加本地打印机或网络打印机(O)" };
                int[] tops = new[] { 82, 114, 226, 258, 290 };
                // Only the last option, manual setup, lets the wizard advance. OnNext enforces the
                // same rule again.
                next.Enabled = manual;
                for (int i = 0; i < options.Length; i++)
                {
                    var choice = new PrinterLocateOption();
                    choice.wizard = this;
                    choice.context = formScope;
                    choice.isManual = i == options.Length - 1;
                    // Exactly one radio starts checked. When manual is false, i == 0 is checked.
                    // When manual is true, only the last one is.
                    choice.option = new RadioButton { Text = options[i], AutoSize = true, Location = new Point(34, tops[i]), Checked = choice.isManual ? manual : i == 0 && !manual };
                    // The handler is attached after Checked was set in the initializer, so
                    // building the page does not fire it.
                    choice.option.CheckedChanged += choice.OnOptionChanged;
                    body.Controls.Add(choice.option);
                }
                // The path box and browse button are disabled placeholders with no handlers.
                body.Controls.Add(new TextBox { Bounds = new Rectangle(70, 143, 426, 31), Enabled = false, BorderStyle = BorderStyle.FixedSingle });
                body.Controls.Add(new PracticeMailbox.ClassicMailButton { Text = "浏览(R)...", Bounds = new Rectangle(506, 143, 84, 31), Enabled = false });
                TextAt(body, "示例\\\\computername\\printername或", 70, 182);
                TextAt(body, "http://computername/printers/printername/.printer", 70, 200);
            }
            else if (stage == 1)
            {
                var portChoice = new PortSelection();
                portChoice.wizard = this;
                portChoice.context = formScope;
                owner.PrinterWizardHeading(body, "选择打印机端口");
                TextAt(body, "打印机端口是一种允许你的计算机与打印机交换信息的连接类型。", 34, 50);
                // Both radios sit in the body panel, so WinForms groups them and checking one
                // clears the other.
                portChoice.existing = new RadioButton { Text = "使用现有的端口(U):", AutoSize = true, Checked = !creatingPort, Location = new Point(34, 96) };
                // createPort is stored on the wizard because OnNext reads createPort.Checked. The
                // other radio lives only in PortSelection.
                createPort = new RadioButton { Text = "创建新端口(C):", AutoSize = true, AccessibleName = "创建新端口", Location = new Point(34, 132), Checked = creatingPort };
                portChoice.typeLabel = TextAt(body, "端口类型:", 70, 166);
                portType = new QualemexDateComboBox(true, true) { AccessibleName = "端口类型", Bounds = new Rectangle(207, 161, 380, 25) };
                portType.Items.AddRange(new[] { "Local Port", "Standard TCP/IP Port" });
                portType.SelectedItem = newPortType;
                ports = new QualemexDateComboBox(true, true) { AccessibleName = "端口", Bounds = new Rectangle(207, 94, 380, 25) };
                ports.Items.AddRange(PrinterPortCaptions);
                ports.SelectedItem = existingPort;
                // CheckedChanged fires only on a change, so the delegate is also called once after
                // the controls are added to set the starting enabled state.
                portChoice.portFields = portChoice.UpdatePortFields;
                portChoice.existing.CheckedChanged += portChoice.OnExistingChanged;
                createPort.CheckedChanged += portChoice.OnCreateChanged;
                body.Controls.AddRange(new Control[] { portChoice.existing, createPort, portType, ports });
                portChoice.portFields();
            }
            else if (stage == 2)
            {
                var driver = new DriverSelection();
                driver.wizard = this;
                driver.context = formScope;
                owner.PrinterWizardHeading(body, "安装打印机驱动程序");
                driver.printerIcon = new Panel { Bounds = new Rectangle(34, 48, 32, 32) };
                driver.printerIcon.Paint += driver.OnIconPaint;
                body.Controls.Add(driver.printerIcon);
                TextAt(body, "从列表中选择打印机。单击 Windows 更新以查看更多型号。", 86, 48);
                TextAt(body, "若要从安装 CD 安装驱动程序，请单击“从磁盘安装”。", 86, 82);
                makers = owner.PrinterDriverList(body, "厂商", "厂商", new Rectangle(34, 158, 200, 128));
                models = owner.PrinterDriverList(body, "打印机", "型号", new Rectangle(239, 158, 352, 128));
                // The "qualemex-devices" environment leaves out Canon. Every maker listed must be a
                // key in PrinterModels, or the lookup throws when it is selected.
                makers.Items.AddRange(owner.question.environment == "qualemex-devices" ? new[] { "Generic", "Microsoft", "ThinPrint" } : new[] { "Generic", "Microsoft", "ThinPrint", "Canon" });
                // Rebuilds the model list for the chosen maker. The earlier model is reselected
                // only when the maker matches the saved maker. Example: after choosing Microsoft
                // and a model, returning here reselects that model and leaves next enabled, while
                // switching makers leaves no model selected and disables next.
                makers.SelectedIndexChanged += (_, __) =>
                {
                    models.Items.Clear();
                    if (makers.SelectedIndex >= 0)
                        models.Items.AddRange(PrinterModels[makers.Text]);
                    if (makers.Text == maker && model != null)
                        models.SelectedItem = model;
                    next.Enabled = models.SelectedIndex >= 0;
                };
                models.SelectedIndexChanged += (_, __) => next.Enabled = models.SelectedIndex >= 0;
                // Set after the handlers are attached so that this assignment fires
                // SelectedIndexChanged and fills the model list.
                makers.SelectedItem = maker;
                TextAt(body, "这个驱动程序已经过数字签名。", 61, 299);
                owner.DisplayLink(body, "告诉我为什么驱动程序签名很重要", 61, 321, null);
                body.Controls.Add(new PracticeMailbox.ClassicMailButton { Text = "Windows 更新(W)", Bounds = new Rectangle(304, 295, 137, 28) });
                body.Controls.Add(new PracticeMailbox.ClassicMailButton { Text = "从磁盘安装(H)...", Bounds = new Rectangle(451, 295, 137, 28) });
            }
            else if (stage == 3)
            {
                owner.PrinterWizardHeading(body, "键入打印机名称");
                TextAt(body, "打印机名称(P):", 34, 54);
                printerName = PrinterWizardInput(body, "打印机名称", displayName, new Rectangle(160, 45, 421, 28));
                // The model named here is the one OnNext stored when leaving the driver stage.
                TextAt(body, $"该打印机将安装 {model} 驱动程序。", 34, 109);
                printerName.TextChanged += (_, __) => next.Enabled = !string.IsNullOrWhiteSpace(printerName.Text);
                // Sets the starting state for the typed name. The handler above only reacts to
                // later edits.
                next.Enabled = !string.IsNullOrWhiteSpace(printerName.Text);
            }
            else if (stage == 4)
            {
                var sharing = new SharingOptions();
                sharing.wizard = this;
                sharing.context = formScope;
                owner.PrinterWizardHeading(body, "打印机共享");
                owner.DisplayCaption(body, "如果要共享这台打印机，你必须提供共享名。你可以使用建议的名称或键入一个新名称。其他网络用户可以看见该共享名。", 34, 48, false, 555, false);
                var dontShare = new RadioButton { Text = "不共享这台打印机", AutoSize = true, Location = new Point(34, 128), Checked = !share };
                sharePrinter = new RadioButton { Text = "共享这台打印机，以便网络中的其他用户可以找到并使用它", AutoSize = true, Location = new Point(34, 162), Checked = share };
                body.Controls.AddRange(new Control[] { dontShare, sharePrinter });
                sharing.parameters = new Panel { Bounds = new Rectangle(70, 192, 520, 108) };
                body.Controls.Add(sharing.parameters);
                TextAt(sharing.parameters, "共享名称(H):", 0, 7);
                TextAt(sharing.parameters, "位置(L):", 0, 46);
                TextAt(sharing.parameters, "注释(C):", 0, 84);
                // An empty share name falls back to the printer's display name, so the first visit
                // suggests the printer name.
                sharedName = PrinterWizardInput(sharing.parameters, "共享名称", shareName.Length == 0 ? displayName : shareName, new Rectangle(131, 0, 388, 28));
                sharedLocation = PrinterWizardInput(sharing.parameters, "位置", location, new Rectangle(131, 39, 388, 28));
                sharedComment = PrinterWizardInput(sharing.parameters, "注释", comment, new Rectangle(131, 77, 388, 28));
                // The field panel is usable only while sharing is on. Next then needs a non-blank
                // share name. Example: sharing on with the name cleared disables next, and
                // switching to "don't share" re-enables it.
                EventHandler preset = (_, __) =>
                {
                    sharing.parameters.Enabled = sharePrinter.Checked;
                    next.Enabled = !sharePrinter.Checked || !string.IsNullOrWhiteSpace(sharedName.Text);
                };
                sharedName.TextChanged += preset;
                sharePrinter.CheckedChanged += preset;
                // Called once directly to apply the rule to the starting values.
                preset(body, EventArgs.Empty);
            }
            else
            {
                owner.PrinterWizardHeading(body, $"你已经成功添加 {displayName}");
                TextAt(body, "若要检查打印机是否正常工作，或者要查看打印机的疑难解答信息，请打印一张测试页。", 34, 83);
                // The default-printer checkbox is not offered in "qualemex-devices". In that case
                // the "默认打印机" answer stays at the "否" written at stage 4.
                if (owner.question.environment != "qualemex-devices")
                {
                    var finish = new CompletionOptions();
                    finish.wizard = this;
                    finish.context = formScope;
                    finish.byDefault = new CheckBox { AccessibleName = "设为默认打印机", Text = "设置为默认打印机", AutoSize = true, Location = new Point(34, 154) };
                    body.Controls.Add(finish.byDefault);
                    finish.byDefault.CheckedChanged += finish.OnDefaultChanged;
                }
                var testPage = new PracticeMailbox.ClassicMailButton { Text = "打印测试页(P)", AccessibleName = "打印测试页", Bounds = new Rectangle(34, 127, 137, 28) };
                // The test page is owned by the wizard dialog, so any window it opens stays above
                // it.
                testPage.Click += (_, __) => owner.TestPage(formScope.form);
                body.Controls.Add(testPage);
            }
        }
        /// <summary>
        /// Each stage copies its controls into the wizard's fields before advancing. Any early
        /// return leaves the stage unchanged and the page as it is.
        /// </summary>
        public void OnNext(object sender, EventArgs e)
        {
            // Setting DialogResult on the modal dialog closes it and returns OK from ShowDialog.
            if (stage == 5) { formScope.form.DialogResult = DialogResult.OK; return; }
            // Stage 0 advances only when the manual-setup option is chosen.
            if (stage == 0 && !manual) return;
            if (stage == 1)
            {
                creatingPort = createPort.Checked;
                existingPort = ports.Text;
                newPortType = portType.Text;
                // When ReadNewPrinterPort returns false the wizard stays on this stage. When it
                // returns true, host and portName come back through ref. For an existing port, the
                // caption is cut before its first '(', so every caption must contain one. A
                // caption "COM1: (x)" would give "COM1: " with its trailing space.
                if (creatingPort)
                {
                    if (!owner.ReadNewPrinterPort(formScope.form, newPortType, ref host, ref portName)) return;
                    port = portName;
                }
                else port = existingPort.Substring(0, existingPort.IndexOf('('));
            }
            if (stage == 2)
            {
                // This guards against advancing without a model even if next was left enabled.
                if (models.SelectedIndex < 0) return;
                // The display name is replaced only when the model changed or no name exists yet.
                // A name typed at stage 3 survives a trip back here if the same model is kept.
                if (model != models.Text || displayName.Length == 0) displayName = models.Text;
                model = models.Text; maker = makers.Text;
            }
            // Stage 3 enables next only for non-blank text, so after trimming the name is never
            // empty here.
            if (stage == 3) displayName = printerName.Text.Trim();
            if (stage == 4)
            {
                // When sharing is off, name, location and comment are cleared rather than kept
                // from an earlier visit.
                share = sharePrinter.Checked; shareName = share ? sharedName.Text.Trim() : ""; location = share ? sharedLocation.Text.Trim() : ""; comment = share ? sharedComment.Text.Trim() : "";
                // The host is saved only for a new Standard TCP/IP port. The saved driver name
                // differs from the model only for the single entry mapped here.
                if (owner.question.environment == "qualemex-devices")
                    owner.SaveQualemexSettings(new Dictionary<string, string> { { "installMode", ManualPrinterSetup }, { "portAction", creatingPort ? "创建新端口" : "使用现有端口" }, { "existingPort", creatingPort ? "" : existingPort }, { "portType", creatingPort ? newPortType : "" }, { "host", creatingPort && newPortType == "Standard TCP/IP Port" ? host : "" }, { "portName", creatingPort ? portName : "" }, { "maker", maker }, { "driver", model == "TP Output Gateway PS" ? "TP Output Gateway Ps" : model }, { "printerName", displayName }, { "share", share ? "共享这台打印机" : "不共享打印机" }, { "printerShareName", shareName }, { "printerLocation", location }, { "printerComment", comment } });
                // The default-printer answer is reset to "否" each time this stage is passed. That
                // matches the finish page's checkbox, which starts unchecked and overwrites the
                // answer on every toggle.
                owner.Set("printer", "共享打印机", share ? "是" : "否"); owner.Set("printer", "打印机名称", displayName); owner.Set("printer", "打印机端口", port); owner.Set("printer", "打印机型号", model); owner.Set("printer", "默认打印机", "否"); owner.Set("printer", "测试页", "");
            }
            stage++; show();
        }

        /// <summary>
        /// Nothing is saved on the way back. The previous stage is redrawn from its last saved
        /// fields.
        /// </summary>
        public void GoBack() { stage--; show(); }

        /// <summary>
        /// Handler state for one stage-0 radio. isManual marks the manual-setup option, the only
        /// one that enables next.
        /// </summary>
        internal sealed class PrinterLocateOption
        {
            public AddPrinterWizard wizard;
            public FormBorder context;
            public bool isManual;
            public RadioButton option;

            public void OnOptionChanged(object sender, EventArgs e)
            {
                // Unchecking the previous radio also raises CheckedChanged, so only the radio
                // becoming checked updates the wizard.
                if (option.Checked)
                {
                    wizard.manual = isManual;
                    wizard.next.Enabled = wizard.manual;
                }
            }
        }

        /// <summary>
        /// Stage-1 handler state. Toggling either port radio re-runs the same field update.
        /// </summary>
        internal sealed class PortSelection
        {
            public AddPrinterWizard wizard;
            public FormBorder context;
            public RadioButton existing;
            public Label typeLabel;
            public Action portFields;

            public void UpdatePortFields()
            {
                // The existing-port list is editable only while "use existing" is checked. The
                // port type label and box follow the "create new" radio.
                wizard.ports.Enabled = existing.Checked;
                typeLabel.Enabled = wizard.portType.Enabled = wizard.createPort.Checked;
            }

            public void OnExistingChanged(object sender, EventArgs e) { portFields(); }

            public void OnCreateChanged(object sender, EventArgs e) { portFields(); }
        }

        /// <summary>
        /// Stage-2 state that paints the driver page's printer icon into its panel.
        /// </summary>
        internal sealed class DriverSelection
        {
            public AddPrinterWizard wizard;
            public FormBorder context;
            public Panel printerIcon;

            public void OnIconPaint(object sender, PaintEventArgs e)
            {
                DrawQualemexSettingsSymbol(e.Graphics, 41, printerIcon.ClientRectangle);
            }
        }

        /// <summary>
        /// Holds the stage-4 panel of share name, location and comment fields, which the sharing
        /// handler enables and disables as a group.
        /// </summary>
        internal sealed class SharingOptions
        {
            public AddPrinterWizard wizard;
            public FormBorder context;
            public Panel parameters;
        }

        /// <summary>
        /// Finish-page state for the default-printer checkbox, shown only outside the excluded
        /// environment.
        /// </summary>
        internal sealed class CompletionOptions
        {
            public AddPrinterWizard wizard;
            public FormBorder context;
            public CheckBox byDefault;

            public void OnDefaultChanged(object sender, EventArgs e)
            {
                // The answer is written on every toggle, not when the wizard finishes, so it is
                // recorded even if the dialog is then closed without pressing finish.
                wizard.owner.Set("printer", "默认打印机", byDefault.Checked ? "是" : "否");
            }
        }
    }

    /// <summary>
    /// Owner-draw handler for the driver lists. Only the list whose accessible name is "型号" gets a
    /// small printer glyph before each entry.
    /// </summary>
    private sealed class DriverListPainter
    {
        public ListBox list;
        public string accessibleName;

        public void DrawItem(object sender, DrawItemEventArgs e)
        {
            // DrawItem can be raised with index -1, for example for an empty list, and there is
            // then no item to draw.
            if (e.Index < 0) return;
            e.DrawBackground();
            Rectangle textBounds = e.Bounds;
            if (accessibleName == "型号")
            {
                Rectangle printer = new Rectangle(e.Bounds.X + 2, e.Bounds.Y + 3, 13, 10);
                e.Graphics.DrawRectangle(Pens.DarkGoldenrod, printer);
                e.Graphics.DrawLine(Pens.DarkGoldenrod, printer.X + 2, printer.Y + 3, printer.Right - 2, printer.Y + 3);
                e.Graphics.FillRectangle(Brushes.SteelBlue, printer.Right - 3, printer.Bottom - 3, 5, 5);
                // The text shifts right by 18 px to clear the glyph. The outline spans X+2 to
                // X+15, and the blue square ends at printer.Right - 3 + 5 = X+17.
                textBounds.X += 18;
                textBounds.Width -= 18;
            }
            // EndEllipsis truncates long model names with "..." instead of wrapping them within
            // the row.
            TextRenderer.DrawText(e.Graphics, list.GetItemText(list.Items[e.Index]), list.Font, textBounds, e.ForeColor, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            e.DrawFocusRectangle();
        }
    }

    private sealed class PortNameCheck
    {
        public TextBox input;
        public TextBox name;
        public PracticeMailbox.ClassicMailButton ok;

        /// <summary>
        /// OK is enabled only when both text boxes hold non-whitespace text, and each box's change
        /// event re-checks both.
        /// </summary>
        public void UpdateOk(object sender, EventArgs e) { ok.Enabled = !string.IsNullOrWhiteSpace(input.Text) && !string.IsNullOrWhiteSpace(name.Text); }
    }

    /// <summary>
    /// Shared state for the theme page. current is the preset shown in the preview and saved by
    /// SaveTheme, navigate switches the page, and refresh redraws after a change.
    /// </summary>
    private sealed class ThemePage
    {
        public string current;
        public string savedName;
        public Panel preview;
        public WindowsTaskWindow owner;
        public Panel view;
        public Action<string> navigate;
        public Action refresh;
        public QualemexSettingPage desktop;

        public void PaintPreview(object sender, PaintEventArgs e) { PaintThemePreview(e.Graphics, preview.ClientRectangle, current, true); }

        public void OpenBackground() { navigate("背景"); }

        public void OpenColors() { navigate("颜色"); }

        public void ShowSounds() { owner.ShowSystemSettings(view, "声音", refresh, "返回主题"); }

        /// <summary>
        /// refresh runs once ShowDeviceMouseProperties returns, so the page reflects any pointer
        /// change made there.
        /// </summary>
        public void ShowMousePointers() { owner.ShowDeviceMouseProperties("指针"); refresh(); }

        /// <summary>
        /// The dialog is disposed in finally, so it is released even if ShowDialog throws.
        /// </summary>
        public void SaveTheme()
        {
            var dialog = owner.EditorDialog("保存主题", new Size(374, 151));
            try
            {
                TextAt(dialog, "主题名称", 18, 17);
                var entry = new TextBox { AccessibleName = "主题名称", Bounds = new Rectangle(18, 43, 336, 26) };
                dialog.Controls.Add(entry);
                // A blank name does nothing. Otherwise the theme is saved and made active
                // together, and setting OK closes the dialog.
                var ok = AddDialogButtons(dialog, "保存", () =>
                {
                    string themeName = entry.Text.Trim();
                    if (themeName.Length == 0) return;
                    owner.SaveQualemexSettings(new Dictionary<string, string>
                    { { "savedThemeName", themeName }, { "savedThemePreset", current }, { "activeThemeName", themeName }, { "themeSaved", "已执行" } });
                    dialog.DialogResult = DialogResult.OK;
                }, "取消");
                // Save starts disabled and is re-enabled only while the trimmed name is non-empty.
                ok.Enabled = false;
                entry.TextChanged += (_, __) => ok.Enabled = entry.Text.Trim().Length > 0;
                // The page is refreshed only after a successful save, not on cancel.
                if (dialog.ShowDialog(owner) == DialogResult.OK) refresh();
            }
            finally
            {
                if (dialog != null) dialog.Dispose();
            }
        }

        /// <summary>
        /// Enumerable.Single throws unless desktop.fields holds exactly one entry, whose options
        /// are passed to the dialog.
        /// </summary>
        public void ShowDesktopIcons() { owner.ShowDesktopIconsDialog(Enumerable.Single(desktop.fields).options); }
    }

    private sealed class ThemeChoice
    {
        public ThemePage theme;
        public string name;
        public string key;

        /// <summary>
        /// Stores the chosen preset key and its display name as the active theme, then redraws the
        /// page.
        /// </summary>
        public void Apply()
        {
            theme.owner.SaveQualemexSettings(new Dictionary<string, string> { { "theme", key }, { "activeThemeName", name } });
            theme.refresh();
        }
    }

    private sealed class SavedThemeChoice
    {
        public ThemePage theme;
        public string preset;

        public void Apply()
        {
            // Reapplies the saved preset and takes its name from the page's savedName.
            theme.owner.SaveQualemexSettings(new Dictionary<string, string> { { "theme", preset }, { "activeThemeName", theme.savedName } });
            theme.refresh();
        }
    }

    private sealed class ThemeCard
    {
        public WindowsTaskWindow owner;
        public string caption;
        public string preset;
        public int imageCount;
        public Action apply;

        public void Paint(object sender, PaintEventArgs e)
        {
            // The card draws a fixed 135 by 66 preview, its caption clipped to one line with an
            // ellipsis, and then the image count.
            PaintThemePreview(e.Graphics, new Rectangle(8, 8, 135, 66), preset, false);
            TextRenderer.DrawText(e.Graphics, caption, owner.Font, new Rectangle(8, 78, 139, 17), Color.Black, TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            TextRenderer.DrawText(e.Graphics, $"{imageCount} 个图像", owner.Font, new Point(8, 95), Color.DimGray);
        }

        public void OnClick(object sender, EventArgs e) { apply(); }
    }

    /// <summary>
    /// A shared box for the icons dialog, so that handlers built before the form exists can later
    /// reach it as an owner.
    /// </summary>
    private sealed class DesktopIconsDialogScope
    {
        public Form dialog;
    }

    private sealed class DesktopIconState
    {
        public DesktopIconsDialogScope dialogScope;
        public string[] existing;
        public CheckBox[] boxes;
        public ListView icons;
        public int[] defaults;
        public int[] chosen;

        /// <summary>
        /// Boxes fill a two-column grid. For i = 3 the box goes to x = 12 + 1 * 190 = 202 and y =
        /// 21 + 1 * 28 = 49. A box starts checked when its name exactly matches an entry in
        /// existing.
        /// </summary>
        public CheckBox CreateBox(string name, int i) => new CheckBox { Text = name, AccessibleName = name, Checked = existing.Contains(name), Bounds = new Rectangle(12 + i % 2 * 190, 21 + i / 2 * 28, 177, 24) };

        /// <summary>
        /// This reads the first selected row, so it relies on a selection existing. UpdateButtons
        /// disables the restore button when none is selected. The row's image and chosen[i] are
        /// both reset so they stay equal.
        /// </summary>
        public void RestoreDefault(object sender, EventArgs e) { int i = icons.SelectedIndices[0]; icons.Items[i].ImageIndex = chosen[i] = defaults[i]; }
    }

    private sealed class DesktopIconPicker
    {
        public DesktopIconState iconState;
        public DesktopIconsDialogScope dialogScope;
        public ImageList images;
        public WindowsTaskWindow owner;

        public void ChangeIcon(object sender, EventArgs e)
        {
            // The row index is captured before the picker opens, and the OK handler writes back to
            // that row.
            var i = iconState.icons.SelectedIndices[0]; var picker = owner.EditorDialog("更改图标", new Size(340, 190));
            try
            {
                var choices = new ListView { AccessibleName = "图标选项", View = View.LargeIcon, MultiSelect = false, LargeImageList = images, Bounds = new Rectangle(12, 12, 316, 112) };
                // Items are added in glyph order with image index equal to position, so an item's
                // index is also its icon index. Labels count from 1.
                foreach (var glyph in Enumerable.Range(0, DesktopIconGlyphs.Length))
                    choices.Items.Add(new ListViewItem($"图标 {glyph + 1}", glyph));
                // The current icon is preselected, so chosen[i] must be a valid glyph index.
                picker.Controls.Add(choices); choices.Items[iconState.chosen[i]].Selected = true;
                // OK with nothing selected is ignored. Otherwise the row's image and chosen[i] are
                // updated together before the picker closes.
                AddDialogButtons(picker, "确定", () => { if (choices.SelectedIndices.Count == 0) return;
                    iconState.icons.Items[i].ImageIndex = iconState.chosen[i] = choices.SelectedIndices[0]; picker.DialogResult = DialogResult.OK; }, "取消");
                // The picker is owned by the icons dialog held in the shared scope.
                picker.ShowDialog(dialogScope.dialog);
            }
            finally
            {
                if (picker != null) picker.Dispose();
            }
        }
    }

    private sealed class DesktopIconsSettings
    {
        public DesktopIconPicker picker;
        public DesktopIconState iconState;
        public DesktopIconsDialogScope dialogScope;
        public PracticeMailbox.ClassicMailButton change;
        public PracticeMailbox.ClassicMailButton restore;
        public CheckBox allow;

        /// <summary>
        /// Change and restore both act on the selected row, so both are enabled only while a row is
        /// selected.
        /// </summary>
        public void UpdateButtons(object sender, EventArgs e) { change.Enabled = restore.Enabled = iconState.icons.SelectedIndices.Count > 0; }

        public bool Save()
        {
            // Checked box captions are joined with "|". With only "A" and "C" checked the value is
            // "A|C", and with none checked it is empty.
            var values = new Dictionary<string, string> { { "desktop", string.Join("|", iconState.boxes.Where(box => box.Checked).Select(box => box.Text)) }, { "themeCanChangeIcons", allow.Checked ? "开" : "关" } };
            // Each icon row gets its own key, "desktopIcon0", "desktopIcon1" and so on, holding
            // its chosen glyph index.
            for (int i = 0; i < iconState.chosen.Length; i++) values["desktopIcon" + i] = iconState.chosen[i].ToString();
            picker.owner.SaveQualemexSettings(values);
            return true;
        }
    }

    private sealed class IconBitmapCleanup
    {
        public DesktopIconsSettings settings;
        public DesktopIconPicker picker;
        public DesktopIconState iconState;
        public DesktopIconsDialogScope dialogScope;
        public Bitmap bmp;

        /// <summary>
        /// Releases the bitmap when the object this handler is attached to is disposed.
        /// </summary>
        public void OnDisposed(object sender, EventArgs e) { bmp.Dispose(); }
    }

    /// <summary>
    /// Bundles the window, the question and one JSON serializer so that preference handlers can
    /// share them.
    /// </summary>
    private sealed class PreferencesContext
    {
        public WindowsTaskWindow owner;
        public Question question;
        public JavaScriptSerializer json;
    }

    private sealed partial class PreferencesSaver
    {
        public PreferencesContext context;
        public string preferences;
    }
}
