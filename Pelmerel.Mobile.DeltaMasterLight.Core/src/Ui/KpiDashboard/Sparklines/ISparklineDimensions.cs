using System.Drawing;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines
{
    /// <summary>
    /// Interface that defines the dimensions for a sparkline.
    /// </summary>
    public interface ISparklineDimensions
    {
        /// <summary>
        /// Gap in pixels between two sparkline bars.
        /// </summary>
        int SpaceBetweenBars { get; }
        /// <summary>
        /// Upper limit for one bar's width, so bars do not become too wide when there are only a
        /// few values.
        /// </summary>
        int MaximumBarWidth { get; }
        /// <summary>
        /// Space the sparkline may use inside the given kpi value.
        /// </summary>
        Size GetAvailableSize(KpiValueBaseVm parentValue);
    }
}
