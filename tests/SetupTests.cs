/*
 * Runs the built Setup.exe under mono in a throwaway HOME prepared by a shell stub. One test
 * checks that a quiet install copies the client byte for byte. The other checks that a copy
 * lacking the client.zip resource exits with 1 and installs nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xunit;

public sealed class SetupTests {
    /// <summary>
    /// The folder the test assembly runs from, where Setup.exe and the client executable are
    /// expected.
    /// </summary>
    static readonly string Built = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// CallerFilePath fills in this source file's compile-time path, which is used to find the
    /// stubs folder beside tests.
    /// </summary>
    static string Source([CallerFilePath] string path = null) { return path; }

    /// <summary>Runs setup --quiet under a fresh HOME whose registry and working folder stubs/setup-host.sh prepared.</summary>
    static int RunSetup(string setup, string home) {
        string work = Path.Combine(home, "work"), machine = Path.Combine(home, "machine");
        // The stub prepares the work folder and must exit with 0 before setup runs there.
        var prepare = new ProcessStartInfo("sh", "\"" + Path.Combine(Path.GetDirectoryName(Source()), "..", "stubs", "setup-host.sh") + "\" \"" + work + "\"") { UseShellExecute = false };
        var run = new ProcessStartInfo("mono", "\"" + setup + "\" --quiet") { UseShellExecute = false, WorkingDirectory = work };
        foreach (var start in new[] { prepare, run }) {
            // Both processes see the same HOME, registry folder and data folder, so installed
            // files land under home/share.
            start.EnvironmentVariables["HOME"] = home; start.EnvironmentVariables["MONO_REGISTRY_PATH"] = machine;
            start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(home, "share");
            using (var process = Process.Start(start)) { process.WaitForExit(); if (start == prepare) Assert.Equal(0, process.ExitCode); else return process.ExitCode; }
        }
        // Reached only if the loop ends without returning; in practice the run step returns first.
        return -1;
    }

    [Fact]
    public void QuietSetupInstallsTheBuiltClient() {
        string home = Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid().ToString("N"));
        try {
            Assert.Equal(0, RunSetup(Path.Combine(Built, "Setup.exe"), home));
            // Exactly one installed client must exist anywhere under Programs/Practice2027.
            string installed = Directory.GetFiles(Path.Combine(home, "share", "Programs", "Practice2027"), "技能高考客户端.exe", SearchOption.AllDirectories).Single();
            Assert.Equal(File.ReadAllBytes(Path.Combine(Built, "技能高考客户端.exe")), File.ReadAllBytes(installed));
        } finally { Directory.Delete(home, true); }
    }

    [Fact]
    public void PackageMissingTheClientReturnsOne() {
        string home = Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(home);
        try {
            // Renaming the manifest resource in a copy leaves Setup without client.zip.
            string setup = Path.Combine(home, "Setup.exe");
            // ISO-8859-1 maps each byte to one char and back, so the round trip keeps every other
            // byte. The replacement has the same length, so all offsets stay in place.
            Encoding bytes = Encoding.GetEncoding("ISO-8859-1");
            File.WriteAllBytes(setup, bytes.GetBytes(bytes.GetString(File.ReadAllBytes(Path.Combine(Built, "Setup.exe"))).Replace("client.zip\0", "client.zap\0")));
            Assert.Equal(1, RunSetup(setup, home));
            // A failed install must not create the Programs folder.
            Assert.False(Directory.Exists(Path.Combine(home, "share", "Programs")));
        } finally { Directory.Delete(home, true); }
    }
}
