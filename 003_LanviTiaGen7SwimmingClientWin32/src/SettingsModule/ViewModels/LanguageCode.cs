namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;

/// <summary>
/// A data model for languages
/// </summary>
/// <param name="code">Language code</param>
/// <param name="name">Display name</param>
/// <param name="englishName">English name</param>
public class LanguageCode(string code, string name, string englishName)
{
    /// <summary>
    /// Code and Name are whatever the caller passes; this type does not check or normalise either
    /// value.
    /// </summary>
    public string Code { get; } = code;

    /// <summary>
    /// Kept next to the display name so a language stays recognisable when the display name is in a
    /// script the operator cannot read.
    /// </summary>
    public string EnglishName { get; } = englishName;

    public string Name { get; } = name;
}
