using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Pelmerel.Mobile.Commons;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls
{
    /// <summary>
    /// Search field that reports a horizontal swipe across it through the Swipe event; the touches
    /// still reach the field as usual.
    /// </summary>
    [Register("pelmerel.mobile.deltamasterlight.ui.common.controls.swipeablesearchview")]
    public class SwipeableSearchView : SearchView
    {
        /// <summary>
        /// Horizontal distance in dp a gesture must cover, and more than its vertical distance, to
        /// count as a swipe.
        /// </summary>
        private const float SwipeMinDistanceDp = 50;

        private GestureDetector _gestureDetector;

        public event EventHandler<SwipeEventArgs> Swipe;

        public SwipeableSearchView(Context context) : base(context)
        {
            Init(context);
        }

        public SwipeableSearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context);
        }

        public SwipeableSearchView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init(context);
        }

        protected SwipeableSearchView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init(Context);
        }

        private void Init(Context context)
        {
            _gestureDetector = new GestureDetector(context, new SwipeGestureListener(this));
        }

        /// <summary>
        /// Sees every touch of the field and its children before they do.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            _gestureDetector.OnTouchEvent(e);
            return base.DispatchTouchEvent(e);
        }

        private void OnSwipe(SwipeDirection direction) => Swipe?.Invoke(this, new SwipeEventArgs(direction));

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Swipe = null;
            }
            base.Dispose(disposing);
        }

        public enum SwipeDirection
        {
            Left,
            Right
        }

        public class SwipeEventArgs : EventArgs
        {
            public SwipeEventArgs(SwipeDirection direction)
            {
                Direction = direction;
            }

            public SwipeDirection Direction { get; }
        }

        private class SwipeGestureListener : GestureDetector.SimpleOnGestureListener
        {
            private readonly SwipeableSearchView _owner;

            public SwipeGestureListener(SwipeableSearchView owner)
            {
                _owner = owner;
            }

            // Taking the down event is what lets the detector report the fling that follows.
            public override bool OnDown(MotionEvent e) => true;

            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                if (e1 == null || e2 == null)
                {
                    return false;
                }

                var distanceX = e2.GetX() - e1.GetX();
                var distanceY = e2.GetY() - e1.GetY();
                if (Math.Abs(distanceX) <= Math.Abs(distanceY) || Math.Abs(distanceX) < Util.GetPxFromDp(SwipeMinDistanceDp))
                {
                    return false;
                }

                _owner.OnSwipe(distanceX < 0 ? SwipeDirection.Left : SwipeDirection.Right);
                return true;
            }
        }
    }
}
