/*
 * Keeps an on-disk copy of practice papers in step with a remote manifest. Refresh fetches and
 * validates the manifest, then loads each listed pack. It reuses a cached folder named id-revision
 * or downloads, hash-checks and unpacks the pack's zip in a temporary folder before moving it into
 * place. Stale folders are purged before and after loading. ReadAvailable returns the cached
 * papers that can still be read, and returns nothing until a Refresh has set the catalog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

internal sealed class PracticeCache
{
    /// <summary>
    /// A revision is 64 lowercase hex characters, the form of a SHA-256 hex digest. A pack's
    /// revision also serves as the expected hash of its zip.
    /// </summary>
    private static readonly Regex RevisionPattern = new Regex(@"\A[0-9a-f]{64}\z");
    private const long MaxBytes = 64L * 1024 * 1024;
    private readonly string root;
    private readonly JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = 8388608 };
    private string revision;
    private Pack[] catalog;

    internal PracticeCache(string root) { this.root = root; }

    internal PracticePaper[] Refresh(Func<string, string> fetchManifest, Action<string, Stream> download)
    {
        // The stored revision is passed in and is null before the first successful Refresh.
        Manifest manifest = serializer.Deserialize<Manifest>(fetchManifest(revision));
        if (manifest == null || !ValidRevision(manifest.revision))
        {
            throw new InvalidDataException("题库目录无效，请稍后重试。");
        }
        if (manifest.packs != null)
        {
            // The whole manifest is rejected if any pack is null, has an id below 1, a blank title
            // or a malformed revision, or if two packs share an id.
            if (manifest.packs.Any(pack => pack == null || pack.id < 1 || string.IsNullOrWhiteSpace(pack.title) || !ValidRevision(pack.revision)) ||
                manifest.packs.Select(pack => pack.id).Distinct().Count() != manifest.packs.Length)
            {
                throw new InvalidDataException("题库目录包含无效试卷。");
            }
            // Catalog and revision change only after every pack has passed validation.
            catalog = manifest.packs;
            revision = manifest.revision;
        }
        else if (catalog == null || manifest.revision != revision)
        {
            throw new InvalidDataException("题库目录版本不匹配。");
        }
        Directory.CreateDirectory(root);
        int[] approved = catalog.Select(pack => pack.id).ToArray();
        // The first pass removes folders for ids that are no longer listed. The second pass, after
        // loading, also removes superseded revisions, for example 7-<old hash> once 7-<new hash>
        // is in the catalog.
        Purge(approved, false);
        PracticePaper[] loaded = catalog.Select(pack => GetPaper(pack, download)).ToArray();
        Purge(approved, true);
        return loaded;
    }

    private void Purge(int[] approved, bool removeOldVersions)
    {
        foreach (string directory in Directory.GetDirectories(root))
        {
            string name = Path.GetFileName(directory);
            // Only names of the form id-hash are candidates, so temp- staging entries are left
            // alone here.
            Match match = Regex.Match(name, @"\A([1-9][0-9]*)-[0-9a-f]{64}\z");
            int id;
            if (match.Success && int.TryParse(match.Groups[1].Value, out id) &&
                (!approved.Contains(id) || (removeOldVersions && !catalog.Any(pack => pack.Folder == name))))
            {
                Directory.Delete(directory, true);
            }
        }
    }

    internal PracticePaper[] ReadAvailable()
    {
        if (catalog == null)
        {
            return new PracticePaper[0];
        }
        // Packs that fail to read with an IO or data error are dropped from the result instead of
        // failing the call.
        return catalog.Select(pack =>
        {
            try { return Read(pack, Path.Combine(root, pack.Folder)); }
            catch (IOException) { return null; }
            catch (InvalidDataException) { return null; }
        }).Where(paper => paper != null).ToArray();
    }

    private static bool ValidRevision(string value) { return value != null && RevisionPattern.IsMatch(value); }

    private sealed class Manifest
    {
        public string revision { get; set; }
        public Pack[] packs { get; set; }
    }

    private sealed class Pack
    {
        public int id { get; set; }
        public string title { get; set; }
        public string revision { get; set; }
        internal string Folder { get { return id.ToString(CultureInfo.InvariantCulture) + "-" + revision; } }
    }

    private PracticePaper Read(Pack pack, string path)
    {
        return PracticePaper.FromCache(File.ReadAllText(Path.Combine(path, "paper.json")), pack.title, serializer, Path.Combine(path, "materials"), pack.revision);
    }

    private PracticePaper GetPaper(Pack pack, Action<string, Stream> download)
    {
        string folder = Path.Combine(root, pack.Folder);
        // A cached folder that cannot be read is deleted, and the pack is then downloaded again.
        if (Directory.Exists(folder))
        {
            try { return Read(pack, folder); }
            catch (InvalidDataException) { Directory.Delete(folder, true); }
            catch (IOException) { Directory.Delete(folder, true); }
        }
        // Staging under a fresh GUID name means a half-written pack never holds the final folder
        // name. The finally block removes the zip and any leftover stage.
        string stage = Path.Combine(root, "temp-" + Guid.NewGuid().ToString("N"));
        string staged = stage + ".zip";
        try
        {
            using (FileStream stream = new FileStream(staged, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None))
            {
                string route = "practice/packs/" + pack.id.ToString(CultureInfo.InvariantCulture) + "/" + pack.revision;
                download(route, stream);
                // The size limit is checked only after the whole download has been written to the
                // file.
                if (stream.Length > MaxBytes)
                {
                    throw new InvalidDataException("试卷包超过大小限制。");
                }
                stream.Position = 0;
                using (SHA256 sha = SHA256.Create())
                {
                    // The hash is formatted as lowercase hex without dashes so it can be compared
                    // directly with the revision string.
                    string actual = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                    if (actual != pack.revision) throw new InvalidDataException("试卷包校验失败，请重新打开题库。");
                }
                stream.Position = 0;
                Extract(stream, stage);
            }
            // Parsing the staged copy first makes a bad pack throw before it is moved into the
            // cache.
            Read(pack, stage);
            Directory.Move(stage, folder);
            return Read(pack, folder);
        }
        finally
        {
            if (File.Exists(staged)) File.Delete(staged);
            if (Directory.Exists(stage)) Directory.Delete(stage, true);
        }
    }

    private static void Extract(Stream stream, string directory)
    {
        using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
        {
            // The limit uses the uncompressed entry lengths declared in the archive, checked
            // before anything is written.
            if (archive.Entries.Count > 4096 || archive.Entries.Sum(entry => entry.Length) > MaxBytes)
            {
                throw new InvalidDataException("试卷包超过解包限制。");
            }
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                string name = entry.FullName;
                string[] parts = name.TrimEnd('/').Split('/');
                // Every path segment must be non-empty, must not be . or .., must not end in a dot
                // or a space, and must contain no invalid file-name characters.
                bool safe = parts.Length > 0 && parts.All(part => part.Length > 0 && part != "." && part != ".." && !part.EndsWith(".") && !part.EndsWith(" ") && part.IndexOfAny(Path.GetInvalidFileNameChars()) < 0);
                // Only paper.json and metadata.json at the top level, the materials/ folder
                // itself, or anything under it, is accepted.
                bool known = (parts.Length == 1 && (name == "paper.json" || name == "metadata.json" || name == "materials/")) || (parts.Length > 1 && parts[0] == "materials");
                if (!safe || !known) throw new InvalidDataException("试卷包包含无效路径。");
                string path = Path.Combine(directory, Path.Combine(parts));
                // A trailing slash marks a directory entry.
                if (name.EndsWith("/")) { Directory.CreateDirectory(path); continue; }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (Stream input = entry.Open())
                using (FileStream output = new FileStream(path, FileMode.CreateNew)) input.CopyTo(output);
            }
        }
    }

    /// <summary>
    /// Copies the tree recursively. A missing source still leaves an empty target, and File.Copy
    /// without overwrite throws if a target file already exists.
    /// </summary>
    internal static void CopyMaterials(string source, string target)
    {
        Directory.CreateDirectory(target);
        if (!Directory.Exists(source)) return;
        foreach (string file in Directory.GetFiles(source)) File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
        foreach (string directory in Directory.GetDirectories(source)) CopyMaterials(directory, Path.Combine(target, Path.GetFileName(directory)));
    }
}
