/*
 * Prefixes "name_" to a language code, so "en" gives "name_en"; a null or empty code throws.
 */
namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Extensions;

internal static class StringExtensions
{
    internal static string GetLocalizationColumn(this string languageCode)
    {
        ArgumentException.ThrowIfNullOrEmpty(languageCode);
        return "name_" + languageCode;
    }
}
