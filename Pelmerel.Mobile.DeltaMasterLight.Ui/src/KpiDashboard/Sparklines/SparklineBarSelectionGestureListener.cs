/*
 * Turns long presses over the sparkline bar list into bar selection and edge scrolling.
 * OnLongPress sets LongPressDetected, and HandleLongPress maps a touch into list coordinates,
 * selects the bar under it and, near either edge, requests a scroll by one bar. Scroll requests
 * are throttled to one per ScrollDelay. TouchEnded clears the long-press flag and the throttle for
 * the next gesture. Selection and scrolling leave this class only through the two settable
 * commands, each of which is skipped when null or refused by CanExecute.
 */
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using MvvmCross.Commands;
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Sparklines
{
    public class SparklineBarSelectionGestureListener : GestureDetector.SimpleOnGestureListener
    {
        /// <summary>
        /// Width of the strip at each side of the list where a held touch requests scrolling.
        /// </summary>
        public const int ScrollAreaWidth = 60;

        private readonly global::AndroidX.RecyclerView.Widget.RecyclerView _barsRecyclerView;
        private readonly LinearLayoutManager _layoutManager;

        public bool LongPressDetected { get; private set; }

        public IMvxCommand<int> SelectBarCommand { get; set; }
        public IMvxCommand<SparklineScrollState> ScrollBarsCommand { get; set; }

        /// <summary>
        /// Minimum time between scroll requests, so holding a finger in an edge strip steps through
        /// the bars at a steady pace instead of on every move event.
        /// </summary>
        public static readonly TimeSpan ScrollDelay = TimeSpan.FromSeconds(0.2);

        /// <summary>
        /// Last index sent to SelectBarCommand, with -1 meaning none. TouchEnded does not reset it,
        /// so a new gesture landing on the same bar sends no repeat selection.
        /// </summary>
        private int _lastSelectedBarIndex = -1;

        /// <summary>
        /// MinValue lets the first scroll check of a gesture pass immediately.
        /// </summary>
        private DateTime _lastScrollTime = DateTime.MinValue;

        public SparklineBarSelectionGestureListener(global::AndroidX.RecyclerView.Widget.RecyclerView barsRecyclerView,
            LinearLayoutManager layoutManager)
        {
            _barsRecyclerView = barsRecyclerView;
            _layoutManager = layoutManager;
        }

        public override bool OnDown(MotionEvent e)
        {
            // Claims the down event so that the rest of the gesture, including the long press, is
            // still reported.
            return true;
        }

        public override void OnLongPress(MotionEvent e)
        {
            // Feedback is given only when the list has it enabled, but it then ignores the
            // system-wide setting.
            if (_barsRecyclerView.HapticFeedbackEnabled)
            {
                _barsRecyclerView.PerformHapticFeedback(FeedbackConstants.LongPress, FeedbackFlags.IgnoreGlobalSetting);
            }

            LongPressDetected = true;

            base.OnLongPress(e);
        }

        public void TouchEnded()
        {
            LongPressDetected = false;
            _lastScrollTime = DateTime.MinValue;
        }

        public void HandleLongPress(MotionEvent e)
        {
            // TrackPoints have their origins located in the top left corner of the screen...
            // ...but we need them to be relative to our recyclerView in order to find its children
            // Additionally, for performance reasons, the recyclerView might only scale and translate 
            // its nodes instead of changing their sizes/origins
            // We therefore need to transform our TrackPoints with our recyclerView's matrix
            // This will also take the recyclerView's layout origin into account 
            e.Transform(_barsRecyclerView.Matrix);
            var touchX = (int)e.GetX();

            var hitRect = new Rect();
            // The drawing rectangle is in the list's own coordinates, matching the transformed
            // touch.
            _barsRecyclerView.GetDrawingRect(hitRect);

            // Selection runs before scrolling, so in an edge strip one event can both select the
            // bar under the finger and request a scroll.
            SelectBarIfPossible(touchX, hitRect);
            ScrollIfPossible(touchX, hitRect);
        }

        private void SelectBarIfPossible(int touchX, Rect hitRect)
        {
            var teachY = 1; // 0 doesn't seem to work

            // Only the horizontal position matters: a fixed y inside the list hits any bar column,
            // and touches left or right of the list select nothing here.
            if (!hitRect.Contains(touchX, teachY))
            {
                return;
            }

            var view = _barsRecyclerView.FindChildViewUnder(touchX, teachY);
            if (view == null)
            {
                return;
            }

            var viewHolder = _barsRecyclerView.GetChildViewHolder(view);
            if (viewHolder != null)
            {
                ExecuteSelectBarCommand(viewHolder.BindingAdapterPosition);
            }
        }

        private void ScrollIfPossible(int touchX, Rect hitRect)
        {
            var now = DateTime.UtcNow;
            // The timestamp is updated even when no edge strip is touched, so every call within
            // ScrollDelay of the last call that passed is skipped.
            if (now - _lastScrollTime < ScrollDelay)
            {
                return;
            }

            _lastScrollTime = now;

            // Left strip: with 4 as the first completely visible index, a touch at x 30 requests
            // ScrollRight(3). Index 0 leaves nothing to scroll, and the -1 returned when no item
            // is completely visible requests nothing either. A touch left of the list also selects
            // that first visible bar.
            if (touchX < ScrollAreaWidth)
            {
                var firstVisiblePositionScrease = _layoutManager.FindFirstCompletelyVisibleItemPosition();

                if (firstVisiblePositionScrease > 0)
                {
                    ExecuteScrollBarsCommand(SparklineScrollState.ScrollRight(firstVisiblePositionScrease - 1));
                }

                if (touchX < 0)
                {
                    ExecuteSelectBarCommand(firstVisiblePositionScrease);
                }
            }

            // Right strip, mirrored: with the list's right edge at 500, any x above 440 counts. If
            // the last completely visible index is 9 of 20 items, ScrollLeft(10) is requested, and
            // a touch past the right edge selects bar 9.
            if (touchX > hitRect.Right - ScrollAreaWidth)
            {
                var lastVisiblePositionIncrease = _layoutManager.FindLastCompletelyVisibleItemPosition();

                if (lastVisiblePositionIncrease < _barsRecyclerView.GetAdapter().ItemCount - 1)
                {
                    ExecuteScrollBarsCommand(SparklineScrollState.ScrollLeft(lastVisiblePositionIncrease + 1));
                }

                if (touchX > hitRect.Right)
                {
                    ExecuteSelectBarCommand(lastVisiblePositionIncrease);
                }
            }
        }

        private void ExecuteSelectBarCommand(int selectedIndex)
        {
            if (SelectBarCommand == null)
            {
                return;
            }

            // CanExecute is checked before the duplicate test, so a refused index never becomes
            // the remembered one.
            if (!SelectBarCommand.CanExecute(selectedIndex))
            {
                return;
            }

            // Repeated moves over the same bar send one selection, not one per event.
            if (_lastSelectedBarIndex == selectedIndex)
            {
                return;
            }

            _lastSelectedBarIndex = selectedIndex;

            SelectBarCommand.Execute(selectedIndex);
        }

        private void ExecuteScrollBarsCommand(SparklineScrollState state)
        {
            if (ScrollBarsCommand == null)
            {
                return;
            }

            if (!ScrollBarsCommand.CanExecute(state))
            {
                return;
            }

            ScrollBarsCommand.Execute(state);
        }

        /// <summary>
        /// Requests a scroll to a given bar through the same command and CanExecute check, without
        /// the throttle.
        /// </summary>
        public void ScrollToBar(int index, bool isRightScroll)
        {
            if (isRightScroll)
            {
                ExecuteScrollBarsCommand(SparklineScrollState.ScrollRight(index));
            }
            else
            {
                ExecuteScrollBarsCommand(SparklineScrollState.ScrollLeft(index));
            }
        }
    }
}
