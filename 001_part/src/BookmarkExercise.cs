/// <summary>
/// Holds one bookmark-saving scenario as plain settable properties, mostly strings plus two flags
/// and an image index, with no logic or validation of its own.
/// </summary>
public class BookmarkExercise
{
    public string target { get; set; }
    public string group { get; set; }
    public string name { get; set; }
    public string saveMode { get; set; }
    public bool linkOnly { get; set; }
    public bool otherFavorites { get; set; }
    public string savePage { get; set; }
    public string saveAs { get; set; }
    public int imageIndex { get; set; }
    public string imageAs { get; set; }
    public string site { get; set; }
    public string page { get; set; }
}
