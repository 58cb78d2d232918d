namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines
{
    /// <summary>
    /// Indicator that shows if a sparkline is visible and how.
    /// </summary>
    public enum SparklineActivationState
    {
        /// <summary>
        /// Sparklines are hidden.
        /// </summary>
        Deactivated,

        /// <summary>
        /// Sparklines are shown, scaled in sync with other values within a table.
        /// </summary>
        ActivatedWithLevelScaling,

        /// <summary>
        /// Sparklines are shown scaled by its own maximum.
        /// </summary>
        ActivatedWithIndividualScaling
    }
}
