namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Themes;

/// <summary>
/// Provides dynamic theme resources for the MAUI app based on a .delta-app preference file.
/// </summary>
/// <remarks>
/// The provider reads user-editable .delta-app files, caches extracted images, and updates
/// the app's MergedDictionaries so XAML StaticResource bindings resolve theme resources like
/// DashboardBackgroundImage, DashboardBackgroundColor, DashboardTextColor.
///
/// Placement of this interface in Core allows the Core domain to reference the contract without
/// depending on the MAUI app assembly.
/// </remarks>
public interface IThemeProvider
{
    /// <summary>
    /// This event is raised when the theme has been changed. This allows listeners to update themselves on theme changes, e.g. when using
    /// SKIA directly for displaying, not binding through XAML.
    /// </summary>
    event Action<IThemeProvider, ThemeChangedEventArgs> ThemeChanged;

    /// <summary>
    /// Sets the default theme.
    /// </summary>
    Task ResetThemeAsync();

    /// <summary>
    /// Sets the specified theme. If <paramref name="file"/> is null, reloads the default theme.
    /// </summary>
    /// <param name="file">Path relative to the application base directory, e.g. "Data/Documents/Stil-Dark.delta-app".</param>
    Task ApplyThemeAsync(string? file = null);

    /// <summary>
    /// Imports exported theme into the app. The image must match the theme, the whole file is somehow expanded into its source form, optionally encrypted,
    /// and then saved. Afterwards the app's theme is set.
    /// </summary>
    /// <param name="file">Theme data in form of a textured delta-app file.</param>
    Task ImportThemeAsync(string file);

    /// <summary>
    /// Loads the current theme from disk
    /// </summary>
    /// <returns>The theme data.</returns>
    Theme LoadCurrentTheme();
}
