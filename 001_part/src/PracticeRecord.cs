/*
 * Stores each practice submission for an account as a JSON file and reads them back. Save and Load
 * both get their folder from DirectoryFor, a hash of the account under local application data, so
 * they reach the same records. Each submission gets its own uniquely named file.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

/// <summary>保存在用户自己的本机目录中，账号仅用于分组，不作为隐私数据上传。</summary>
public sealed class PracticeRecord {
    /// <summary>
    /// Unix epoch; submitted holds the seconds since it, with the fraction truncated by the long
    /// cast.
    /// </summary>
    internal static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    public string title { get; set; }
    public long submitted { get; set; }
    public int score { get; set; }
    public int maximum { get; set; }

    internal static string DirectoryFor(string account) {
        using (SHA256 sha = SHA256.Create()) {
            // SHA-256 of the UTF-8 account as 64 uppercase hex digits, so the account text itself
            // never appears in the path.
            string hash = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(account))).Replace("-", "");
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Practice2027", "刷题记录", hash);
        }
    }
    internal static void Save(string account, PracticePaper paper, MarkItem[][] marks) {
        string dir = DirectoryFor(account);
        Directory.CreateDirectory(dir);
        // score sums earned across every row of marks, while maximum comes from the paper.
        PracticeRecord record = new PracticeRecord {
            title = paper.Title, submitted = (long)(DateTime.UtcNow - Epoch).TotalSeconds,
            score = marks.SelectMany(row => row).Sum(item => item.earned), maximum = paper.Total
        };
        string path = Path.Combine(dir, Guid.NewGuid().ToString("N"));
        // Writing to .tmp and then renaming means Load, which only matches *.json, never picks up
        // a half-written file.
        File.WriteAllText(path + ".tmp", new JavaScriptSerializer().Serialize(record));
        File.Move(path + ".tmp", path + ".json");
    }
    internal static PracticeRecord[] Load(string account) {
        string dir = DirectoryFor(account);
        // An account with no folder has no records, so an empty array is returned.
        if (!Directory.Exists(dir)) return new PracticeRecord[0];
        JavaScriptSerializer serializer = new JavaScriptSerializer();
        // Files that deserialize to null are skipped.
        return Directory.GetFiles(dir, "*.json").Select(path => serializer.Deserialize<PracticeRecord>(File.ReadAllText(path))).Where(record => record != null).ToArray();
    }
}
