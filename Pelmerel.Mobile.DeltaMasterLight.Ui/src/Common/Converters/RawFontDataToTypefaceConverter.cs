using System.Globalization;
using Android.Graphics;
using Android.Runtime;
using MvvmCross.Converters;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

/// <summary>
/// Font file bytes as a typeface; no data or unreadable data gives the default typeface.
/// </summary>
[Register("pelmerel.mobile.deltamasterlight.ui.common.converters.rawfontdatatotypefaceconverter")]
public class RawFontDataToTypefaceConverter : MvxValueConverter<byte[], Typeface>
{
    protected override Typeface Convert(byte[] value, Type targetType, object? parameter, CultureInfo? culture)
    {
        return CommonViews.Ui.RawFontDataToTypeface(value);
    }
}
