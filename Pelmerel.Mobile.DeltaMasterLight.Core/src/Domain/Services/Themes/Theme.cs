/*
 * Holds the settings for one theme as plain settable properties with no logic: logo and background
 * image bytes, logo size and indent as integers, colors as System.Drawing.Color, and a flag for a
 * dark status bar.
 */
using System.Drawing;
using Newtonsoft.Json;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Themes;

public class Theme
{
    public byte[] BarCustomLogo { get; set; }
    public int BarCustomLogoWidth { get; set; }
    public int BarCustomLogoHeight { get; set; }
    public byte[] BackgroundImage { get; set; }
    public Color DashboardTitleFontColor { get; set; }
    public Color BarBackgroundColor { get; set; }
    public Color PositiveMinColor { get; set; }
    public Color PositiveMaxColor { get; set; }
    public Color NegativeMinColor { get; set; }
    public Color NegativeMaxColor { get; set; }
    public Color BarBorderColor { get; set; }
    public Color BackgroundColor { get; set; }
    public Color BarDeltaAppLogoColor { get; set; }
    public Color BackgroundDeltaAppLogoColor { get; set; }
    public Color BarButtonColor { get; set; }
    public bool IsStatusBarDark { get; set; }
    public Color StatusBarBackgroundColor { get; set; }
    public Color NavigationBarBackgroundColor { get; set; }
    public int BarCustomLogoLeftIndent { get; set; }
    /// <summary>
    /// Newtonsoft.Json skips CustomFont when reading and when writing, so a deserialized Theme
    /// keeps it null until code assigns it.
    /// </summary>
    [JsonIgnore]
    public byte[] CustomFont { get; set; }
}
