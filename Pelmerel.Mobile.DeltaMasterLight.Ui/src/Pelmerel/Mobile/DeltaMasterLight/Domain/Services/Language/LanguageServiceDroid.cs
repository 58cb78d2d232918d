/*
 * Extends the shared language service with language and region choices drawn from Android's Java
 * locale data. Entries from the base service come first, followed by platform-derived entries
 * sorted by display name. Region identifiers join language, country and script with hyphens.
 */
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Language;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Settings;

using Java.Util;

namespace Pelmerel.Mobile.DeltaMasterLight.Domain.Services.Language;

public class LanguageServiceDroid(IUserSettingsService userSettingsService)
    : LanguageService(userSettingsService)
{
    public override IEnumerable<(string Language, string Description)> GetAvailableLanguages()
    {
        // Each supported code is wrapped in a Locale, whose ToString gives the identifier and
        // whose DisplayName gives the label.
        return base.GetAvailableLanguages()
            .Concat(SupportedLanguages.Select(l => new Locale(l))
                .Select(l => (l.ToString(), l.DisplayName))
                .OrderBy(l => l.Item2));
    }

    public override IEnumerable<(string Region, string Description)> GetAvailableRegionsForLanguage(
        string language)
    {
        // Empty input and the two special values skip the locale lookup and return only the base
        // entries.
        if (string.IsNullOrEmpty(language) || language == "systemlocale" || language == "filelocale")
        {
            return base.GetAvailableRegionsForLanguage(language);
        }

        var locales = Locale.GetAvailableLocales();

        // Only locales of this language that name a country or script are added, so a bare
        // language locale is left out.
        return base.GetAvailableRegionsForLanguage(language)
            .Concat(
            locales.Where(l => l.Language == language && (!string.IsNullOrEmpty(l.Country) || !string.IsNullOrEmpty(l.Script)))
            .Select(l => (GetIdentifier(l), l.DisplayName))
            .OrderBy(l => l.Item2));
    }

    /// <summary>
    /// Example: language "sr", country "RS" and script "Latn" give "sr-RS-Latn"; empty parts add
    /// nothing.
    /// </summary>
    private static string GetIdentifier(Locale locale)
    {
        return locale.Language +
                (string.IsNullOrEmpty(locale.Country) ? string.Empty : "-" + locale.Country) +
                (string.IsNullOrEmpty(locale.Script) ? string.Empty : "-" + locale.Script);
    }
}
