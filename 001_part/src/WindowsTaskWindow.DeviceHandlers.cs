/*
 * Nested handler classes for WindowsTaskWindow's device settings screens: a Bluetooth device list,
 * a mouse properties dialog, printer pages and the add-printer wizard. Each class holds references
 * to its controls and usually to the owning window, and its methods are attached as Paint, Click,
 * change or callback delegates. User choices flow from the controls into owner.SaveDeviceSetting
 * or owner.Set, with booleans stored as "开" or "关". The list and printer pages do not update in
 * place: a row toggle or a default change calls back into a render or refresh delegate that
 * rebuilds the page. Every field must be assigned before its handler can fire, because only
 * BluetoothPage.OpenSound checks a field for null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

internal sealed partial class WindowsTaskWindow : Form
{
    private sealed partial class SideRowMarker
    {
        public Button row;
        public SettingsNavigator navigator;

        public void PaintTab(object sender, PaintEventArgs e)
        {
            // Any row whose background matches the side panel counts as unselected and gets no
            // marker; any other colour gets a 4 by 22 bar at the left edge, starting 12 px down.
            if (row.BackColor == navigator.side.BackColor) return;
            using (SolidBrush brush = new SolidBrush(WindowsBlue)) e.Graphics.FillRectangle(brush, 0, 12, 4, 22);
        }
    }

    private sealed class AddButtonPainter
    {
        public Button add;
        public string text;

        public void Paint(object sender, PaintEventArgs e)
        {
            // This is a 40 px grey square at (10,10) with a plus centred at (30,30). Each arm
            // spans 22 to 38, so it reaches 8 px from the centre and stays inside the square. The
            // caption starts at x 64, to the right of the square.
            Rectangle box = new Rectangle(10, 10, 40, 40);
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(204, 204, 204))) e.Graphics.FillRectangle(brush, box);
            using (Pen pen = new Pen(Color.FromArgb(68, 68, 68)))
            {
                e.Graphics.DrawLine(pen, 22, 30, 38, 30);
                e.Graphics.DrawLine(pen, 30, 22, 30, 38);
            }
            TextRenderer.DrawText(e.Graphics, text, add.Font, new Point(64, 14), Color.Black, TextFormatFlags.NoPadding);
        }
    }

    private sealed class BluetoothPage
    {
        /// <summary>
        /// headings and devices are parallel: devices[group] holds the names listed under
        /// headings[group], so devices needs at least headings.Length entries.
        /// </summary>
        public string[] headings;
        public string[][] devices;
        public Panel list;
        /// <summary>
        /// This is the name of the one expanded row, or null when every row is collapsed.
        /// </summary>
        public string expanded;
        public Action render;
        public WindowsTaskWindow owner;
        public Panel page;
        public Action printer;
        public Action sound;

        public void Render()
        {
            // The list is cleared and rebuilt from scratch on every call, with y tracking the next
            // free vertical position. For example, one heading with two devices where the second
            // is expanded: the heading adds 28 (y 28), the first row adds 60 (y 88), the expanded
            // row adds 120 (y 208), and the group gap adds 35, so list.Height ends at 243.
            Clear(list); int y = 0;
            for (int group = 0; group < headings.Length; group++)
            {
                Label label = TextAt(list, headings[group], -4, y);
                label.Font = new Font(owner.Font.FontFamily, 14F); y += 28;
                foreach (string device in devices[group])
                {
                    DeviceRow item = new DeviceRow { parent = this, device = device };
                    // Rows are matched by name, so every row sharing the expanded name opens
                    // together.
                    item.opened = item.device == expanded;
                    // The symbol index is 47 plus the group index, so group 0 uses 47 and group 1
                    // uses 48.
                    item.icon = 47 + group;
                    item.row = ButtonAt(list, "", new Rectangle(0, y, 380, item.opened ? 120 : 60), item.opened ? Color.FromArgb(240, 240, 240) : Color.White, Color.Black, item.Toggle);
                    item.row.AccessibleName = item.device;
                    item.row.FlatAppearance.MouseOverBackColor = Color.FromArgb(229, 229, 229);
                    item.row.Paint += item.Paint;
                    if (item.opened)
                    {
                        // The remove button sits 77 px into the 120 px expanded row. BringToFront
                        // keeps the row button, which was added first and overlaps it, from
                        // covering it.
                        Button remove = owner.DisplayButton(list, "删除设备", 284, y + 77, delegate { }); remove.Width = 84; remove.BringToFront();
                    }
                    y += item.row.Height;
                }
                y += 35;
            }
            list.Height = y;
            // The metered toggle and its note are moved to 90 px below the rebuilt list, with the
            // note 35 px lower. Whenever the toggle exists, the note must exist too, because it is
            // read with [0].
            int below = list.Top + y + 90;
            Control metered = page.Controls.Find("bluetooth-metered", false).FirstOrDefault();
            if (metered != null)
            {
                metered.Top = below;
                page.Controls.Find("bluetooth-metered-note", false)[0].Top = below + 35;
            }
            // AutoScrollPosition.Y is zero or negative, so subtracting it turns the client-space
            // 'below' into a content-space height. For example, with the page scrolled 200 down
            // and below at 500, the minimum height becomes 800.
            page.AutoScrollMinSize = new Size(0, below - page.AutoScrollPosition.Y + 100);
        }

        public void OpenPrinters(object sender, LinkLabelLinkClickedEventArgs e)
        {
            printer();
        }

        public void OpenSound(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Without a sound callback, the sound settings are opened in page.Parent, which must
            // be a Panel or the cast throws.
            if (sound != null) sound(); else owner.ShowSystemSettings((Panel)page.Parent, "声音", null, "返回锁屏界面");
        }

        internal sealed class DeviceRow
        {
            public BluetoothPage parent;
            public string device;
            public bool opened;
            public int icon;
            public Button row;

            public void Toggle()
            {
                // Clicking the open row collapses it, and clicking any other row makes it the only
                // open one. render then rebuilds every row, so this DeviceRow instance is
                // discarded.
                parent.expanded = opened ? null : device;
                parent.render();
            }

            public void Paint(object sender, PaintEventArgs e)
            {
                DrawQualemexSettingsSymbol(e.Graphics, icon, new Rectangle(14, 10, 34, 34));
                TextRenderer.DrawText(e.Graphics, device, row.Font, new Point(60, 10), Color.Black, TextFormatFlags.NoPadding);
            }
        }
    }

    private sealed class DeviceWheelSettings
    {
        public ComboBox wheel;
        public DisplayStrengthSlider lines;
        public Label number;
        public WindowsTaskWindow owner;

        public void LinesChanged(object sender, EventArgs e)
        {
            // The label mirrors the slider, and "lines" is saved on every value change, not only
            // on dialog confirmation.
            number.Text = lines.Value.ToString();
            owner.SaveDeviceSetting("lines", number.Text);
        }

        public void WheelChanged(object sender, EventArgs e)
        {
            // The lines slider is usable only while the first wheel option is selected.
            lines.Enabled = wheel.SelectedIndex == 0;
        }
    }

    private sealed class HomeIcon
    {
        public Panel home;
        public WindowsTaskWindow owner;

        public void Paint(object sender, PaintEventArgs e)
        {
            // Symbol 39 is scaled to fill the whole home panel.
            DrawQualemexSettingsSymbol(e.Graphics, 39, home.ClientRectangle);
        }
    }

    private sealed class PrinterOptions
    {
        public TabPage tab;
        public GroupBox bar;
        public RadioButton[] positions;
        public CheckBox[] checks;
        public WindowsTaskWindow owner;

        public RadioButton AddPosition(string caption, int i)
        {
            // Radio buttons are stacked 35 px apart inside the group box from y 25, so i = 2 lands
            // at y 95.
            RadioButton radioButton = new RadioButton
            {
                Text = caption,
                AutoSize = true,
                Location = new Point(17, 25 + i * 35)
            };
            bar.Controls.Add(radioButton);
            return radioButton;
        }

        public CheckBox AddCheck(string label, int i)
        {
            // Check boxes are stacked 36 px apart on the tab from y 145. A box starts checked only
            // when its stored value under its label is "开"; a missing value defaults to "关".
            CheckBox checkBox = new CheckBox
            {
                Text = label,
                AccessibleName = label,
                Bounds = new Rectangle(12, 145 + i * 36, 430, 28),
                Checked = owner.Setting("printer", label, "关") == "开"
            };
            tab.Controls.Add(checkBox);
            return checkBox;
        }

        public bool Save()
        {
            // Each check box is stored under its own Text, the same key AddCheck reads it back by.
            foreach (CheckBox checkBox in checks)
            {
                owner.Set("printer", checkBox.Text, checkBox.Checked ? "开" : "关");
            }
            // If no position is checked, the stored language bar position is left unchanged.
            RadioButton position = positions.FirstOrDefault(r => r.Checked);
            if (position != null)
            {
                owner.Set("printer", "语言栏位置", position.Text);
            }
            // Save always reports success, so a DialogButtons wrapping it will close on OK.
            return true;
        }
    }

    private sealed class MouseDialogScope
    {
        public Form dialog;
    }

    private sealed class MouseProperties
    {
        public MouseDialogScope dialogScope;
        public CheckBox primary;
        public TrackBar doubleClick;
        public CheckBox clickLock;
        /// <summary>
        /// The delay is kept here, not in a control. EditClickLock updates it, and Apply writes it
        /// out.
        /// </summary>
        public int clickLockDelay;
        public PracticeMailbox.ClassicMailButton lockSettings;
        public TrackBar pointerSpeed;
        public CheckBox precision;
        public CheckBox snapTo;
        public CheckBox trail;
        public TrackBar trailLength;
        public CheckBox typing;
        public CheckBox pointerLocation;
        public Action<Dictionary<string, string>> readPointers;
        public Action saveWheel;
        public WindowsTaskWindow owner;

        public void UpdateLockSettings(object sender, EventArgs e)
        {
            lockSettings.Enabled = clickLock.Checked;
        }

        public void EditClickLock(object sender, EventArgs e)
        {
            // The dialog is passed to the editor so the edit opens over it.
            clickLockDelay = owner.EditMouseClickLockDelay(dialogScope.dialog, clickLockDelay);
        }

        public void UpdateTrailLength(object sender, EventArgs e)
        {
            trailLength.Enabled = trail.Checked;
        }

        public bool Apply()
        {
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { "mouseDoubleClickSpeed", doubleClick.Value.ToString() },
                { "mouseClickLock", clickLock.Checked ? "开" : "关" },
                { "mouseClickLockDelay", clickLockDelay.ToString() },
                { "mousePointerPrecision", precision.Checked ? "开" : "关" },
                { "mousePointerTrailLength", trailLength.Value.ToString() },
                { "pointerLocation", pointerLocation.Checked ? "开" : "关" }
            };
            // readPointers adds its own entries to the same dictionary before everything is saved
            // in one call.
            readPointers(values);
            // If the combined save fails, no device setting below is written, and returning false
            // keeps the dialog open when used through DialogButtons.OnOk.
            if (!owner.SaveMousePropertyPreferences(dialogScope.dialog, values)) return false;
            // A checked primary box stores "右" and an unchecked one stores "左".
            owner.SaveDeviceSetting("primary", primary.Checked ? "右" : "左");
            owner.SaveDeviceSetting("pointerSpeed", pointerSpeed.Value.ToString());
            owner.SaveDeviceSetting("snapTo", snapTo.Checked ? "开" : "关");
            owner.SaveDeviceSetting("trail", trail.Checked ? "开" : "关");
            owner.SaveDeviceSetting("typingHide", typing.Checked ? "开" : "关");
            saveWheel();
            return true;
        }
    }

    private sealed class MousePicture
    {
        public Panel picture;
        public int symbol;
        public CheckBox primary;

        public void Paint(object sender, PaintEventArgs e)
        {
            // The graphics state is saved and restored so the mirror transform does not leak into
            // later painting on the same Graphics.
            GraphicsState state = e.Graphics.Save();
            if (primary.Checked)
            {
                // Translating by the width and then scaling x by -1 maps x to Width minus x. With
                // Width 100, a point at x 10 is drawn at x 90, which flips the picture
                // horizontally while the box is checked.
                e.Graphics.TranslateTransform(picture.Width, 0f);
                e.Graphics.ScaleTransform(-1f, 1f);
            }
            DrawQualemexSettingsSymbol(e.Graphics, symbol, picture.ClientRectangle);
            e.Graphics.Restore(state);
        }

        public void Redraw(object sender, EventArgs e)
        {
            picture.Invalidate();
        }
    }

    private sealed class DialogButtons
    {
        public Form dialog;
        public Func<bool> apply;

        public void OnOk(object sender, EventArgs e)
        {
            // OK closes only when apply succeeds. OnApply ignores the result and always leaves the
            // dialog open.
            if (apply()) dialog.Close();
        }

        public void OnApply(object sender, EventArgs e)
        {
            apply();
        }
    }

    private sealed class ChoiceSetting
    {
        public QualemexDateComboBox choice;
        public WindowsTaskWindow owner;
        public string key;

        public void Save(object sender, EventArgs e)
        {
            // A null or non-string selection is saved as an empty string.
            owner.SaveDeviceSetting(key, choice.SelectedItem as string ?? "");
        }
    }

    private sealed class CheckSetting
    {
        public CheckBox box;
        public WindowsTaskWindow owner;
        public string key;

        public void Save(object sender, EventArgs e)
        {
            owner.SaveDeviceSetting(key, box.Checked ? "开" : "关");
        }
    }

    private sealed class CheckBoxPainter
    {
        public CheckBox box;

        public void Paint(object sender, PaintEventArgs e)
        {
            // The whole control is painted by hand, starting from a white background.
            e.Graphics.Clear(Color.White);
            // The 20 px box is vertically centred. For a height of 28, it starts at y 4.
            Rectangle mark = new Rectangle(0, (box.Height - 20) / 2, 20, 20);
            using (Pen pen = new Pen(Color.FromArgb(32, 32, 32), 2f))
            {
                // The 2 px pen is inset by 1 on each side so the stroke stays inside the 20 px
                // square.
                e.Graphics.DrawRectangle(pen, mark.X + 1, mark.Y + 1, mark.Width - 2, mark.Height - 2);
            }
            if (box.Checked)
            {
                TextRenderer.DrawText(e.Graphics, "✓", box.Font, mark, Color.Black, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
            // The caption starts at x 29, leaving 9 px after the box, and uses the rest of the
            // width.
            TextRenderer.DrawText(e.Graphics, box.Text, box.Font, new Rectangle(29, 0, box.Width - 29, box.Height), Color.Black, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            if (box.Focused)
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, box.ClientRectangle);
            }
        }
    }

    private sealed class ToggleSetting
    {
        public NetworkToggle toggle;
        public WindowsTaskWindow owner;
        public string key;

        public void Save(object sender, EventArgs e)
        {
            owner.SaveDeviceSetting(key, toggle.Checked ? "开" : "关");
            // Invalidate repaints the toggle so it shows the new Checked state.
            toggle.Invalidate();
        }
    }

    private sealed class SideLinks
    {
        public Panel right;
        public WindowsTaskWindow owner;

        public LinkLabel AddLink(string link, int i)
        {
            // Links are stacked 38 px apart from y 109, so i = 1 lands at y 147.
            return owner.QualemexSideLink(right, link, 109 + i * 38, 0);
        }
    }

    private sealed class PrinterWizardLauncher
    {
        public WindowsTaskWindow owner;
        public Action refresh;

        public void Open()
        {
            // refresh is handed to the wizard so the caller's printer list can be rebuilt.
            owner.PrinterWizard(refresh);
        }
    }

    private sealed class PrinterEntry
    {
        public Button button;
        public WindowsTaskWindow owner;
        public Panel panel;
        public string name;
        public Action refresh;

        public void Open()
        {
            // Subpage is called first, then the status text and the manage action are added to the
            // same panel.
            owner.Subpage(panel, name, refresh);
            // The default flag is read under "printer" without the printer name, so every entry
            // shows the same default status.
            TextAt(panel, owner.Setting("printer", "默认打印机", "否") == "是" ? "打印机状态：默认，就绪" : "打印机状态：就绪", 24, 110);
            ActionAt(panel, "管理", 24, 150, Manage);
        }

        public void PaintIcon(object sender, PaintEventArgs e)
        {
            // The font is created and disposed on each paint. The glyph is centred in a 34 px
            // column starting at x 12.
            using (Font symbolFont = new Font("Segoe MDL2 Assets", 17f))
            {
                TextRenderer.DrawText(e.Graphics, "\uE749", symbolFont, new Rectangle(12, 0, 34, button.Height), Color.Black, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }

        public void Manage()
        {
            owner.Subpage(panel, "管理设备", refresh);
            TextAt(panel, name, 24, 113);
            if (owner.Setting("printer", "默认打印机", "否") == "是") TextAt(panel, "默认打印机", 24, 292);
            if (owner.Setting("printer", "共享打印机", "否") == "是") TextAt(panel, "已共享：" + name, 24, 325);
            owner.Link(panel, "打印首选项", 153, Preferences);
            // The printer named HandoutPrinter gets only the preferences link.
            if (name != HandoutPrinter)
            {
                owner.Link(panel, "设为默认打印机", 203, SetDefault);
                owner.Link(panel, "打印测试页", 247, PrintTestPage);
            }
        }

        public void Preferences()
        {
            owner.PrinterPreferences(name);
        }

        public void SetDefault()
        {
            // The shared default flag is written, and then refresh rebuilds the page so the new
            // status is shown.
            owner.Set("printer", "默认打印机", "是");
            refresh();
        }

        private void PrintTestPage()
        {
            owner.TestPage(owner);
        }
    }

    private sealed class FormBorder
    {
        public Form form;

        public void Paint(object sender, PaintEventArgs e)
        {
            // This draws a one-pixel solid grey border along the form's client rectangle.
            ControlPaint.DrawBorder(e.Graphics, form.ClientRectangle, Color.FromArgb(201, 201, 201), ButtonBorderStyle.Solid);
        }
    }

    private sealed partial class AddPrinterWizard
    {
        public FormBorder formScope;
        public Panel body;
        public Panel icon;
        public int stage;
        public string port;
        public string existingPort;
        public string newPortType;
        public string host;
        public string portName;
        public string model;
        public string maker;
        public string displayName;
        public string shareName;
        public string location;
        public string comment;
        public bool share;
        public bool manual;
        public bool creatingPort;
        public TextBox printerName;
        public TextBox sharedName;
        public TextBox sharedLocation;
        public TextBox sharedComment;
        public RadioButton sharePrinter;
        public RadioButton createPort;
        public ComboBox ports;
        public ComboBox portType;
        public ListBox makers;
        public ListBox models;
        public Button next;
        public Button back;
        public Action show;
        public WindowsTaskWindow owner;

        public void PaintIcon(object sender, PaintEventArgs e)
        {
            // Symbol 41 is scaled to fill the wizard's icon panel.
            DrawQualemexSettingsSymbol(e.Graphics, 41, icon.ClientRectangle);
        }
    }
}
