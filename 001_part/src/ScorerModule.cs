/*
 * Fetches, verifies, caches and runs a signed bundle of Python grading scripts, and locates exam
 * desktop applications through the registry and common install folders. Refresh downloads a
 * candidate bundle, checks it in Verify, compares its version with the cached copy under a named
 * mutex, and rewrites the cache when the download is newer. Grade unpacks the chosen bundle to a
 * temporary folder, or uses the scripts under the exam root for the built-in module, then runs
 * them with the bundled Python runtime. ExamApps tries each registry hive and view in turn and
 * returns the first path that exists on disk, or null.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.Text;
using System.Runtime.InteropServices;
using System.IO.Compression;
using Microsoft.Win32;

/// <summary>
/// Version 0 with a null payload is the built-in module; every verified bundle has version 1 or
/// higher, so any valid download or cache outranks it.
/// </summary>
internal sealed class ScorerModule {
    internal readonly int Version;
    private readonly byte[] payload;
    /// <summary>
    /// The environment variable, when set, overrides the default download address.
    /// </summary>
    private static readonly string Endpoint = Environment.GetEnvironmentVariable("JNGK_SCORER_ENDPOINT") ?? "https://scorer.example/jngk/downloads/scorer-v1.bin";
    private const string Modulus = "teetO0Q/6iBVopg61CvKs7zs0pZn3h7aCcm+zXctq+99B4CFqRBPXWxOfQNj1yiBx0Yk7u4B0IUGLj+KTVO3j3qaqkCcRgBauFwEHpBGEaPTYE6WIqA0Y5aUftSWcS6PMa57gbwnRG0KEP3N8BHMP2jby+eKKR0VywQzTvbWCrCfwdT1YclX8qu22KmL3YlOmtqA1+DPEagTlmbFBu8fYocpzx4tGVHE5yhOWbvn6wuoIRQNth8J0Xo0ykRQpVpeCp7QjRvUIk6uicKlTQ53cJa7BXhOpzJDhdoDyRUJ8govWYk2ioWppR3L/hyFfYFhKPZrdR78L7jVVelgi4rQ8drhILTWFFPtd2k/Lxtvpd5D6z3IP6cWVvUqvVynEat+lTdl2tp4nepzjgCWUQ1+jkfgvyFcvY608durdoL73b3VEcO41vgIj6UOWzkicA03b8Bye7JFPMnFMpHtG8ybSL9ZBzxzSQc8X6skV4iwFGQ9DKoXHQP+SAyE6orsk155";
    /// <summary>
    /// Trailing signature length in bytes; Verify, OpenArchive and the size checks all subtract it
    /// from the end of the bundle.
    /// </summary>
    private const int SignatureSize = 384;
    private const int MaxSize = 1048576;
    private static readonly byte[] Magic = Encoding.ASCII.GetBytes("JNGK-SCORER-V1\n");
    /// <summary>
    /// Exact set of entry names a bundle's zip must contain; Verify rejects both extra and missing
    /// entries.
    /// </summary>
    private static readonly string[] Files = new[] { "判卷.py", "作品评分.py", "program.py", "cprogram.py", "实操判分.py", "万维网页判分.py", "mysql_exam.py" };
    internal static readonly ScorerModule BuiltIn = new ScorerModule(0, null);
    private ScorerModule(int version, byte[] payload) { Version = version; this.payload = payload; }

    /// <summary>
    /// Per-user cache location; the actual work is in the overload that takes a cache path and
    /// download function.
    /// </summary>
    internal static ScorerModule Refresh() {
        string cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Practice2027", "评分模块", "scorer-v1.bin");
        return Refresh(cache, Download);
    }
    internal static byte[] Download() {
        // Adds TLS 1.2 to the enabled protocols without removing any that are already set.
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Endpoint);
        // A redirect is not followed; the 3xx response then fails the status check below.
        request.AllowAutoRedirect = false;
        request.Timeout = request.ReadWriteTimeout = 4000;
        request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        using (Stream stream = response.GetResponseStream()) {
            // ContentLength is -1 when the server sends none, which passes here; ReadBounded still
            // enforces the limit while reading.
            if (response.StatusCode != HttpStatusCode.OK || response.ContentLength > MaxSize)
                throw new InvalidDataException("评分模块下载无效。");
            return ReadBounded(stream);
        }
    }
    internal static ScorerModule Refresh(string cache, Func<byte[]> download) {
        // The download happens before taking the mutex, so a slow network does not hold the lock;
        // failures give null.
        ScorerModule remote = TryRead(download);
        // The named mutex serialises cache reads and writes between processes in the same session.
        using (Mutex mutex = new Mutex(false, @"Local\LorvetorScorerCacheV1"))
        {
            // If the lock is not obtained within 5 seconds, the cache is read unlocked and never
            // replaced. An abandoned mutex still grants ownership, so execution continues.
            try { if (!mutex.WaitOne(5000)) return ReadCache(cache); }
            catch (AbandonedMutexException) { }
            try {
                ScorerModule cached = ReadCache(cache);
                // A missing or invalid cache reads as BuiltIn (version 0), so any verified
                // download replaces it; an equal or older download is discarded.
                if (remote == null || remote.Version <= cached.Version) return cached;
                try {
                    Directory.CreateDirectory(Path.GetDirectoryName(cache));
                    // The bundle is written to a uniquely named sibling file first, so the cache
                    // is swapped in whole rather than rewritten in place.
                    string temporary = cache + "." + Guid.NewGuid().ToString("N");
                    try {
                        File.WriteAllBytes(temporary, remote.payload);
                        // After a successful Replace or Move the temporary file is gone; the
                        // finally only removes it when a step failed.
                        if (File.Exists(cache)) File.Replace(temporary, cache, null);
                        else File.Move(temporary, cache);
                    } finally { if (File.Exists(temporary)) File.Delete(temporary); }
                } catch (IOException) { /* Keep using the verified response if the cache is unavailable. */ }
                catch (UnauthorizedAccessException) { }
                // Cache write failures do not discard an already verified download; it is still
                // returned.
                return remote;
            } finally { mutex.ReleaseMutex(); }
        }
    }
    /// <summary>
    /// Copies in 8 KB chunks and throws as soon as the total would pass 1 MiB, so an oversized
    /// stream is never fully buffered.
    /// </summary>
    private static byte[] ReadBounded(Stream stream) {
        using (MemoryStream memory = new MemoryStream()) {
            byte[] buffer = new byte[8192]; int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) != 0) {
                if (memory.Length + count > MaxSize) throw new InvalidDataException("评分模块超过大小限制。");
                memory.Write(buffer, 0, count);
            }
            return memory.ToArray();
        }
    }
    /// <summary>
    /// Any unreadable or invalid cache file falls back to BuiltIn rather than failing.
    /// </summary>
    private static ScorerModule ReadCache(string cache) {
        return TryRead(delegate {
            using (FileStream file = File.OpenRead(cache)) return ReadBounded(file);
        }) ?? BuiltIn;
    }
    /// <summary>
    /// Turns the listed network, file, format and crypto errors into null; other exception types
    /// still propagate to the caller.
    /// </summary>
    private static ScorerModule TryRead(Func<byte[]> read) {
        try { return Verify(read()); }
        catch (WebException) { } catch (IOException) { } catch (InvalidDataException) { }
        catch (UnauthorizedAccessException) { } catch (CryptographicException) { }
        return null;
    }
    /// <summary>
    /// Expected layout: the ASCII header, ten decimal digits, a newline byte (10), the zip archive,
    /// then a 384-byte signature covering everything before it.
    /// </summary>
    internal static ScorerModule Verify(byte[] bytes) {
        // The length must exceed header, version field and signature combined, so at least one
        // archive byte remains.
        if (bytes == null || bytes.Length <= Magic.Length + 11 + SignatureSize || bytes.Length > MaxSize ||
            !Magic.SequenceEqual(bytes.Take(Magic.Length))) throw new InvalidDataException("评分模块格式无效。");
        // Example: a 2000-byte bundle has its signature in bytes 1616 to 1999, and bytes 0 to 1615
        // are hashed.
        int signedLength = bytes.Length - SignatureSize;
        using (RSACryptoServiceProvider key = new RSACryptoServiceProvider(new CspParameters(24) { }))
        {
            key.PersistKeyInCsp = false;
            // Public exponent 65537 with the embedded modulus; the key exists only in memory.
            key.ImportParameters(new RSAParameters { Modulus = Convert.FromBase64String(Modulus), Exponent = new byte[] { 1, 0, 1 } });
            byte[] signature = new byte[SignatureSize]; Buffer.BlockCopy(bytes, signedLength, signature, 0, SignatureSize);
            // Checks a PKCS#1 v1.5 RSA signature over the SHA-256 hash of the signed span.
            using (SHA256 sha256 = SHA256.Create())
                if (!key.VerifyHash(sha256.ComputeHash(bytes, 0, signedLength), CryptoConfig.MapNameToOID("SHA256"), signature))
                    throw new InvalidDataException("评分模块签名无效。");
        }
        int version;
        // NumberStyles.None allows digits only, so "0000000007" gives version 7, while a sign,
        // space or a value above int.MaxValue fails. Version 0 is reserved for BuiltIn and
        // rejected.
        if (bytes[Magic.Length + 10] != 10 || !int.TryParse(Encoding.ASCII.GetString(
                bytes, Magic.Length, 10), System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture, out version) || version < 1) throw new InvalidDataException("评分模块版本无效。");
        ScorerModule module = new ScorerModule(version, bytes);
        using (ZipArchive archive = module.OpenArchive()) {
            // Count plus sorted ordinal comparison means duplicate names fail, since the required
            // list has none. Uncompressed sizes are capped in total at 1 MiB.
            bool exact = archive.Entries.Count == Files.Length &&
                archive.Entries.Sum(entry => entry.Length) <= MaxSize &&
                archive.Entries.Select(entry => entry.FullName).OrderBy(name => name, StringComparer.Ordinal)
                    .SequenceEqual(Files.OrderBy(name => name, StringComparer.Ordinal));
            if (!exact) throw new InvalidDataException("评分模块文件无效。");
        }
        return module;
    }
    /// <summary>
    /// Read-only view over the zip bytes between the 26-byte header and the trailing signature,
    /// with no copy of the payload.
    /// </summary>
    private ZipArchive OpenArchive() {
        int offset = Magic.Length + 11;
        return new ZipArchive(new MemoryStream(payload, offset, payload.Length - offset - SignatureSize, false), ZipArchiveMode.Read);
    }
    /// <summary>
    /// Throws when a paper demands a newer scorer version than the one loaded.
    /// </summary>
    internal void Require(int version) {
        if (Version < version) throw new IOException("本卷需要评分模块 " + version + "，请联网后重新打开试卷。");
    }
    /// <summary>
    /// Runs the grader against the session folder; the script is expected to write scores.json
    /// there.
    /// </summary>
    internal void Grade(string root, string session) {
        string workspace = null;
        try {
            string source = Path.Combine(root, "判卷.py");
            // Only downloaded or cached modules have a payload; BuiltIn uses the script under the
            // exam root.
            if (payload != null) {
                workspace = Path.Combine(Path.GetTempPath(), "jngk-scorer-" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(workspace);
                // FileMode.CreateNew makes extraction fail instead of overwriting a file that
                // already exists in the fresh workspace.
                using (ZipArchive archive = OpenArchive())
                    foreach (ZipArchiveEntry entry in archive.Entries)
                        using (Stream input = entry.Open(), output = new FileStream(Path.Combine(workspace, entry.FullName), FileMode.CreateNew)) input.CopyTo(output);
                source = Path.Combine(workspace, "判卷.py");
            }
            // Removes the previous result so a stale scores.json cannot be mistaken for output of
            // this run.
            File.Delete(Path.Combine(session, "scores.json"));
            // Python's -I runs isolated from user environment and site settings, and -B stops
            // bytecode files being written.
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(root, "runtime", "python.exe"), "-I -B " + Quote(source) + " " + Quote(session));
            // The script receives the exam root through JNGK_SCORER_DATA, since in the extracted
            // case it does not live under the root.
            info.UseShellExecute = false; info.CreateNoWindow = true; info.EnvironmentVariables["JNGK_SCORER_DATA"] = root;
            using (Process process = Process.Start(info)) {
                // After 45 seconds the process is killed and waited on before the timeout error is
                // raised.
                if (!process.WaitForExit(45000)) { process.Kill(); process.WaitForExit(); throw new IOException("判卷超时，请重新交卷。"); }
                if (process.ExitCode != 0) throw new IOException("判卷组件运行失败，请重试。");
            }
        }
        finally { if (workspace != null && Directory.Exists(workspace)) Directory.Delete(workspace, true); }
    }
    /// <summary>
    /// Quotes one argument for Windows command-line parsing: backslashes are literal unless they
    /// precede a quote.
    /// </summary>
    private static string Quote(string argument) {
        StringBuilder quoted = new StringBuilder("\"");
        int backslashes = 0;
        foreach (char character in argument ?? "") {
            if (character == '\\') { backslashes++; continue; }
            // Backslashes before a quote are doubled and one more escapes the quote, so a\"b
            // becomes a\\\"b.
            quoted.Append('\\', character == '"' ? backslashes * 2 + 1 : backslashes);
            backslashes = 0;
            quoted.Append(character);
        }
        // Trailing backslashes are doubled so the closing quote stays a delimiter: C:\dir\ becomes
        // "C:\dir\\". A null argument gives "".
        return quoted.Append('\\', backslashes * 2).Append('"').ToString();
    }
}

internal static class ExamApps {
    /// <summary>
    /// Lookups run current user 64-bit, current user 32-bit, local machine 64-bit, then local
    /// machine 32-bit, and the first hit wins.
    /// </summary>
    private static readonly RegistryHive[] Hives = {
        RegistryHive.CurrentUser, RegistryHive.LocalMachine };
    private static readonly RegistryView[] Views = {
        RegistryView.Registry64, RegistryView.Registry32 };
    private const string CurrentVersionKey =
        @"SOFTWARE\Microsoft\Windows\CurrentVersion\";
    [DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
    private static extern int AssocQueryString(uint flags, uint value,
        string association, string extra, StringBuilder output,
        ref uint outputLength);

    /// <summary>
    /// Word, Excel and Slides differ only in the executable name passed to Office.
    /// </summary>
    internal static string Word { get { return Office("wps.exe"); } }
    internal static string Excel { get { return Office("et.exe"); } }
    internal static string Slides { get { return Office("wpp.exe"); } }
    /// <summary>
    /// Falls back to a fixed folder under 32-bit Program Files when the registry gives nothing.
    /// </summary>
    internal static string DevCpp {
        get {
            return Installed("Dev-C++", "devcpp.exe") ??
                  Existing(Path.Combine(Environment.GetFolderPath(
                      Environment.SpecialFolder.ProgramFilesX86),
                      "Dev-Cpp", "devcpp.exe"));
        }
    }
    internal static string PyCharm {
        get {
            return Installed("PyCharm", "pycharm64.exe", @"bin\pycharm64.exe");
        }
    }
    /// <summary>
    /// Registered app path first, then the standard install folder under each listed base folder,
    /// in that order.
    /// </summary>
    internal static string Edge {
        get {
            return AppPath("msedge.exe") ??
                new[] { Environment.SpecialFolder.ProgramFilesX86,
                        Environment.SpecialFolder.ProgramFiles,
                        Environment.SpecialFolder.LocalApplicationData }
                    .Select(folder => Path.Combine(
                        Environment.GetFolderPath(folder), "Microsoft", "Edge",
                        "Application", "msedge.exe")).FirstOrDefault(File.Exists);
        }
    }
    internal static string Navicat {
        get {
            return Installed("PremiumSoft Navicat", "navicat.exe") ??
                Installed("Navicat", "navicat.exe");
        }
    }
    /// <summary>
    /// After the registry search, falls back to the program the shell associates with .psd files.
    /// </summary>
    internal static string Photoshop {
        get {
            string installed = Installed("Adobe Photoshop", "Photoshop.exe");
            if (installed != null) return installed;
            // The buffer capacity is passed in as the output length, and the call updates it.
            StringBuilder program = new StringBuilder(32768);
            uint length = (uint)program.Capacity;
            int result;
            try { result = AssocQueryString(0, 2, ".psd", null, program, ref length); }
            catch (DllNotFoundException) { return null; }
            catch (EntryPointNotFoundException) { return null; }
            // The associated program is accepted only if its file name is Photoshop.exe and it
            // exists; any non-zero result gives null.
            return result == 0 &&
                string.Equals(Path.GetFileName(program.ToString()),
                    "Photoshop.exe", StringComparison.OrdinalIgnoreCase) ?
                Existing(program.ToString()) : null;
        }
    }
    /// <summary>
    /// Returns the first Python 3 install found, taking ExecutablePath when present and otherwise
    /// python.exe in the install folder.
    /// </summary>
    internal static string Python {
        get {
            foreach (RegistryHive hive in Hives)
                foreach (RegistryView view in Views)
                    using (RegistryKey root = RegistryKey.OpenBaseKey(hive, view))
                    using (RegistryKey python = root.OpenSubKey(@"SOFTWARE\Python\PythonCore")) {
                        if (python == null) continue;
                        foreach (string version in python.GetSubKeyNames()) {
                            // Versions are taken in registry enumeration order, not sorted, so the
                            // first match is not necessarily the newest.
                            if (!version.StartsWith("3.", StringComparison.Ordinal)) continue;
                            using (RegistryKey install = python.OpenSubKey(version + @"\InstallPath")) {
                                if (install == null) continue;
                                string path = Existing(install.GetValue("ExecutablePath") as string) ??
                                    Child(install.GetValue(null) as string, "python.exe");
                                if (path != null) return path;
                            }
                        }
                    }
            return null;
        }
    }
    /// <summary>
    /// Registered app path first, then version folders in a vendor directory under each base
    /// folder.
    /// </summary>
    private static string Office(string exe) {
        string registered = AppPath(exe); if (registered != null) return registered;
        foreach (Environment.SpecialFolder folder in new[] {
                Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolder.ProgramFilesX86,
                Environment.SpecialFolder.ProgramFiles}) {
            string root = Path.Combine(Environment.GetFolderPath(folder),
                "Kingsoft", "WPS Office");
            if (!Directory.Exists(root)) continue;
            // Version folders are sorted descending by string, so "12.1" is tried before "11.2".
            string office = Directory.GetDirectories(root).OrderByDescending(path => path)
                .Select(path => Path.Combine(path, "office6", exe))
                .FirstOrDefault(File.Exists);
            if (office != null) return office;
        }
        return null;
    }
    /// <summary>
    /// Reads the default value of the App Paths entry for the executable in each hive and view.
    /// </summary>
    private static string AppPath(string exe) {
        foreach (RegistryHive hive in Hives)
            foreach (RegistryView view in Views)
                using (RegistryKey root = RegistryKey.OpenBaseKey(hive, view))
                using (RegistryKey app = root.OpenSubKey(
                        CurrentVersionKey + @"App Paths\" + exe)) {
                    string path = app == null ? null : Existing(app.GetValue(null) as string);
                    if (path != null) return path;
                }
        return null;
    }
    /// <summary>
    /// App Paths first, then uninstall entries whose display name starts with the product prefix,
    /// ignoring case.
    /// </summary>
    private static string Installed(string product, string exe,
            string relative = null) {
        string registered = AppPath(exe); if (registered != null) return registered;
        foreach (RegistryHive hive in Hives)
            foreach (RegistryView view in Views)
                using (RegistryKey root = RegistryKey.OpenBaseKey(hive, view))
                using (RegistryKey uninstall = root.OpenSubKey(
                        CurrentVersionKey + @"Uninstall")) {
                    if (uninstall == null) continue;
                    foreach (string name in uninstall.GetSubKeyNames())
                        using (RegistryKey item = uninstall.OpenSubKey(name)) {
                            string display = item == null ? null : item.GetValue("DisplayName") as string;
                            if (display == null || !display.StartsWith(product,
                                    StringComparison.OrdinalIgnoreCase)) continue;
                            // The relative path, when given, locates executables kept in a
                            // subfolder of InstallLocation.
                            string path = Child(item.GetValue("InstallLocation") as string,
                                relative ?? exe);
                            if (path != null) return path;
                            string icon = item.GetValue("DisplayIcon") as string;
                            if (string.IsNullOrWhiteSpace(icon)) continue;
                            // DisplayIcon may end in ",index"; the suffix is cut off before the
                            // file check.
                            int comma = icon.LastIndexOf(',');
                            if (comma > 0) icon = icon.Substring(0, comma);
                            path = Existing(icon);
                            if (path != null && string.Equals(Path.GetFileName(path),
                                    exe, StringComparison.OrdinalIgnoreCase)) return path;
                        }
                }
        return null;
    }
    /// <summary>
    /// Null or blank folders give null; quotes and surrounding spaces are removed before combining.
    /// </summary>
    private static string Child(string folder, string relative) {
        return string.IsNullOrWhiteSpace(folder) ? null :
            Existing(Path.Combine(folder.Trim().Trim('"'), relative));
    }
    private static string Existing(string path) {
        if (string.IsNullOrWhiteSpace(path)) return null;
        // Environment variables such as %ProgramFiles% are expanded, so the returned path is the
        // expanded form.
        path = Environment.ExpandEnvironmentVariables(path.Trim().Trim('"'));
        return File.Exists(path) ? path : null;
    }
}
