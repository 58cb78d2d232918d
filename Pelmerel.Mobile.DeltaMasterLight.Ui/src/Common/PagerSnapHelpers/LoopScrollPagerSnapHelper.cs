/*
 * Pager snap helper that defers to the loop-scroll adapter. When the adapter's ScrollEndPosition
 * is zero or more, flings snap to that position; otherwise the standard PagerSnapHelper target is
 * used.
 */
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.PagerSnapHelpers;

[Register("pelmerel.mobile.deltamasterlight.ui.common.pagersnaphelpers.scrollbyonedeviationpagersnaphelper")]
public class LoopScrollPagerSnapHelper : PagerSnapHelper
{
    private readonly LoopScrollRecyclerAdapter _loopScrollRecyclerAdapter;

    public LoopScrollPagerSnapHelper(LoopScrollRecyclerAdapter loopScrollRecyclerAdapter)
    {
        _loopScrollRecyclerAdapter = loopScrollRecyclerAdapter;
    }

    public override int FindTargetSnapPosition(RecyclerView.LayoutManager? layoutManager, int velocityX, int velocityY)
    {
        // A value of -1 marks no pending end position; any value from 0 upward overrides
        // velocity-based snapping.
        if (_loopScrollRecyclerAdapter.ScrollEndPosition > -1)
        {
            return _loopScrollRecyclerAdapter.ScrollEndPosition;
        }
        return base.FindTargetSnapPosition(layoutManager, velocityX, velocityY);
    }
}
