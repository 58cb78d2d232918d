/*
 * Maps a bound boolean to an Android color for MvvmCross bindings: true yields the palette orange
 * converted to a native color, and false yields black.
 */
using System.Globalization;
using Android.Graphics;
using Android.Runtime;
using Pelmerel.Mobile.Commons.Core;
using MvvmCross.Converters;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

[Register("pelmerel.mobile.deltamasterlight.ui.common.converters.booltocolorconverter")]
public class BoolToColorConverter : MvxValueConverter<bool, Color>
{
    protected override Color Convert(bool value, Type targetType, object? parameter, CultureInfo? culture)
    {
        return value ? ColorPalette.Orange.ToNativeColor() : Color.Black;
    }
}
