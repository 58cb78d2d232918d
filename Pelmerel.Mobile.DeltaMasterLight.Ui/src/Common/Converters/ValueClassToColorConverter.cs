/*
 * Colours a view by the indicator value class bound to it, taking the class's own colour.
 */
using System.Globalization;
using Android.Graphics;
using Android.Runtime;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using MvvmCross.Converters;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

/// <summary>
/// The colour of an indicator value class. No class gives transparent.
/// </summary>
[Register("pelmerel.mobile.deltamasterlight.ui.common.converters.valueclasstocolorconverter")]
public class ValueClassToColorConverter : MvxValueConverter<IndicatorValueClass?, Color>
{
    protected override Color Convert(IndicatorValueClass? value, Type targetType, object? parameter, CultureInfo? culture)
    {
        // A null class stops the chain before Color is read, and the ?? turns that null into
        // Color.Transparent. A class with a colour gets it converted to Android's.
        return value?.Color.ToNativeColor() ?? Color.Transparent;
    }
}
