/*
 * Picks the sparklines button icon from the activation state, with one icon for each of the two
 * activated states.
 */
using System.Globalization;
using Android.Runtime;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using MvvmCross.Converters;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

/// <summary>
/// The icon of the sparklines button for each activation state, as drawable id.
/// </summary>
[Register("pelmerel.mobile.deltamasterlight.ui.common.converters.sparklineactivationstatetodrawableconverter")]
public class SparklineActivationStateToDrawableConverter : MvxValueConverter<SparklineActivationState, int>
{
    protected override int Convert(SparklineActivationState value, Type targetType, object? parameter, CultureInfo? culture)
    {
        // The default arm catches every state not named above, deactivated included, so each state
        // gets an icon and the switch never throws. For example, ActivatedWithIndividualScaling
        // gives sparklines_individual_scaling.
        return value switch
        {
            SparklineActivationState.ActivatedWithLevelScaling => Resource.Drawable.sparklines_level_scaling,
            SparklineActivationState.ActivatedWithIndividualScaling => Resource.Drawable.sparklines_individual_scaling,
            _ => Resource.Drawable.sparklines_deactivated,
        };
    }
}
