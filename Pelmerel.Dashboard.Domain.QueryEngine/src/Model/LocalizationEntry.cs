namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

/// <summary>
/// Represents a localizable entry for a specific language and type.
/// </summary>
public class LocalizationEntry
{
    /// <summary>
    /// Gets the language code associated with the localization entry.
    /// </summary>
    /// <value>The two-letter ISO language code.</value>
    public required string LanguageCode { get; init; }

    /// <summary>
    /// Gets the localized value for the specified localization type and language.
    /// </summary>
    /// <value>The content or value associated with this entry.</value>
    public required string Value { get; init; }

    /// <summary>
    /// Gets the type of content this localization entry represents.
    /// </summary>
    /// <value>The content type.</value>
    public required LocalizationType Type { get; init; }
}
