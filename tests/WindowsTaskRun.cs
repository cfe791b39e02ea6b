/*
 * Gives the WindowsTask tests three helpers: a depth-first control search, a polling handler for
 * modal dialogs, and a runner. The runner hands each test a live window and reads back the answers
 * the window saved to a temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;

/// <summary>Shared by the WindowsTask tests: opens the window on a settings question, lets the test drive it, and returns 设置.json.</summary>
static class WindowsTaskRun {
    internal static IEnumerable<Control> All(Control root) {
        // Yields each control before its descendants, depth first.
        foreach (Control child in root.Controls) { yield return child; foreach (Control inner in All(child)) yield return inner; }
    }
    /// <summary>
    /// First throws when no control matches, which fails the test at once.
    /// </summary>
    internal static T Find<T>(Control root, Func<T, bool> match) where T : Control { return All(root).OfType<T>().First(match); }
    /// <summary>Runs act on the modal dialog titled title once it is shown.</summary>
    internal static void OnDialog(string title, Action<Form> act) {
        // Polls every 50 ms, because a modal dialog blocks the caller until it closes.
        var timer = new Timer { Interval = 50 };
        timer.Tick += delegate {
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible);
            if (dialog == null) return;
            // Disposing the timer before act stops it firing again inside a modal loop that act
            // starts, which lets handlers nest.
            timer.Dispose(); act(dialog);
        };
        timer.Start();
    }
    internal static string[] Answer(Question question, Action<WindowsTaskWindow> drive) {
        string folder = Path.Combine(Path.GetTempPath(), "wt-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try {
            // The window starts with one null answer per step.
            using (var window = new WindowsTaskWindow(question, folder, new string[question.steps.Length], new JavaScriptSerializer(), new Dictionary<string, string>())) {
                window.Show();
                drive(window);
                window.Close();
            }
            // The file is read only after the window has been closed and disposed.
            return new JavaScriptSerializer().Deserialize<string[]>(File.ReadAllText(Path.Combine(folder, "设置.json")));
        } finally {
            // Removes the folder even when the test fails.
            Directory.Delete(folder, true);
        }
    }
}
