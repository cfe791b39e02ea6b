/// <summary>
/// Stores one setting field's values, options, gate key and value, and integer bounds; nothing here
/// checks or enforces them.
/// </summary>
sealed class QualemexSettingField
{
    public string key { get; set; }
    public string label { get; set; }
    public string kind { get; set; }
    public string initial { get; set; }
    public string[] options { get; set; }
    public string gateKey { get; set; }
    public string gateValue { get; set; }
    public int min { get; set; }
    public int max { get; set; }
}
