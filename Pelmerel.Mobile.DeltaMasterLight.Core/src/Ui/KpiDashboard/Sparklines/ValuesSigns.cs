namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines
{
    /// <summary>
    /// Indicator for the sign of values.
    /// </summary>
    public enum ValuesSigns
    {
        /// <summary>
        /// The values combine as bits: Positive | Negative gives 3, which is Mixed. OR-ing the
        /// signs of all values therefore gives the overall sign.
        /// </summary>
        Positive = 1, 
        Negative = 2,
        Mixed = 3
    }
}
