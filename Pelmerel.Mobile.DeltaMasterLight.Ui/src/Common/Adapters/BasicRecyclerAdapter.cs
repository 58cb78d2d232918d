using AndroidX.RecyclerView.Widget;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters
{
    /// <summary>
    /// Adapter of the horizontal pagers that follows the scrolling of its list: whether the user
    /// is dragging it, the offset the drag started from, and the position the last scroll settled
    /// on (set by the cell; -1 for none, which every new drag restores).
    /// </summary>
    [Android.Runtime.Register("pelmerel.mobile.deltamasterlight.ui.common.adapters.basicrecycleradapter")]
    public class BasicRecyclerAdapter : MvxRecyclerAdapter
    {
        private readonly ScrollStateListener _scrollStateListener;

        public BasicRecyclerAdapter(IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
            _scrollStateListener = new ScrollStateListener(this);
        }

        public bool IsDragging { get; private set; }

        public int ScrollStartOffset { get; private set; }

        public int ScrollEndPosition { get; set; } = -1;

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            recyclerView.AddOnScrollListener(_scrollStateListener);
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            recyclerView.RemoveOnScrollListener(_scrollStateListener);
            base.OnDetachedFromRecyclerView(recyclerView);
        }

        private void OnScrollStateChanged(RecyclerView recyclerView, int newState)
        {
            if (newState == RecyclerView.ScrollStateDragging)
            {
                // A new drag starts from where the list is now; the old settle position no longer
                // applies.
                IsDragging = true;
                ScrollStartOffset = recyclerView.ComputeHorizontalScrollOffset();
                ScrollEndPosition = -1;
            }
            else
            {
                IsDragging = false;
            }
        }

        private class ScrollStateListener : RecyclerView.OnScrollListener
        {
            private readonly BasicRecyclerAdapter _adapter;

            public ScrollStateListener(BasicRecyclerAdapter adapter)
            {
                _adapter = adapter;
            }

            public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
                base.OnScrollStateChanged(recyclerView, newState);
                _adapter.OnScrollStateChanged(recyclerView, newState);
            }
        }
    }
}
