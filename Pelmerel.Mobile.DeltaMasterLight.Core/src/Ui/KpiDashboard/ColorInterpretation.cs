namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    /// <summary>
    /// Used to convert kpi values to contextual colors.
    /// </summary>
    public enum ColorInterpretation
    {
        /// <summary>
        /// The higher the value is in relation to the target, the better it is.
        /// </summary>
        /// <remarks>
        /// When used for kpi value a measure value like revenue should be used. A progress indicator shows the progress to a target, but it is not a measure for the result of the work.
        /// </remarks>
        Positive,

        /// <summary>
        /// The lower the value is in relation to the target, the better it is.
        /// </summary>
        /// <remarks>
        /// When used for kpi value this could be used for a cost measure.
        /// </remarks>
        Negative
    }
}
