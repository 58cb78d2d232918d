namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management
{
    /// <summary>
    /// AnimationPartType contains all types of animations that are part of a bigger animation.
    /// The goal is here to get rid of passing Action instances and therefore long parameter lists,
    /// so the parameter handling is much slimmer when it comes to changing different forms or depth
    /// of the animation.
    /// </summary>
    public enum AnimationPartType
    {
        /// <summary>
        /// Direct execute animation that just in place assigns a parameter to the target. 
        /// </summary>
        DirectSetAnimation,

        /// <summary>
        /// Animates a layout width.
        /// </summary>
        ChangeLayoutWidth,

        /// <summary>
        /// Animates a kpivaluebase's value font size.
        /// </summary>
        KpiValueFontScaling,

        /// <summary>
        /// Animates kpi card to collapse its header.
        /// </summary>
        TableViewCollapse,

        /// <summary>
        /// Animates a flashing border around a label with filter captions.
        /// </summary>
        FilterFlashing,

        /// <summary>
        /// Animation that just in place assigns a value to the kpi number.
        /// </summary>
        KpiValueDirectSet,

        /// <summary>
        /// Animation for growing or shrinking sparklines.
        /// </summary>
        SparklineState,
    }
}
