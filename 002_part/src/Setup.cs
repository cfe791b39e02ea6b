/*
 * Installs a desktop client from resources embedded in this executable. After an optional
 * confirmation, it creates a unique temporary folder and installs the WebView2 runtime only if the
 * registry shows none. It then extracts the client archive and a PowerShell script, and runs the
 * script with the archive path. Next it derives the install folder from the archive's SHA-256 and
 * starts the client found there. The exit code is 0 on success or cancel and 1 on any failure, and
 * the temporary folder is removed in every case.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;

internal static class Setup
{
    const string Title = "技考云安装程序";

    [STAThread]
    static int Main(string[] args)
    {
        // The flag is matched case-insensitively and hides the confirmation, the error box and the
        // final launch of the client.
        var quiet = args.Contains("--quiet", StringComparer.OrdinalIgnoreCase);
        Application.EnableVisualStyles();
        if (!quiet && MessageBox.Show(
            "安装客户端及所需运行库，并创建桌面快捷方式。练习卷在登录后下载。",
            Title, MessageBoxButtons.OKCancel, MessageBoxIcon.Information) != DialogResult.OK)
            return 0;

        // The "N" format gives 32 hex digits with no dashes, so separate runs never share or clean
        // up each other's folder.
        var directory = Path.Combine(Path.GetTempPath(), "Practice2027Setup-" + Guid.NewGuid().ToString("N"));
        try
        {
            Directory.CreateDirectory(directory);
            EnsureWebViewRuntime(directory);
            var archive = Extract("client.zip", directory);
            var updater = Extract("update.ps1", directory);
            var windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            var powershell = Path.Combine(windows, @"System32\WindowsPowerShell\v1.0\powershell.exe");
            var start = new ProcessStartInfo
            {
                FileName = powershell,
                Arguments = "-NoProfile -NonInteractive -ExecutionPolicy Bypass -File \"" + updater + "\" -Archive \"" + archive + "\"",
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                // A non-zero script exit becomes an exception whose message the catch block shows
                // to the user.
                if (process.ExitCode != 0)
                    throw new IOException("安装未完成，请检查磁盘空间及用户目录权限后重试。");
            }
            string installationId;
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(archive))
                installationId = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").Substring(0, 12).ToLowerInvariant();
            var clientDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Programs", "Practice2027", installationId);
            var exePath = Path.Combine(clientDirectory, "技能高考客户端.exe");
            // The launch only happens once this check confirms the script placed the executable in
            // that folder.
            if (!File.Exists(exePath)) throw new IOException("未找到安装后的客户端。");
            if (!quiet) Process.Start(new ProcessStartInfo(exePath) { WorkingDirectory = clientDirectory, UseShellExecute = true });
            return 0;
        }
        catch (Exception ex)
        {
            if (!quiet) MessageBox.Show(ex.Message, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
        finally
        {
            // Cleanup errors are swallowed so they cannot replace the result already being
            // returned.
            try { if (Directory.Exists(directory)) Directory.Delete(directory, true); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }

    static bool HasWebViewRuntime()
    {
        var registryHives = new[]
        {
            Microsoft.Win32.RegistryHive.LocalMachine,
            Microsoft.Win32.RegistryHive.CurrentUser
        };
        foreach (var registryHive in registryHives)
        {
            using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(
                registryHive, Microsoft.Win32.RegistryView.Registry32))
            using (var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"))
            {
                Version version;
                if (key != null && Version.TryParse(key.GetValue("pv") as string, out version)
                    && version > new Version(0, 0, 0, 0)) return true;
            }
        }
        return false;
    }

    static void EnsureWebViewRuntime(string directory)
    {
        if (HasWebViewRuntime()) return;
        var installer = Extract("webview2.exe", directory);
        using (var process = Process.Start(new ProcessStartInfo(installer, "/silent /install")
            { UseShellExecute = false, CreateNoWindow = true }))
        {
            process.WaitForExit();
            // The installer's exit code is ignored; success is judged by reading the registry
            // again.
            if (!HasWebViewRuntime())
                throw new IOException("WebView2 运行环境未安装成功。请连接网络后重新运行安装包。");
        }
    }

    static string Extract(string resource, string directory)
    {
        var output = Path.Combine(directory, resource);
        using (var input = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
        {
            // A null stream means no resource with this exact name is embedded.
            if (input == null) throw new InvalidDataException("安装包不完整。");
            using (var fileOutput = File.Create(output)) input.CopyTo(fileOutput);
        }
        return output;
    }
}
