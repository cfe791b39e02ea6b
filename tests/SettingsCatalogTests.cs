/*
 * Checks the settings catalog in two ways. Every page of seven environments must build rows that
 * match its fields. The EdgePrivacyWindow must show a step's initial value and write a changed
 * choice to 設置.json.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

public sealed class SettingsCatalogTests {
    [Fact]
    public void ShippedCatalogBuildsEveryPage() {
        foreach (string environment in new[] { "qualemex-wallpaper", "qualemex-system", "qualemex-network", "qualemex-ethernet", "qualemex-edge", "qualemex-region", "qualemex-devices" }) {
            // Two environments get the network flag, and the edge environment gets the last flag.
            bool network = environment == "qualemex-network" || environment == "qualemex-ethernet";
            // Each page is built with a lookup that returns null for every key and no-op
            // callbacks. Only direct children named row-<key> are compared, in field order, so a
            // field key screen needs a row named row-screen.
            foreach (QualemexSettingPage page in QualemexSettings.Pages(environment))
                using (FlowLayoutPanel form = QualemexSettings.ControlsFor(page, 640, key => null, values => { }, () => { }, null, network, false, environment == "qualemex-edge"))
                    Assert.Equal(page.fields.Select(field => "row-" + field.key), form.Controls.Cast<Control>().Select(row => row.Name).Where(name => name.StartsWith("row-")));
        }
    }

    [Fact]
    public void EdgeShowsKeyedStepInitialValueAndRecordsItsChange() {
        // A unique temp folder receives the saved answers and is deleted in finally.
        string folder = Path.Combine(Path.GetTempPath(), "edge-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try {
            Question question = new Question { type = "settings", environment = "qualemex-edge", steps = new[] { new Criterion { key = "tracking", label = "跟踪防护级别", initial = "严格" } } };
            // The answers array holds one empty slot for the single step.
            using (EdgePrivacyWindow window = new EdgePrivacyWindow(question, folder, new[] { "" }, new JavaScriptSerializer())) {
                window.Show();
                window.Controls.Find("edge-nav", true).Cast<Button>().Single(link => link.Text == "隐私、搜索和服务").PerformClick();
                RadioButton[] levels = window.Controls.Find("field-tracking", true).Single().Controls.Cast<RadioButton>().ToArray();
                // Each radio button's Tag is its level; with an empty answer, the step's initial
                // value is the level that starts checked.
                Assert.Equal("严格", levels.Single(level => level.Checked).Tag);
                levels.Single(level => (string)level.Tag == "基本").Checked = true;
            }
            // Once the window is disposed, the file holds the one slot with the newly chosen
            // level.
            Assert.Equal(new[] { "基本" }, new JavaScriptSerializer().Deserialize<string[]>(File.ReadAllText(Path.Combine(folder, "设置.json"))));
        } finally {
            Directory.Delete(folder, true);
        }
    }
}
