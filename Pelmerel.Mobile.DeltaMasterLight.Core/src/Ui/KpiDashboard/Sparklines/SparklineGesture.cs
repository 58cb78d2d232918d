namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines
{
    /// <summary>
    /// Gestures that are allowed to change a sparkline display state.
    /// </summary>
    public enum SparklineGesture
    {
        /// <summary>
        /// Activate the deactivated state, choose level scaling on the level state, choose individually scaled state
        /// on the level scaled state.
        /// </summary>
        ActivateNext,

        /// <summary>
        /// Deactivate by setting state to <see cref="SparklineActivationState"/> to <see cref="SparklineActivationState.Deactivated"/>.
        /// </summary>
        Deactivate
    }
}
