/*
 * Negates a bound boolean, letting a view bind to the opposite of a view-model flag.
 */
using System.Globalization;
using MvvmCross.Converters;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

public class BoolToInvertedBoolConverter : MvxValueConverter<bool, bool>
{
    protected override bool Convert(bool value, Type targetType, object? parameter, CultureInfo? culture)
    {
        return !value;
    }
}
