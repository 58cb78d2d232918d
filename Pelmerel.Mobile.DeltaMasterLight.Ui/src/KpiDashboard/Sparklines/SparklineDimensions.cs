/*
 * Supplies sparkline sizes in pixels. Bar spacing and maximum bar width from the base class are
 * converted from dp and rounded, and the two sparkline areas are derived from the tablet or screen
 * width and the KPI table's fixed column heights.
 */
using System;
using System.Drawing;
using Android.App;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.Commons.Core.Device;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using MvvmCross;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Sparklines
{
    /// <summary>
    /// SparklineDimensions that helps to calculate some required dimensions that the SparklineVolume cannot calculate on its own.
    /// </summary>
    public class SparklineDimensions : SparklineDimensionsBase
    {
        public SparklineDimensions(DeviceInfo deviceInfo) : base(deviceInfo)
        {
        }

        /// <summary>
        /// Rounded to whole pixels because spacing and widths are ints; a value converting to 5.25
        /// px gives 5.
        /// </summary>
        public override int SpaceBetweenBars => (int)Math.Round(Util.GetPxFromDp(base.SpaceBetweenBars));

        public override int MaximumBarWidth => (int)Math.Round(Util.GetPxFromDp(base.MaximumBarWidth));

        protected override Size GetSizeForValueGroupSparkline()
        {
            // The sparkline area starts from 435 dp on tablets and from the full screen width
            // otherwise.
            var csSparklineView =
                _deviceIdiom == DeviceIdiom.Tablet ? Util.GetPxFromDp(435f) : CommonViews.Ui.ScreenWidth;
            var marginInPx = Application.Context.Resources.GetDimension(Resource.Dimension.kpidashboard_kpi_table_margin);
            var tableKpiGroupTextViewPaddingInPx = Util.GetPxFromDp(16.9f);
            var tableVerticalBordersWidthInPx = Util.GetPxFromDp(1f);

            // If the area is 1000 px, 110 dp converts to 220 px and 1 dp to 2 px, the width is
            // 1000 - 240 - 220 - 4 = 536.
            var availableWidth = csSparklineView - csSparklineView * 0.24 -
                                 Util.GetPxFromDp(110f) -
                                 2 * tableVerticalBordersWidthInPx;

            // The value group's fixed column height, minus the table margin at top and bottom and
            // the height of a text view sized for 16.9 dp.
            var availableHeight = KpiTableKpiGroupColumnAdapter.SummedFixValuesForValueGroup -
                                  2 * marginInPx -
                                  KpiTableKpiGroupColumnAdapter.GetTextViewHeightByTextSizeInPx(
                                      tableKpiGroupTextViewPaddingInPx);

            return new Size((int)Math.Round(availableWidth), (int)Math.Round(availableHeight));
        }

        protected override Size GetSizeForElementSparkline()
        {
            var csSparklineView =
                _deviceIdiom == DeviceIdiom.Tablet ? Util.GetPxFromDp(435f) : CommonViews.Ui.ScreenWidth;
            var tableVerticalBordersWidthInPx = Util.GetPxFromDp(1f);
            var marginInPx = Application.Context.Resources.GetDimension(Resource.Dimension.kpidashboard_kpi_table_margin);

            // Same as the value group width but subtracting 23 percent instead of 24, so the
            // example above gives 546 instead of 536.
            var availableWidth = csSparklineView - csSparklineView * 0.23 -
                                 Util.GetPxFromDp(110f) -
                                 2 * tableVerticalBordersWidthInPx;

            // Unlike the value group height, this adds a text view height for 31 dp to the
            // element's fixed height before subtracting both margins.
            var availableHeight =
                KpiTableKpiGroupColumnAdapter.SummedFixValuesForElement +
                KpiTableKpiGroupColumnAdapter.GetTextViewHeightByTextSizeInPx(
                    Util.GetPxFromDp(31f)) -
                2 * marginInPx;

            return new Size((int)Math.Round(availableWidth), (int)Math.Round(availableHeight));
        }
    }
}
