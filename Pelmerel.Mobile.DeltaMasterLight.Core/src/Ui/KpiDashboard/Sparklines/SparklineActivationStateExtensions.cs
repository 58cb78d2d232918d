/*
 * Computes the sparkline activation state that follows a gesture, purely from the current state
 * and the gesture.
 */
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;

public static class SparklineActivationStateExtensions
{
    public static SparklineActivationState GetNextState(this SparklineActivationState state, SparklineGesture gesture)
    {
        switch (gesture)
        {
            case SparklineGesture.ActivateNext:
                // ActivateNext moves Deactivated to individual scaling and individual scaling back
                // to Deactivated. Level scaling also moves to individual scaling. Any other state
                // value throws.
                return state switch
                {
                    SparklineActivationState.Deactivated => SparklineActivationState.ActivatedWithIndividualScaling,
                    SparklineActivationState.ActivatedWithLevelScaling => SparklineActivationState .ActivatedWithIndividualScaling,
                    SparklineActivationState.ActivatedWithIndividualScaling => SparklineActivationState .Deactivated,
                    _ => throw new ArgumentException(nameof(state))
                };
            case SparklineGesture.Deactivate:
                // Deactivate ignores the current state, so from Deactivated it leaves the state
                // unchanged.
                return SparklineActivationState.Deactivated;

            default:
                throw new ArgumentOutOfRangeException(nameof(gesture));
        }
    }
}
