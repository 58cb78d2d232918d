using System.Globalization;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Language;

/// <summary>
/// Use this culture for all dashboard data. The current thread cultures can be reset by the app on
/// resume, so they may no longer match the selection.
/// </summary>
public interface IDataCultureService
{
    /// <summary>
    /// Returns the selected data culture to use for reading dashboard data, or formatting dashboard data for display. Use this instead of
    /// <see cref="CultureInfo.CurrentCulture"/> or <see cref="CultureInfo.CurrentUICulture"/>, since these are only accurate until the culture
    /// is updated by the app, which may happen on app resume.
    /// </summary>
    /// <returns>The selected data culture to use for parsing data.</returns>
    CultureInfo GetDataCulture();


    /// <summary>
    /// Returns a boolean value if the culture is one of the valid languages.
    /// </summary>
    /// <param name="culture">The culture to check.</param>
    /// <returns>True, if the language is defined in the available languages, false otherwise.</returns>
    bool IsLanguageSupported(CultureInfo culture);
}
