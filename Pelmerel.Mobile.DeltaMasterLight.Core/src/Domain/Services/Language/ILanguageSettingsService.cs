namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Language;

/// <summary>
/// Service to allow handling of language settings. Language settings are some user settings for the data culture.
/// </summary>
public interface ILanguageSettingsService
{
    /// <summary>
    /// Returns the currently saved language. If a region is also saved, the language contains this region in the variant.
    /// If no language is saved, the empty string is returned. This indicates no special handling. In this case, the default 
    /// language of the dashboard should be used.
    /// </summary>
    /// <returns>The current data language.</returns>
    string GetDataLanguage();


    /// <summary>
    /// Set a language that should be used instead of the language from the kpi server. Use the language code from the <see cref="GetAvailableLanguages"/>
    /// function. To reset to the language that is defined on the server while opening the file, use null or an empty string.
    /// </summary>
    /// <param name="language">A language code.</param>
    void SetDataLanguage(string? language);


    /// <summary>
    /// Returns the available languages to resolve the language description. The key is the langauge code, value is the tanslated value.
    /// </summary>
    /// <returns>An enumerable collection of available languages to use with <see cref="SetDataLanguage"/> and descriptions.</returns>
    IEnumerable<(string Language, string Description)> GetAvailableLanguages();


    /// <summary>
    /// Gets the current set region. This is also handled in this service, since regions are allowed on iOS to have a more exact output instead
    /// of a system default. On Android, this is not possible, so the region is ignored.
    /// </summary>
    /// <returns>The currently selected region.</returns>
    string GetRegion();

    /// <summary>
    /// Changes the region to the supplied key.
    /// </summary>
    /// <param name="region">The key to use for the region</param>
    void SetRegion(string? region);


    /// <summary>
    /// For the specified language get a list of possible regions.
    /// </summary>
    /// <param name="language">The preferred language. This is the language code as used in the <see cref="GetAvailableLanguages"/>.</param>
    /// <returns>The collection of available regions.</returns>
    IEnumerable<(string Region, string Description)> GetAvailableRegionsForLanguage(string language);

    /// <summary>
    /// This event is fired, when the language or region has changed. Use this to update viewmodels, e.g. KpiKartenVm.
    /// </summary>
    event EventHandler PreferredDataLocaleChanged;
}

/// <summary>
/// Reserved keys that are stored in place of a real culture code when the user picks no specific
/// language or region.
/// </summary>
public static class LanguageDefaults
{
    /// <summary>
    /// Follow the device locale.
    /// </summary>
    public const string SystemLocale = "systemlocale";
    /// <summary>
    /// Use the default language of the opened dashboard file.
    /// </summary>
    public const string FileDefaultLocale = "filelocale";
    /// <summary>
    /// No region is selected, so the language is used without a variant.
    /// </summary>
    public const string EmptyRegion = "emptyregion";
}
