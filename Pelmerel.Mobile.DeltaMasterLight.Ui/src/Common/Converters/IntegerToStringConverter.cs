/*
 * Binds an integer to a text field and back, formatting and parsing with the culture the binding
 * passes in.
 */
using System.Globalization;
using Android.Runtime;
using MvvmCross.Converters;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

[Register("pelmerel.mobile.deltamasterlight.ui.common.converters.integertostringconverter")]
public class IntegerToStringConverter : MvxValueConverter<int, string>
{
    protected override string Convert(int value, Type targetType, object? parameter, CultureInfo? culture)
    {
        return value.ToString(culture);
    }

    /// <summary>
    /// Text that is no whole number, such as an emptied field, gives 0.
    /// </summary>
    protected override int ConvertBack(string value, Type targetType, object? parameter, CultureInfo? culture)
    {
        // NumberStyles.Integer allows only surrounding spaces and a leading sign, so "1,000",
        // "12.5" and numbers too large for an int also give 0.
        return int.TryParse(value, NumberStyles.Integer, culture, out var result) ? result : 0;
    }
}
