using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls
{
    /// <summary>
    /// Swipe handling for lists of SlidableButtonMenuMvxViewHolder rows: a swipe to the left opens
    /// the row's menu (its delete button) and closes the menus of the other rows, a swipe to the
    /// right closes it. Rows without a visible menu button cannot be swiped; nothing can be dragged.
    /// </summary>
    public class SwipeDeleteHelper : ItemTouchHelper.Callback
    {
        private readonly TouchDownXCoordinateMvxRecyclerView _recyclerView;

        /// <param name="recyclerView">The list whose other rows are reset; with null only the
        /// swiped row changes.</param>
        public SwipeDeleteHelper(TouchDownXCoordinateMvxRecyclerView recyclerView)
        {
            _recyclerView = recyclerView;
        }

        public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            if (viewHolder is SlidableButtonMenuMvxViewHolder holder && holder.MenuButton.Visibility == ViewStates.Visible)
            {
                return MakeMovementFlags(0, ItemTouchHelper.Left | ItemTouchHelper.Right);
            }
            return 0;
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target) => false;

        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            if (viewHolder is not SlidableButtonMenuMvxViewHolder holder)
            {
                return;
            }

            if (direction == ItemTouchHelper.Left)
            {
                ResetOtherRows(holder);
                holder.OpenMenu();
            }
            else
            {
                holder.ResetView(holder);
            }
        }

        private void ResetOtherRows(SlidableButtonMenuMvxViewHolder currentViewHolder)
        {
            if (_recyclerView == null)
            {
                return;
            }

            for (var i = 0; i < _recyclerView.ChildCount; i++)
            {
                if (_recyclerView.GetChildViewHolder(_recyclerView.GetChildAt(i)) is SlidableButtonMenuMvxViewHolder other
                    && other != currentViewHolder)
                {
                    other.ResetView(currentViewHolder);
                }
            }
        }
    }
}
