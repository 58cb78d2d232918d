using System.Globalization;
using Android.Graphics;
using Android.Runtime;
using MvvmCross.Converters;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

[Register("pelmerel.mobile.deltamasterlight.ui.common.converters.colortocolorconverter")]
public class ColorToColorConverter : MvxValueConverter<System.Drawing.Color?, Color?>
{
    /// <summary>
    /// The view model colour as Android colour. No colour gives null, so direct callers fall back
    /// to their own colour.
    /// </summary>
    protected override Color? Convert(System.Drawing.Color? value, Type targetType, object? parameter, CultureInfo? culture)
    {
        return value?.ToNativeColor();
    }
}
