/*
 * Records one transition of sparkline activation state. It tells animations whether sparklines are
 * being switched on, switched off or only rescaled.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;

public class SparklineStateChange
{
    public SparklineActivationState OldState { get; }
    public SparklineActivationState NewState { get; }
    public bool IsFilterAnimation { get; }
    /// <summary>
    /// Unlike the other members, this flag can be set after construction.
    /// </summary>
    public bool AnimateBaseLine { get; set; }
    
    public SparklineStateChange(
        SparklineActivationState oldState,
        SparklineActivationState newState,
        bool isFilterAnimation = false)
    {
        OldState = oldState;
        NewState = newState;
        IsFilterAnimation = isFilterAnimation;
    }

    /// <summary>
    /// Moving between level and individual scaling is neither activating nor deactivating.
    /// DoesChangeActivation is therefore false for it, as it is when the old and new states are
    /// equal.
    /// </summary>
    public bool IsActivating => OldState == SparklineActivationState.Deactivated &&
                                (NewState == SparklineActivationState.ActivatedWithLevelScaling ||
                                 NewState == SparklineActivationState.ActivatedWithIndividualScaling);
    public bool IsDeactivating => (OldState == SparklineActivationState.ActivatedWithLevelScaling || 
                                   OldState == SparklineActivationState.ActivatedWithIndividualScaling) &&
                                  NewState == SparklineActivationState.Deactivated;

    public bool DoesChangeActivation => IsActivating || IsDeactivating;
}
