/*
 * A RecyclerView that tracks whether a scroll it was touched for is dragging or settling, and
 * raises callbacks when that movement starts and ends. OnScrollStateChanged updates two flags from
 * the scroll state and fires StartedToMove on the first drag and MaybeNotifySnapPositionChange on
 * the next idle. Each constructor builds a gesture detector and its listener, which callers read
 * through the properties. Detaching or disposing clears the state or callbacks.
 */
using System;
using Android.Content;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Android.Util;
using Android.Views;
using MvvmCross.DroidX.RecyclerView;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls
{
    [Register("pelmerel.mobile.deltamasterlight.ui.common.controls.scrollresponsivemvxrecyclerview")]	
    public class ScrollResponsiveMvxRecyclerView : TouchDownXCoordinateMvxRecyclerView
    {
        private GestureDetector _gestureDetector;
        private ScrollAxisResponsiveGestureListener _gestureListener;

        /// <summary>
        /// Both flags are cleared together, on idle after movement or on detach, so they never
        /// outlive one scroll.
        /// </summary>
        protected bool _isMoving;
        protected bool _isSettling;

        public GestureDetector GestureDetector
        {
            get
            {
                return _gestureDetector;
            }
        }
        public ScrollAxisResponsiveGestureListener GestureListener
        {
            get
            {
                return _gestureListener;
            }
        }
        public bool DoesAnyMovement
        {
            get
            {
                // True from the first drag or settling state until the following idle state.
                return _isMoving || _isSettling;
            }
        }

        public ScrollResponsiveMvxRecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }
        public ScrollResponsiveMvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }
        public ScrollResponsiveMvxRecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init();
        }
        public ScrollResponsiveMvxRecyclerView(Context context, IAttributeSet attrs, int defStyle, IMvxRecyclerAdapter adapter) : base(context, attrs, defStyle, adapter)
        {
            Init();
        }

        void Init()
        {
            _gestureListener = new ScrollAxisResponsiveGestureListener();
            _gestureDetector = new GestureDetector(Context, _gestureListener);
        }

        /// <summary>
        /// A listener whose Java handle is zero is replaced before use; the detector is rebuilt in
        /// every case so it wraps the current listener.
        /// </summary>
        public void RefreshGestureDetector()
        {
            if (GestureListener.Handle == IntPtr.Zero)
            {
                _gestureListener = new ScrollAxisResponsiveGestureListener();
            }
            _gestureDetector = new GestureDetector(Context, GestureListener);
        }


        /// <summary>
        /// Resetting the flags keeps a reattached view from reporting stale movement or firing the
        /// snap callback on its first idle.
        /// </summary>
        protected override void DetachedFromWindow()
        {
            _isMoving = false;
            _isSettling = false;

            base.DetachedFromWindow();
        }

        public override void OnScrollStateChanged(int state)
        {
            // There are also NestedScrollView's that manage scrolling their child, which is the actual RecyclerView.
            // We don't want them to call Started / Stopped events, so abort if we were not touched personally.
            if (Handle != touchedRecycler)
                return;

            if (state == RecyclerView.ScrollStateSettling)
            {
                _isSettling = true;
            }

            // Example: Dragging fires StartedToMove once, Settling sets _isSettling, then Idle
            // fires MaybeNotifySnapPositionChange once and clears both. Settling then Idle without
            // a drag still fires the snap callback but not StartedToMove.
            if(state == RecyclerView.ScrollStateIdle)
            {
                if(_isSettling || _isMoving)
                {
                    this.MaybeNotifySnapPositionChange?.Invoke(this);
                    _isSettling = false;
                    _isMoving = false;
                }
            } else if(state == RecyclerView.ScrollStateDragging)
            {
                // Repeated dragging states within one gesture raise StartedToMove only once.
                if(!_isMoving)
                {
                    this.StartedToMove?.Invoke(this);
                    _isMoving = true;
                }
            }
        }
        
        public Action<DeltaMvxRecyclerView> StartedToMove { get; set; }

        public Action<DeltaMvxRecyclerView> MaybeNotifySnapPositionChange { get; set; }

        protected override void Dispose(bool disposing)
        {
            // Clearing the callbacks drops this view's references to their targets.
            if (disposing)
            {
                MaybeNotifySnapPositionChange = null;
                StartedToMove = null;
            }
            base.Dispose(disposing);
        }
    }
}
