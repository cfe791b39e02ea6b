/*
 * Drives the network screens. It covers manual Ethernet IP settings, a VPN editor that refuses to
 * save without a host, and a chain of three modal adapter dialogs whose IPv4 boxes fill four
 * steps. Each answer array is compared in step order.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static WindowsTaskRun;

public sealed class WindowsTaskCTests {
    static Question Steps(string environment, params string[] keys) {
        // Key and label are the same string for every step.
        return new Question { type = "settings", environment = environment, steps = keys.Select(key => new Criterion { key = key, label = key }).ToArray() };
    }

    [Fact]
    public void EthernetManualIpIsRecordedInTheStepSlots() {
        string[] answers = Answer(Steps("qualemex-ethernet", "ipMode", "ip", "prefix", "gateway", "dns1"), window => {
            Find<Button>(window, row => row.AccessibleName == "网络").PerformClick();
            // In the editor that opens, ipMode index 1 is recorded as 手动; field-ipv4 has no step
            // of its own.
            Find<Button>(window, edit => edit.AccessibleName == "编辑 IP 设置").PerformClick();
            ((ComboBox)window.Controls.Find("field-ipMode", true).Single()).SelectedIndex = 1;
            ((CheckBox)window.Controls.Find("field-ipv4", true).Single()).Checked = true;
            window.Controls.Find("field-ip", true).Single().Text = "192.168.10.20";
            window.Controls.Find("field-prefix", true).Single().Text = "24";
            window.Controls.Find("field-gateway", true).Single().Text = "192.168.10.1";
            window.Controls.Find("field-dns1", true).Single().Text = "192.168.10.1";
            // Saving writes the five fields into their slots in step order.
            Find<Button>(window, save => save.Text == "保存").PerformClick();
        });
        Assert.Equal(new[] { "手动", "192.168.10.20", "24", "192.168.10.1", "192.168.10.1" }, answers);
    }

    [Fact]
    public void VpnEditorSavesOnlyWhenNameAndHostAreGiven() {
        string[] answers = Answer(Steps("qualemex-network", "vpnName", "vpnHost", "vpnType", "vpnUser"), window => {
            Find<Button>(window, row => row.AccessibleName == "VPN").PerformClick();
            Find<Button>(window, tile => tile.AccessibleName == "添加 VPN 连接").PerformClick();
            ((ComboBox)window.Controls.Find("field-vpnProvider", true).Single()).SelectedIndex = 0;
            window.Controls.Find("field-vpnName", true).Single().Text = " 公司 ";
            ((ComboBox)window.Controls.Find("field-vpnType", true).Single()).SelectedItem = "点对点隧道协议(PPTP)";
            window.Controls.Find("field-vpnUser", true).Single().Text = "zhang";
            // This first save has no host, so the editor stays open and field-vpnHost can still be
            // filled.
            Find<Button>(window, save => save.Text == "保存").PerformClick();
            window.Controls.Find("field-vpnHost", true).Single().Text = "vpn.example.com";
            // The second save succeeds and closes the editor, which removes the host field.
            Find<Button>(window, save => save.Text == "保存").PerformClick();
            Assert.Empty(window.Controls.Find("field-vpnHost", true));
        });
        // The name was typed with surrounding spaces and is saved trimmed.
        Assert.Equal(new[] { "公司", "vpn.example.com", "点对点隧道协议(PPTP)", "zhang" }, answers);
    }

    [Fact]
    public void EndaddressIpv4DialogRecordsTheAddressesInTheStepSlots() {
        string[] typed = { "192.168.1.20", "255.255.255.0", "192.168.1.1", "8.8.8.8" };
        // Here the step labels are the dialog's field labels, and the answers must equal the typed
        // values one for one.
        string[] answers = Answer(Steps("endaddress", "IP 地址", "子网掩码", "默认网关", "首选 DNS"), window => {
            Find<Button>(window, tile => tile.AccessibleName == "网络和 Internet").PerformClick();
            // Each handler is armed before the action that opens its dialog modally. So the three
            // nest: the connections handler arms the adapter handler, which arms the IPv4 one.
            OnDialog("网络连接", connections => {
                OnDialog("以太网 属性", adapter => {
                    OnDialog("Internet 协议版本 4 (TCP/IPv4) 属性", ipv4 => {
                        Find<RadioButton>(ipv4, manual => manual.Text == "使用下面的 IPv4 地址").Checked = true;
                        IPv4AddressBox[] boxes = All(ipv4).OfType<IPv4AddressBox>().ToArray();
                        // The address boxes are filled in the order they occur in the dialog.
                        for (int i = 0; i < typed.Length; i++) boxes[i].Text = typed[i];
                        Find<Button>(ipv4, ok => ok.Text == "确定").PerformClick();
                    });
                    // Protocol row 1 is selected before 属性 opens the IPv4 dialog.
                    Find<ListBox>(adapter, list => list.AccessibleName == "网络协议").SelectedIndex = 1;
                    Find<Button>(adapter, open => open.Text == "属性").PerformClick();
                    adapter.Close();
                });
                // Item 1 of the Ethernet button's context menu opens the adapter properties.
                Find<Button>(connections, ethernet => ethernet.Text == "以太网").ContextMenuStrip.Items[1].PerformClick();
                connections.Close();
            });
            // This click shows 网络连接 and starts the chain of dialogs.
            Find<Button>(window, row => row.AccessibleName == "更改适配器选项").PerformClick();
        });
        Assert.Equal(typed, answers);
    }
}
