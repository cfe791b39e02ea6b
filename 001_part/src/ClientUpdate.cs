/*
 * Decides at startup whether this client may run by comparing a build marker installed beside the
 * program with a small JSON manifest fetched over HTTPS, then shows an update dialog when the
 * manifest names a newer build. AllowLaunch calls Check, which reads InstalledBuild, posts to the
 * manifest URL, bounds and deserializes the reply into a Release and keeps it only when IsNewer
 * holds. Any missing marker or failed request yields null, so startup continues. Prompt opens the
 * dialog, whose download action hands the download URL to the shell.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal sealed class ClientUpdate : ExamWindow {
    /// <summary>
    /// An environment variable of the same name overrides each default URL.
    /// </summary>
    private static readonly string DownloadUrl = Environment.GetEnvironmentVariable("JNGK_UPDATE_DOWNLOAD_URL") ?? "https://updates.example/jngk/downloads/client.exe";
    private static readonly string ManifestUrl = Environment.GetEnvironmentVariable("JNGK_UPDATE_MANIFEST_URL") ?? "https://updates.example/jngk/downloads/client-update.json";
    /// <summary>
    /// Builds are exactly 14 digits, so ordinal string comparison matches numeric order, e.g.
    /// "00000000000010" sorts after "00000000000009".
    /// </summary>
    private static readonly Regex BuildFormat = new Regex(@"\A[0-9]{14}\z");

    /// <summary>
    /// False unless both builds are present and well formed and the release build is strictly
    /// greater, so an equal or older manifest never prompts.
    /// </summary>
    internal static bool IsNewer(string current, Release release) {
        return current != null && BuildFormat.IsMatch(current) && release != null
            && release.build != null && BuildFormat.IsMatch(release.build)
            && string.CompareOrdinal(release.build, current) > 0;
    }

    internal static bool AllowLaunch() {
        Release release = Check();
        if (release == null) return true;
        // The dialog appears for optional and required releases alike, but a required one blocks
        // launch whatever button the user chooses.
        Prompt(release.required);
        return !release.required;
    }

    internal static void Prompt(bool required) {
        using (var updater = new ClientUpdate(required, delegate {
            Process.Start(new ProcessStartInfo(DownloadUrl) { UseShellExecute = true });
        })) updater.ShowDialog();
    }

    internal sealed class Release {
        public string build { get; set; }
        public bool required { get; set; }
    }

    internal sealed class RequiredException : IOException { }

    /// <summary>
    /// The marker file, trimmed, must be the prefix followed by a valid build, e.g.
    /// "JNGK-CLIENT-BUILD:" plus 14 digits. Anything else, or a read failure, gives null.
    /// </summary>
    internal static string InstalledBuild() {
        string path;
        try {
            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client-build.txt");
            string marker = File.ReadAllText(path).Trim();
            const string Prefix = "JNGK-CLIENT-BUILD:";
            if (!marker.StartsWith(Prefix, StringComparison.Ordinal)) return null;
            string build = marker.Substring(Prefix.Length);
            return BuildFormat.IsMatch(build) ? build : null;
        } catch (IOException) { return null; } catch (UnauthorizedAccessException) { return null; }
    }

    private static Release Check() {
        // Missing or malformed metadata cannot supply a baseline; a network or
        // manifest failure must never prevent an otherwise valid client from starting.
        string current = InstalledBuild();
        if (current == null) return null;
        try {
            // OR-ing adds TLS 1.2 without turning off protocols already enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            var request = (HttpWebRequest)WebRequest.Create(ManifestUrl);
            // The empty POST has a 3-second limit for the response and for stream reads.
            request.Method = "POST"; request.ContentLength = 0; request.Timeout = 3000;
            request.ReadWriteTimeout = 3000;
            // A redirected manifest endpoint is not followed.
            request.AllowAutoRedirect = false;
            request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream())) {
                // Any status other than 200 that arrives as a response ends the check with no
                // release.
                if (response.StatusCode != HttpStatusCode.OK) return null;
                // The manifest is capped at 1024 characters.
                var bounded = new char[1025];
                int count = reader.ReadBlock(bounded, 0, bounded.Length);
                if (count >= bounded.Length) return null;
                // Malformed JSON surfaces as ArgumentException or InvalidOperationException, both
                // caught below as "no update".
                Release release = new JavaScriptSerializer().Deserialize<Release>(new string(bounded, 0, count));
                return IsNewer(current, release) ? release : null;
            }
        } catch (WebException) { return null; } catch (IOException) { return null;
        } catch (UnauthorizedAccessException) { return null; } catch (ArgumentException) { return null;
        } catch (InvalidOperationException) { return null; }
    }

    /// <summary>
    /// The required flag changes the message and the cancel label. Download closes the dialog with
    /// OK only after openDownload returns. A Win32Exception, such as no browser being available,
    /// shows a notice and leaves the dialog open.
    /// </summary>
    internal ClientUpdate(bool required, Action openDownload) {
        Text = "技考云更新";
        ClientSize = new Size(400, 152);
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        BackColor = Surface;
        MaximizeBox = false;
        MinimizeBox = false;
        Caption(this, "发现新版本", 20, 15, 360, 29, 20, Ink);
        Caption(this, required ? "此版本需要更新，安装新版后即可登录。"
            : "可以下载新版，也可以稍后更新。", 20, 52, 360, 28, 15, Ink);
        CancelButton = ActionButton(this, required ? "退出客户端" : "稍后",
            new Rectangle(148, 100, 104, 33), White, 14, delegate { DialogResult = DialogResult.Cancel; }, Ink);
        AcceptButton = ActionButton(this, "下载新版", new Rectangle(264, 100, 116, 33), Navy, 14, delegate {
            try { openDownload(); DialogResult = DialogResult.OK; }
            catch (Win32Exception) { MessageBox.Show(this, "无法打开浏览器。请在官网下载新版。",
                Text, MessageBoxButtons.OK, MessageBoxIcon.Information); }
        });
    }
}
