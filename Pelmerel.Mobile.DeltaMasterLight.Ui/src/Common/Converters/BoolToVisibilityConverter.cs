using System.Globalization;
using Android.Runtime;
using Android.Views;
using MvvmCross.Converters;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

[Register("pelmerel.mobile.deltamasterlight.ui.common.converters.booltovisibilityconverter")]
public class BoolToVisibilityConverter : MvxValueConverter<bool, ViewStates>
{
    /// <summary>
    /// True shows the view. False removes it from the layout.
    /// </summary>
    protected override ViewStates Convert(bool value, Type targetType, object? parameter, CultureInfo? culture)
    {
        return value ? ViewStates.Visible : ViewStates.Gone;
    }
}
