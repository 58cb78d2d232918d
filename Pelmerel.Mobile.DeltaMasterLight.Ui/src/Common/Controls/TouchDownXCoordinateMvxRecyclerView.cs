/*
 * Records the x coordinate of each touch-down before the base interception runs, and keeps the
 * native handle of the last instance touched in a static field that all instances share.
 * Visibility changes are passed to an optional callback after they are applied. Disposal clears
 * the shared handle if it still names this view.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using MvvmCross.DroidX.RecyclerView;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls
{
	[Register("pelmerel.mobile.deltamasterlight.ui.common.controls.touchdownxcoordinatemvxrecyclerview")]
	public class TouchDownXCoordinateMvxRecyclerView : DeltaMvxRecyclerView
    {
        public static nint touchedRecycler;
        public float LastDownX { get; set; }

        public TouchDownXCoordinateMvxRecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public TouchDownXCoordinateMvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TouchDownXCoordinateMvxRecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public TouchDownXCoordinateMvxRecyclerView(Context context, IAttributeSet attrs, int defStyle, IMvxRecyclerAdapter adapter) : base(context, attrs, defStyle, adapter)
        {
        }
        public override ViewStates Visibility { get => base.Visibility;
            set
            {
                base.Visibility = value;
                // Called for every visibility value, not only Invisible.
                OnSetToInvisible?.Invoke(value);
            }
        }
        public Action<ViewStates> OnSetToInvisible { get; set; }
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {

            if (ev.Action == MotionEventActions.Down)
            {
                // Both values are set before the base call, so they are recorded whether or not
                // the gesture is intercepted.
                touchedRecycler = this.PeerReference.Handle;
                LastDownX = ev.GetX();
            }
            return base.OnInterceptTouchEvent(ev);
        }

        protected override void Dispose(bool disposing)
        {
            // The handle is compared only while the peer is still valid.
            if (this.PeerReference.IsValid)
            {
                // Leaves the handle alone if another recycler was touched since.
                if (touchedRecycler == this.PeerReference.Handle)
                {
                    touchedRecycler = 0;
                }

                OnSetToInvisible = null;
            }
            base.Dispose(disposing);
        }

    }
}
