/*
 * Maps a bound boolean to an Android input type for MvvmCross bindings, so a text field masks its
 * content as a password when the value is true.
 */
using System.Globalization;
using Android.Runtime;
using Android.Text;
using MvvmCross.Converters;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

[Register("pelmerel.mobile.deltamasterlight.ui.common.converters.booltoinputtypeconverter")]
public class BoolToInputTypeConverter : MvxValueConverter<bool, InputTypes>
{
    protected override InputTypes Convert(bool value, Type targetType, object? parameter, CultureInfo? culture)
    {
        return value ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
    }
}
