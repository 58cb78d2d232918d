/*
 * Gives the layouts a plain view type under its registered Java name. Each constructor only passes
 * its arguments on to the matching View constructor and adds no behaviour of its own.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls
{
    /// <summary>
    /// Plain view for borders and backgrounds in the layouts; its colour is bound from the view
    /// model.
    /// </summary>
    [Register("pelmerel.mobile.deltamasterlight.ui.common.controls.baseview")]
    public class BaseView : View
    {
        public BaseView(Context context) : base(context)
        {
        }

        /// <summary>
        /// Used when a layout inflates the view, with the attributes written there.
        /// </summary>
        public BaseView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public BaseView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public BaseView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        /// <summary>
        /// Lets the runtime wrap an existing Java instance of this view in a managed object.
        /// </summary>
        protected BaseView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
