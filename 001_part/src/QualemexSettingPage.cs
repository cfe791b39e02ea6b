/// <summary>
/// Bundles setting fields and link strings under one page; both arrays start null since nothing
/// initializes them.
/// </summary>
sealed class QualemexSettingPage
{
    public string group { get; set; }
    public string title { get; set; }
    public string save { get; set; }
    public string[] links { get; set; }
    public QualemexSettingField[] fields { get; set; }
}
