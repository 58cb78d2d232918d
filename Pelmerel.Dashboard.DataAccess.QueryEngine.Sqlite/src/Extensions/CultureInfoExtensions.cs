/*
 * Maps a culture to its localization column through its two-letter ISO language code, so German
 * gives "name_de".
 */
using System.Globalization;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Extensions;

internal static class CultureInfoExtensions
{
    internal static string GetLocalizationColumn(this CultureInfo cultureInfo)
    {
        ArgumentNullException.ThrowIfNull(cultureInfo);
        return cultureInfo.TwoLetterISOLanguageName.GetLocalizationColumn();
    }
}
