using System.Globalization;
using Android.Content.Res;
using Android.Runtime;
using MvvmCross.Converters;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

/// <summary>
/// A tint colour as the single-colour state list that ImageView.ImageTintList takes.
/// </summary>
[Register("pelmerel.mobile.deltamasterlight.ui.common.converters.tintcolortoimagetintlist")]
public class TintColorToImageTintList : MvxValueConverter<System.Drawing.Color, ColorStateList>
{
    protected override ColorStateList Convert(System.Drawing.Color value, Type targetType, object? parameter, CultureInfo? culture)
    {
        return ColorStateList.ValueOf(value.ToNativeColor());
    }

    /// <summary>
    /// For the two-way bindings: the list's default colour.
    /// </summary>
    protected override System.Drawing.Color ConvertBack(ColorStateList value, Type targetType, object? parameter, CultureInfo? culture)
    {
        return System.Drawing.Color.FromArgb(value.DefaultColor);
    }
}
