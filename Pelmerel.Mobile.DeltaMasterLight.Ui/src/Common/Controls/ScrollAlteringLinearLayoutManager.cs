/*
 * LinearLayoutManager whose scrolling can be switched off at runtime through CanScroll. Each axis
 * still needs the base manager to allow it, so clearing the flag blocks both axes while setting it
 * restores only the axis the orientation supports.
 */
using Android.Content;
using Android.Util;
using AndroidX.RecyclerView.Widget;
using static Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews.Ui;
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;

public class ScrollAlteringLinearLayoutManager : LinearLayoutManager
{
    /// <summary>
    /// If set does not alter the scroll behaviour. If not it disables it
    /// </summary>
    public bool CanScroll { get; set; } = true;

    public ScrollAlteringLinearLayoutManager(Context context) : base(context)
    { }

    public ScrollAlteringLinearLayoutManager(Context context, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
    {}

    public ScrollAlteringLinearLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
    {}

    protected ScrollAlteringLinearLayoutManager(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
    {}

    public override bool CanScrollHorizontally()
    {
        // Scrolling is allowed only when both CanScroll and the base orientation allow it.
        return CanScroll && base.CanScrollHorizontally();
    }

    public override bool CanScrollVertically()
    {
        return CanScroll && base.CanScrollVertically();
    }
}
