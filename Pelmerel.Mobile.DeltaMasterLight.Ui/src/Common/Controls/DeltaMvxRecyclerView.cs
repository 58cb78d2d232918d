using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using MvvmCross.DroidX.RecyclerView;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls
{
    /// <summary>
    /// Base of the app's bindable lists. Subclasses reset their own state in DetachedFromWindow,
    /// which runs whenever the list leaves the window.
    /// </summary>
    [Register("pelmerel.mobile.deltamasterlight.ui.common.controls.deltamvxrecyclerview")]
    public class DeltaMvxRecyclerView : MvxRecyclerView
    {
        public DeltaMvxRecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public DeltaMvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public DeltaMvxRecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public DeltaMvxRecyclerView(Context context, IAttributeSet attrs, int defStyle, IMvxRecyclerAdapter adapter) : base(context, attrs, defStyle, adapter)
        {
        }

        protected override void OnDetachedFromWindow()
        {
            DetachedFromWindow();
            base.OnDetachedFromWindow();
        }

        /// <summary>
        /// Called when the list is detached from the window, before the base class handles it.
        /// </summary>
        protected virtual void DetachedFromWindow()
        {
        }
    }
}
