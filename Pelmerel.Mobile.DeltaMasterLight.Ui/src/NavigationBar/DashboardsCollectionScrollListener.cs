/*
 * Turns RecyclerView scroll callbacks into two events. StartedMoving is raised once when a user
 * drag first produces horizontal movement. Settled is raised when the list goes idle after
 * settling or such movement, and all three flags are then cleared for the next gesture.
 */
using System;
using AndroidX.RecyclerView.Widget;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.NavigationBar
{
    public class DashboardsCollectionScrollListener : RecyclerView.OnScrollListener
    {
        private bool _isSettling = false;
        private bool _isMoving = false;
        private bool _isDragging = false;
        public event EventHandler StartedMoving;
        public event EventHandler Settled;

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);

            // Example: the state changes to dragging and sets _isDragging, then the first callback
            // with dx 12 raises StartedMoving. Later callbacks skip it because _isMoving is
            // already true. A callback with dx 0 never raises it, so purely vertical scrolling
            // does not count.
            if (!_isMoving && _isDragging && dx != 0)
            {
                _isMoving = true;
                StartedMoving?.Invoke(this, EventArgs.Empty);
            }
        }

        public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
        {
            base.OnScrollStateChanged(recyclerView, newState);

            if (newState == RecyclerView.ScrollStateSettling)
            {
                _isSettling = true;
            }
            else if (newState == RecyclerView.ScrollStateIdle)
            {
                // A settle with no drag, such as a programmatic smooth scroll, still raises
                // Settled, because the settling state alone is enough.
                if (_isSettling || _isMoving)
                {
                    Settled?.Invoke(this, EventArgs.Empty);

                    _isSettling = false;
                    _isMoving = false;
                    _isDragging = false;
                }
            }
            else if (newState == RecyclerView.ScrollStateDragging && !_isDragging)
            {
                _isDragging = true;
            }
        }
    }
}
