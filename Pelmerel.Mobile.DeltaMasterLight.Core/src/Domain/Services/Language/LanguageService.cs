/*
 * Stores the preferred data language and region through the user settings service and turns them
 * into the culture used for data. When unset, the language reads as systemlocale and the region as
 * emptyregion. Both setters save only a changed value and then raise PreferredDataLocaleChanged.
 * Subclasses can add languages and regions through the virtual lists and can change
 * SupportedLanguages.
 */
using System;
using System.Collections.Generic;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Settings;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Language;

public abstract class LanguageService : ILanguageSettingsService, IDataCultureService
{
    private const string PreferredDataLanguageKey = "deltaapp.settings.language.preferred";
    private const string RegionKey = "deltaapp.settings.language.region";
        
    private readonly IUserSettingsService _userSettingsService;

    /// <summary>
    /// The set compares case-insensitively against two-letter ISO codes, so "DE" and "de" both
    /// match.
    /// </summary>
    protected HashSet<string> SupportedLanguages { get; } = new (StringComparer.OrdinalIgnoreCase) { "en", "de", "fr", "it", "es", "zh" };

    protected LanguageService(IUserSettingsService userSettingsService)
    {
        _userSettingsService = Guard.Against.Null(userSettingsService);
    }

    public string GetDataLanguage()
    {
        string dataLanguage = _userSettingsService.Load<string>(PreferredDataLanguageKey);

        // Both null and empty map to systemlocale, so an unset setting follows the system UI
        // culture.
        return !string.IsNullOrEmpty(dataLanguage) ? dataLanguage : "systemlocale";
    }

    public void SetDataLanguage(string language)
    {
        // A value equal to the stored one returns early, so the event fires only on a real change.
        // The comparison is ordinal and case-sensitive.
        if (_userSettingsService.Load<string>(PreferredDataLanguageKey) == language) return;

        _userSettingsService.Save(language, PreferredDataLanguageKey);

        PreferredDataLocaleChanged?.Invoke(this, EventArgs.Empty);
    }
        
    public string GetRegion()
    {
        string region = _userSettingsService.Load<string>(RegionKey);

        return !string.IsNullOrEmpty(region) ? region : "emptyregion";
    }
        
    public void SetRegion(string region)
    {
        if (_userSettingsService.Load<string>(RegionKey) == region) return;

        _userSettingsService.Save(region, RegionKey);

        PreferredDataLocaleChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The base list holds only the two special choices; overrides can yield more.
    /// </summary>
    public virtual IEnumerable<(string Language, string Description)> GetAvailableLanguages()
    {
        yield return ("systemlocale", Strings.AppLanguage);
        yield return ("filelocale", Strings.FileDefaultLanguage);
    }

    public virtual IEnumerable<(string Region, string Description)> GetAvailableRegionsForLanguage(string language)
    {
        // The base class offers only the no-region choice, whatever the language.
        yield return ("emptyregion", Strings.NoRegion);
    }

    public System.Globalization.CultureInfo GetDataCulture()
    {
        string dataLanguage = GetDataLanguage();
        // Example: language de with region emptyregion gives CultureInfo("de"). Language de with a
        // stored region de-CH gives CultureInfo("de-CH"). The stored region must therefore be a
        // full culture name.
        switch (dataLanguage)
        {
            case "systemlocale":
                return System.Globalization.CultureInfo.CurrentUICulture;
            case "filelocale":
                // The file-language choice returns null, so callers must handle a null culture.
                return null;
            default:
                string region = GetRegion();
                bool hasNoExtraRegion = string.IsNullOrEmpty(region) || region == "emptyregion";
                // An unknown culture name makes this constructor throw CultureNotFoundException.
                return new System.Globalization.CultureInfo(hasNoExtraRegion ? dataLanguage : region);
        }
    }

    public bool IsLanguageSupported(System.Globalization.CultureInfo culture)
    {
        // Only the language part is checked, so de-CH counts as supported through de.
        return SupportedLanguages.Contains(culture.TwoLetterISOLanguageName);
    }

    public event EventHandler PreferredDataLocaleChanged;
}
