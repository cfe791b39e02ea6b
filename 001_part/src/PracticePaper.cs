/*
 * Represents one practice paper, either parsed from a JSON question array or built from summary
 * figures for an online exam. Load reads a fixed first paper, then any numbered papers, then
 * imported papers, each folder in ordinal file-name order. Every paper is parsed with one shared
 * serializer. DisplayTitle rewrites two older title forms into the current prefix before any title
 * is stored. Any unreadable or invalid file throws InvalidDataException, which aborts the whole
 * Load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

internal class PracticePaper {
    public const int Minutes = 120;
    const string TitlePrefix = "2027计算机类模拟卷";
    const string LegacyTitlePrefix = "2027 计算机类模拟卷";
    const string LegacyImportedPrefix = "万维调考 · 第";
    const string LegacyImportedSuffix = "次（测试卷）";
    static readonly string[] ImportedNumbers = { "七", "八", "九", "十", "十一" };
    public readonly string Title, Json; public readonly Question[] Questions; public readonly int Total, Count;
    public readonly OnlineExam Online;
    internal static string DisplayTitle(string title) {
        if (string.IsNullOrEmpty(title)) return title;
        if (title.StartsWith(LegacyTitlePrefix, StringComparison.Ordinal))
            return TitlePrefix + title.Substring(LegacyTitlePrefix.Length);
        // Accepts only titles that are exactly prefix, one character and suffix, as built in Load
        // from a file name like 第3次.json.
        if (title.Length == LegacyImportedPrefix.Length + 1 + LegacyImportedSuffix.Length
            && title.StartsWith(LegacyImportedPrefix, StringComparison.Ordinal)
            && title.EndsWith(LegacyImportedSuffix, StringComparison.Ordinal)) {
            // Digits '1' to '5' map to indexes 0 to 4. For example, '3' gives index 2 and the
            // third entry of ImportedNumbers. Any other character leaves the title unchanged.
            int number = title[LegacyImportedPrefix.Length] - '1';
            if (number >= 0 && number < ImportedNumbers.Length) return TitlePrefix + ImportedNumbers[number];
        }
        return title;
    }
    public bool IsImported { get; private set; }
    /// <summary>
    /// This summary-only form leaves Questions and Json null, so MinimumScorerVersion reports 0 for
    /// it.
    /// </summary>
    public PracticePaper(string title, int count, int total, OnlineExam online) {
        Title = DisplayTitle(title); Count = count; Total = total; Online = online;
    }
    internal string Materials { get; private set; }
    internal string Revision { get; private set; }
    /// <summary>
    /// Offline papers are keyed by their cached revision, and online ones by exam id.
    /// </summary>
    internal string CatalogKey { get { return Online == null ? Revision : "exam-" + Online.ExamId; } }
    internal static PracticePaper FromCache(string text, string title, JavaScriptSerializer serializer,
        string materials, string revision) {
        return new PracticePaper(text, title, serializer, null) { Materials = materials, Revision = revision };
    }
    internal int MinimumScorerVersion {
        get { return Questions == null ? 0 : Questions.Max(q => q.scorerVersion); }
    }
    /// <summary>
    /// Seconds are rounded up to whole minutes, so 3601 seconds gives 61.
    /// </summary>
    public int DurationMinutes { get { return Online == null ? Minutes : (Online.Seconds + 59) / 60; } }

    static string ReadPaper(string path) {
        // Only IOException is wrapped, which includes a missing file. Other read failures
        // propagate unchanged.
        try { return File.ReadAllText(path); }
        catch (IOException error) { throw new InvalidDataException("试卷文件无法读取。", error); }
    }
    PracticePaper(string path, string title, JavaScriptSerializer serializer)
        : this(ReadPaper(path), title, serializer, null) {}
    public PracticePaper(string text, string title, JavaScriptSerializer serializer, OnlineExam online) {
        Title = DisplayTitle(title); Json = text; Online = online;
        try { Questions = serializer.Deserialize<Question[]>(Json); }
        catch (ArgumentException error) { throw new InvalidDataException(title + "格式无效。", error); }
        catch (InvalidOperationException error) { throw new InvalidDataException(title + "格式无效。", error); }
        // Rejects an empty paper, null questions, a negative scorer version, or a question without
        // steps or with any null step.
        if (Questions == null || Questions.Length == 0 || Questions.Any(q => q == null
            || q.scorerVersion < 0 || q.steps == null || q.steps.Length == 0
            || q.steps.Any(step => step == null)))
            throw new InvalidDataException(title + "没有可用题目。");
        Count = Questions.Length;
        // Total is the sum of each question's Points, and Count is the number of questions.
        Total = Questions.Sum(question => question.Points);
    }
    // Keep the single training paper first, then load every numbered paper if present.
    public static PracticePaper[] Load(string root) {
        // Raises the serializer's JSON length limit to 8388608 characters so that large papers can
        // be parsed.
        var serializer = new JavaScriptSerializer { MaxJsonLength = 8388608 };
        var papers = new List<PracticePaper> {
            new PracticePaper(Path.Combine(root, "模拟卷.json"), "2027计算机类模拟卷一", serializer)
        };
        string directory = Path.Combine(root, "试卷");
        if (Directory.Exists(directory)) foreach (string path in Directory.GetFiles(directory, "??-*.json")
                 .OrderBy(path => path, StringComparer.Ordinal)) {
            // Drops the two-character number and the dash, so 01-x.json gets the title x.
            string title = Path.GetFileNameWithoutExtension(path).Substring(3);
            papers.Add(new PracticePaper(path, title, serializer));
        }
        string imports = Path.Combine(root, "万维调考");
        if (Directory.Exists(imports)) foreach (string path in Directory.GetFiles(imports, "第?次.json")
                 .OrderBy(path => path, StringComparer.Ordinal)) {
            // Builds the legacy imported title from the file name's second character. DisplayTitle
            // in the constructor then rewrites it.
            string title = LegacyImportedPrefix + Path.GetFileNameWithoutExtension(path)[1] + LegacyImportedSuffix;
            papers.Add(new PracticePaper(path, title, serializer) { IsImported = true });
        }
        return papers.ToArray();
    }
    public override string ToString() { return Title; }
}
