/*
 * Layout manager that can make the RecyclerView lay out items well beyond the visible area, by
 * default four screen heights, or four screen widths for a horizontal list built with the
 * orientation constructor. Whether that extra space is used is decided by a static switch shared
 * by every instance and on by default; when it is off the base amount applies. Children are
 * recycled on detach and predictive item animations are turned off.
 */
using Android.Content;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using static Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews.Ui;
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;

[Register("pelmerel.mobile.deltamasterlight.ui.common.controls.prefetchinglayoutmanager")]
public class PreFetchingLayoutManager : ScrollAlteringLinearLayoutManager
{
    /// <summary>
    /// Efficency saving available if extraspace equals 0
    /// </summary>
    public static bool IsExtraSpaceLarge
    {
        get
        {
            return _isExtraSpaceLarge;
        }
    }

    /// <summary>
    /// Read at construction, e.g. a 2000 px tall screen gives 8000 px.
    /// </summary>
    private int _defaultExtraLayoutSpace = CommonViews.Ui.ScreenHeight * 4;
    private int _extraLayoutSpace = -1;

    public PreFetchingLayoutManager(Context context) : base(context)
    {
        RecycleChildrenOnDetach = true;
        _extraLayoutSpace = _defaultExtraLayoutSpace;
    }

    public PreFetchingLayoutManager(Context context, int extraLayoutSpace) : base(context)
    {
        RecycleChildrenOnDetach = true;
        _extraLayoutSpace = extraLayoutSpace;
    }

    public PreFetchingLayoutManager(Context context, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
    {
        RecycleChildrenOnDetach = true;

        if (orientation == Horizontal)
        {
            _defaultExtraLayoutSpace = CommonViews.Ui.ScreenWidth * 4;
        }

        _extraLayoutSpace = _defaultExtraLayoutSpace;
    }

    public PreFetchingLayoutManager(Context context, int orientation, bool reverseLayout, int extraLayoutSpace) : base(context, orientation, reverseLayout)
    {
        RecycleChildrenOnDetach = true;
        _extraLayoutSpace = extraLayoutSpace;
    }

    /// <summary>
    /// Static, so it changes every manager, existing or new, from its next layout on.
    /// </summary>
    public static void SetExtraLargeLayoutSpace()
    {
        _isExtraSpaceLarge = true;
    }

    public static void SetNormalLayoutSpace()
    {
        _isExtraSpaceLarge = false;
    }

    [Obsolete("deprecated")]
    protected override int GetExtraLayoutSpace(RecyclerView.State state)
    {
        // When the switch is off the base value is returned instead of the stored extra space.
        if (_isExtraSpaceLarge)
            return _extraLayoutSpace;
        else
            return base.GetExtraLayoutSpace(state);
    }

    public override bool SupportsPredictiveItemAnimations()
    {
        // returns false so no scrolling is done when a new value moves the recycler view, e.g. when a new bookmark is added
        return false;
    }

    private static bool _isExtraSpaceLarge = true;
}
