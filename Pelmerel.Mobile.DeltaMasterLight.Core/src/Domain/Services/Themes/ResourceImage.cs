namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Themes;

/// <summary>
/// Enum for images that depend on the theme.
/// </summary>
public enum ResourceImage
{
    /// <summary>
    /// Each value names one image whose file depends on the active theme.
    /// </summary>
    BarDeltaAppLogo, 
    Menu, 
    Edit, 
    Ok, 
    Cancel, 
    Settings, 
    Share, 
    BackgroundDeltaAppLogo,
    BarPelmerelLogo
}
