using System.Globalization;
using Android.Runtime;
using Android.Views;
using MvvmCross.Converters;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

[Register("pelmerel.mobile.deltamasterlight.ui.common.converters.booltovisibilityinvertedconverter")]
public class BoolToVisibilityInvertedConverter : MvxValueConverter<bool, ViewStates>
{
    /// <summary>
    /// False shows the view. True removes it from the layout.
    /// </summary>
    protected override ViewStates Convert(bool value, Type targetType, object? parameter, CultureInfo? culture)
    {
        return value ? ViewStates.Gone : ViewStates.Visible;
    }
}
