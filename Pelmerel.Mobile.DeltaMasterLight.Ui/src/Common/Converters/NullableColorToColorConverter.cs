/*
 * Turns an optional view model colour into the Android colour that a non-nullable view property
 * takes.
 */
using System.Globalization;
using Android.Graphics;
using Android.Runtime;
using MvvmCross.Converters;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

[Register("pelmerel.mobile.deltamasterlight.ui.common.converters.nullablecolortocolorconverter")]
public class NullableColorToColorConverter : MvxValueConverter<System.Drawing.Color?, Color>
{
    /// <summary>
    /// No colour gives transparent.
    /// </summary>
    protected override Color Convert(System.Drawing.Color? value, Type targetType, object? parameter, CultureInfo? culture)
    {
        // Unlike ColorToColorConverter, this never returns null, because a missing colour becomes
        // Color.Transparent.
        return value?.ToNativeColor() ?? Color.Transparent;
    }
}
