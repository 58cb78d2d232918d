namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management
{
    /// <summary>
    /// The type of animation that is currently used.
    /// </summary>
    [Flags]
    public enum AnimationType
    {
        /// <summary>
        /// Signals, that currently no animation is running.
        /// </summary>
        None = 0,

        /// <summary>
        /// Animation executed, when changing the zoom stageGroup.
        /// </summary>
        KpiValueScaling = 0x01,

        /// <summary>
        /// Animation when focusing on a kpi card.
        /// </summary>
        AddFilterCaptions = 0x02,

        /// <summary>
        /// Show sparklines or hide them.
        /// </summary>
        SparklineStateChange = 0x04,

        /// <summary>
        /// Scale a column next to another column, that has scaled its own column.
        /// </summary>
        ScaledColumnChange = 0x08,

        /// <summary>
        /// Combines all of the are supported.
        /// </summary>
        All = int.MaxValue
    }
}
