using System.Globalization;
using Android.Runtime;
using Pelmerel.Mobile.Commons;
using MvvmCross.Converters;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

[Register("pelmerel.mobile.deltamasterlight.ui.common.converters.integerdptopxconverter")]
public class IntegerDpToPxConverter : MvxValueConverter<int, int>
{
    /// <summary>
    /// Density-independent pixels to whole screen pixels, cut off after the point.
    /// </summary>
    protected override int Convert(int value, Type targetType, object? parameter, CultureInfo? culture)
    {
        return (int)((float)value).GetPxFromDp();
    }
}
