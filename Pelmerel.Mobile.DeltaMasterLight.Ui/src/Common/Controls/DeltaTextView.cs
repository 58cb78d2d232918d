using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls
{
    /// <summary>
    /// The app's text view: the type its layouts and cells use for every label, so labels can be
    /// found and styled as one kind.
    /// </summary>
    [Register("pelmerel.mobile.deltamasterlight.ui.common.controls.deltatextview")]
    public class DeltaTextView : TextView
    {
        public DeltaTextView(Context context) : base(context)
        {
        }

        public DeltaTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public DeltaTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public DeltaTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected DeltaTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
