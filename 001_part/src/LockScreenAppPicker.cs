/*
 * Shows a row of seven grey 44-pixel buttons that assign apps to lock-screen status positions,
 * starting from a '|'-separated saved string. Clicking or right-clicking a slot rebuilds one
 * shared context menu with "无" plus every app. Choosing an item updates that slot's array entry,
 * accessible name and tooltip, repaints the button, and passes the whole seven-entry array to the
 * callback. Each button paints its own icon from its current entry.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

internal sealed class LockScreenAppPicker : FlowLayoutPanel
{
    /// <summary>
    /// Apps and Symbols are parallel: the glyph for Apps[i] is Symbols[i], so the two arrays must
    /// keep the same length and order.
    /// </summary>
    private static readonly string[] Apps =
    {
        "便签",
        "Microsoft 内容",
        "Xbox 主机小帮手",
        "获取帮助",
        "消息",
        "3D 查看器",
        "邮件",
        "日历",
        "天气",
        "Microsoft Store",
        "Microsoft Solitaire Collection",
        "Keype",
        "闹钟和时钟"
    };

    private static readonly string[] Symbols =
    {
        "\uE70B",
        "\uE719",
        "\uE967",
        "\uE897",
        "\uE8BD",
        "\uE7B8",
        "\uE715",
        "\uE787",
        "\uE706",
        "\uE719",
        "\uE7FC",
        "\uE8BD",
        "\uE823"
    };

    /// <summary>
    /// One entry per button; null or an empty string means the slot is empty.
    /// </summary>
    private readonly string[] slots;

    internal LockScreenAppPicker(string saved, Action<string[]> changed)
    {
        AutoSize = true;
        WrapContents = false;
        slots = saved.Split('|');
        // Resizing truncates or pads with nulls so there are always seven slots; for example
        // "邮件|天气" gives two names followed by five nulls.
        Array.Resize(ref slots, 7);

        ContextMenuStrip menu = new ContextMenuStrip { ShowImageMargin = false, ShowCheckMargin = false };
        ToolTip tip = new ToolTip();
        Disposed += (sender, e) =>
        {
            menu.Dispose();
            tip.Dispose();
        };

        for (int position = 0; position < slots.Length; position++)
        {
            // Each closure needs its own copy, because the for-loop variable is shared and would
            // read 7 by the time a click runs.
            int index = position;
            Button slot = new Button
            {
                Size = new Size(44, 44),
                Margin = new Padding(0, 0, 3, 0),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(163, 163, 163),
                UseVisualStyleBackColor = false,
                AccessibleName = SlotName(index)
            };
            slot.FlatAppearance.BorderSize = 0;
            slot.Paint += (sender, e) => DrawAppIcon(e.Graphics, slot.ClientRectangle, slots[index]);
            tip.SetToolTip(slot, slot.AccessibleName);
            // A right-click opens the same menu, rebuilt for this slot.
            slot.MouseUp += (sender, e) => { if (e.Button == MouseButtons.Right) slot.PerformClick(); };
            slot.Click += (sender, e) =>
            {
                menu.Items.Clear();
                foreach (string app in new[] { "" }.Concat(Apps))
                {
                    string next = app;
                    ToolStripItem item = menu.Items.Add(next == "" ? "无" : next);
                    // An item is enabled if it is "无", the slot's current app, or an app held by
                    // no slot, so each app can occupy at most one slot.
                    item.Enabled = next == "" || slots[index] == next || !slots.Contains(next);
                    item.Click += (itemSender, itemArgs) =>
                    {
                        slots[index] = next;
                        slot.AccessibleName = SlotName(index);
                        tip.SetToolTip(slot, slot.AccessibleName);
                        slot.Invalidate();
                        // Nulls from padding are sent as empty strings, so the callback never
                        // receives a null entry.
                        changed(slots.Select(name => name ?? "").ToArray());
                    };
                }
                menu.Show(slot, new Point(0, slot.Height));
            };
            Controls.Add(slot);
        }
    }

    private string SlotName(int index)
    {
        return "锁屏状态位置 " + (index + 1) + "：" + (string.IsNullOrEmpty(slots[index]) ? "无" : slots[index]);
    }

    private static void DrawAppIcon(Graphics graphics, Rectangle bounds, string app)
    {
        int index = Array.IndexOf(Apps, app);
        // Index 1 is drawn as a 2×2 grid of 11-pixel squares at offsets 10 and 23 instead of a
        // font glyph.
        if (index == 1)
        {
            Color[] colors = { Color.FromArgb(242, 80, 34), Color.FromArgb(127, 186, 0), Color.FromArgb(0, 164, 239), Color.FromArgb(255, 185, 0) };
            for (int square = 0; square < colors.Length; square++)
                using (SolidBrush brush = new SolidBrush(colors[square])) graphics.FillRectangle(brush, 10 + (square % 2) * 13, 10 + (square / 2) * 13, 11, 11);
        }
        else
        {
            using (Font font = new Font("Segoe MDL2 Assets", 17F))
            {
                // An empty or unknown app (index -1) draws a dark grey placeholder glyph, and any
                // listed app draws its Symbols glyph in white.
                TextRenderer.DrawText(graphics, index < 0 ? "\uE710" : Symbols[index], font, bounds, index < 0 ? Color.FromArgb(76, 76, 76) : Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }
        }
    }
}
