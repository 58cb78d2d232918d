using System.Globalization;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model.Extensions;

/// <summary>
/// Provides extensions to the <see cref="INamedEntity" /> interface.
/// </summary>
public static class INamedEntityExtensions
{
    /// <summary>
    /// Gets the localized name for the specified entity in the specified language.
    /// </summary>
    /// <param name="entity">The entity with localizations.</param>
    /// <param name="language">The culture info for the language in which the entity should be localized.</param>
    /// <returns>The localized name.</returns>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="entity"/> is null.</exception>
    public static string? GetLocalizedName(this INamedEntity entity, CultureInfo? language)
    {
        ArgumentNullException.ThrowIfNull(entity);

        // Without a language, no localization lookup happens and the entity's own Name is
        // returned.
        if (language == null)
        {
            return entity.Name;
        }

        // Only the two-letter language part is compared, ignoring case, and only Name entries
        // count. A de-AT culture therefore matches an entry coded DE. If several entries match,
        // the first one wins.
        var localization = entity.Localizations
            .FirstOrDefault(l =>
                l.LanguageCode.Equals(language.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase) &&
                l.Type == LocalizationType.Name);

        // Falls back to Name when nothing matches. The result is null only if Name is.
        return localization?.Value ?? entity.Name;
    }
}
