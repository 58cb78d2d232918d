/*
 * Limits paging in the KPI container to one item per fling. The standard snap target is computed
 * first, then clamped to the neighbour of the cell's SelectedScrollPosition.
 */
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.PagerSnapHelpers;

[Register("pelmerel.mobile.deltamasterlight.ui.common.pagersnaphelpers.scrollbyonekpicontainerpagersnaphelper")]
public class ScrollByOneKpiContainerPagerSnapHelper : PagerSnapHelper
{
    private readonly KpiContainerCell _kpiContainerCell;

    public ScrollByOneKpiContainerPagerSnapHelper(KpiContainerCell kpiContainerCell)
    {
        _kpiContainerCell = kpiContainerCell;
    }

    public override int FindTargetSnapPosition(RecyclerView.LayoutManager? layoutManager, int velocityX, int velocityY)
    {
        int position = base.FindTargetSnapPosition(layoutManager, velocityX, velocityY);
        int selectedPosition = _kpiContainerCell.SelectedScrollPosition;
        if (selectedPosition == -1)
        {
            return position;
        }

        // For example, with selected 4, a base target of 7 gives 5, a target of 1 gives 3, and a
        // target of 4 stays 4. With -1 nothing is selected and the base target is kept.
        if (position < selectedPosition)
        {
            return selectedPosition - 1;
        }
        if (position > selectedPosition)
        {
            return selectedPosition + 1;
        }
        return selectedPosition;
    }
}
