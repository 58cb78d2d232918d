// Stand-in for Xamarin.AndroidX.RecyclerView: a RecyclerView shows one child per adapter item. Whenever
// the data changes (SetAdapter, Notify…) it asks the adapter for the view type of each position, takes
// a recycled holder of that type or asks OnCreateViewHolder for one, binds it with OnBindViewHolder and
// adds its item view. No layout: scroll positions are kept by the layout manager, sizes stay 0.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AndroidX.RecyclerView.Widget
{
    using Android.Content;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using View = Android.Views.View;

    /// <summary>
    /// Every adapter item gets a bound child view here, where RecyclerView creates and binds only
    /// the items its layout manager needs to fill the visible area.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        public const int Horizontal = 0;
        public const int NoPosition = -1;
        public const long NoId = -1;
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();
        private Adapter _adapter;
        private LayoutManager _layoutManager;
        private RecycledViewPool _pool = new RecycledViewPool();
        private bool _rebuilding;
        private bool _rebuildAgain;
        public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected RecyclerView(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual bool HasFixedSize { get; set; }
        /// <summary>
        /// Only SmoothScrollToPosition and StopScroll change this in the stub, so it never becomes
        /// ScrollStateDragging; in RecyclerView, touch drags set it too.
        /// </summary>
        public int ScrollState { get; private set; }

        public event EventHandler<InterceptTouchEventEventArgs> InterceptTouchEvent;

        public virtual Adapter GetAdapter() => _adapter;

        public virtual void SetAdapter(Adapter adapter)
        {
            if (_adapter == adapter)
            {
                return;
            }
            if (_adapter != null)
            {
                Clear();
                _adapter.Detach(this);
                _pool.Clear();
            }
            _adapter = adapter;
            if (adapter != null)
            {
                adapter.Attach(this);
                Rebuild();
            }
        }

        public virtual LayoutManager GetLayoutManager() => _layoutManager;

        public virtual void SetLayoutManager(LayoutManager layout)
        {
            if (_layoutManager != null)
            {
                _layoutManager.RecyclerView = null;
            }
            _layoutManager = layout;
            if (layout != null)
            {
                // RecyclerView throws IllegalArgumentException when the layout manager is already
                // attached to another RecyclerView; the stub moves it over without a check.
                layout.RecyclerView = this;
            }
        }

        /// <summary>Nothing animates, flings or draws decorations on the host.</summary>
        public virtual void SetItemAnimator(ItemAnimator animator)
        {
        }

        public virtual void AddItemDecoration(ItemDecoration decor)
        {
        }

        public virtual void AddOnScrollListener(OnScrollListener listener) => _scrollListeners.Add(listener);

        public virtual void RemoveOnScrollListener(OnScrollListener listener) => _scrollListeners.Remove(listener);

        public virtual void SetRecycledViewPool(RecycledViewPool pool) => _pool = pool ?? new RecycledViewPool();

        public virtual void ScrollToPosition(int position)
        {
            _layoutManager?.ScrollToPosition(position);
            DispatchOnScrolled(0, 0);
        }

        /// <summary>Settles on the position on the next turn of the main-thread queue.</summary>
        public virtual void SmoothScrollToPosition(int position)
        {
            if (_layoutManager == null)
            {
                return;
            }
            SetScrollState(ScrollStateSettling);
            Post(() =>
            {
                if (ScrollState != ScrollStateSettling)
                {
                    return;
                }
                _layoutManager?.ScrollToPosition(position);
                DispatchOnScrolled(0, 0);
                SetScrollState(ScrollStateIdle);
            });
        }

        public virtual void StopScroll() => SetScrollState(ScrollStateIdle);

        /// <summary>
        /// Always 0 in this stub; RecyclerView computes the offset from its layout manager.
        /// </summary>
        public virtual int ComputeHorizontalScrollOffset() => 0;

        /// <summary>
        /// Always null here, unlike RecyclerView, which returns the child whose bounds contain the
        /// point.
        /// </summary>
        public virtual View FindChildViewUnder(float x, float y) => null;

        /// <summary>
        /// A view that is not a child gives null here; RecyclerView throws IllegalArgumentException
        /// when the view has another parent.
        /// </summary>
        public virtual ViewHolder GetChildViewHolder(View child) => _holders.FirstOrDefault(h => h.ItemView == child);

        public virtual int GetChildAdapterPosition(View child) => GetChildViewHolder(child)?.BindingAdapterPosition ?? NoPosition;

        public virtual ViewHolder FindViewHolderForLayoutPosition(int position) => _holders.FirstOrDefault(h => h.LayoutPosition == position);

        public virtual void OnScrollStateChanged(int state)
        {
        }

        public virtual void OnScrolled(int dx, int dy)
        {
        }

        public override bool OnInterceptTouchEvent(MotionEvent e)
        {
            if (InterceptTouchEvent != null)
            {
                var args = new InterceptTouchEventEventArgs(true, e);
                InterceptTouchEvent(this, args);
                return args.Handled;
            }
            return false;
        }

        internal void SetScrollState(int state)
        {
            if (state == ScrollState)
            {
                return;
            }
            ScrollState = state;
            OnScrollStateChanged(state);
            foreach (var listener in _scrollListeners.ToList())
            {
                listener.OnScrollStateChanged(this, state);
            }
        }

        private void DispatchOnScrolled(int dx, int dy)
        {
            OnScrolled(dx, dy);
            foreach (var listener in _scrollListeners.ToList())
            {
                listener.OnScrolled(this, dx, dy);
            }
        }

        private void Clear()
        {
            foreach (var holder in _holders)
            {
                RemoveView(holder.ItemView);
                _adapter.OnViewRecycled(holder);
                holder.Position = NoPosition;
                _pool.PutRecycledView(holder);
            }
            _holders.Clear();
        }

        /// <summary>Recycles all holders, then creates or reuses and binds one per item.</summary>
        internal void Rebuild()
        {
            if (_rebuilding)
            {
                _rebuildAgain = true;
                return;
            }
            _rebuilding = true;
            try
            {
                do
                {
                    _rebuildAgain = false;
                    Clear();
                    var count = _adapter?.ItemCount ?? 0;
                    for (var position = 0; position < count; position++)
                    {
                        var viewType = _adapter.GetItemViewType(position);
                        var holder = _pool.GetRecycledView(viewType) ?? _adapter.CreateViewHolder(this, viewType);
                        _adapter.BindViewHolder(holder, position);
                        _holders.Add(holder);
                        AddView(holder.ItemView);
                    }
                    _layoutManager?.ClampPosition(count);
                }
                while (_rebuildAgain);
            }
            finally
            {
                _rebuilding = false;
            }
        }

        internal void Rebind(int positionStart, int itemCount)
        {
            foreach (var holder in _holders.Where(h => h.Position >= positionStart && h.Position < positionStart + itemCount).ToList())
            {
                _adapter.BindViewHolder(holder, holder.Position);
            }
        }

        internal void OnItemViewAttached(ViewHolder holder) => _adapter?.OnViewAttachedToWindow(holder);

        internal void OnItemViewDetached(ViewHolder holder) => _adapter?.OnViewDetachedFromWindow(holder);

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) =>
            new LayoutParams(LayoutSize(attrs, "layout_width"), LayoutSize(attrs, "layout_height"));

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            private View _itemView;

            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView), "itemView may not be null");
            }

            public View ItemView
            {
                get => _itemView;
                set
                {
                    if (_itemView != null)
                    {
                        _itemView.ViewAttachedToWindow -= OnAttached;
                        _itemView.ViewDetachedFromWindow -= OnDetached;
                    }
                    _itemView = value;
                    if (value != null)
                    {
                        value.ViewAttachedToWindow += OnAttached;
                        value.ViewDetachedFromWindow += OnDetached;
                    }
                }
            }

            internal int Position { get; set; } = NoPosition;
            public int BindingAdapterPosition => Position;
            /// <summary>
            /// Both positions return the last bound position; in RecyclerView they can differ while
            /// adapter updates wait for the next layout.
            /// </summary>
            public int LayoutPosition => Position;
            public int ItemViewType { get; internal set; }
            /// <summary>
            /// Always true in this stub, which has no SetIsRecyclable; in RecyclerView it can be
            /// turned off per holder.
            /// </summary>
            public bool IsRecyclable { get; private set; } = true;

            private void OnAttached(object sender, View.ViewAttachedToWindowEventArgs e) => (_itemView.Parent as RecyclerView)?.OnItemViewAttached(this);

            private void OnDetached(object sender, View.ViewDetachedFromWindowEventArgs e) => (_itemView.Parent as RecyclerView)?.OnItemViewDetached(this);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            private readonly List<RecyclerView> _recyclerViews = new List<RecyclerView>();

            protected Adapter()
            {
            }

            public abstract int ItemCount { get; }
            /// <summary>
            /// RecyclerView throws IllegalStateException when this changes while the adapter has
            /// registered observers; the stub accepts any change.
            /// </summary>
            public virtual bool HasStableIds { get; set; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads) => OnBindViewHolder(holder, position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => NoId;

            public virtual void OnViewRecycled(ViewHolder holder)
            {
            }

            public virtual void OnViewAttachedToWindow(ViewHolder holder)
            {
            }

            public virtual void OnViewDetachedFromWindow(ViewHolder holder)
            {
            }

            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView)
            {
            }

            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView)
            {
            }

            public ViewHolder CreateViewHolder(ViewGroup parent, int viewType)
            {
                // RecyclerView throws IllegalStateException when the returned item view already
                // has a parent; the stub does not check.
                var holder = OnCreateViewHolder(parent, viewType);
                holder.ItemViewType = viewType;
                return holder;
            }

            public void BindViewHolder(ViewHolder holder, int position)
            {
                holder.Position = position;
                OnBindViewHolder(holder, position, new List<Java.Lang.Object>());
            }

            /// <summary>
            /// Rebuilds at once; RecyclerView only requests a layout and rebinds on the next pass.
            /// It also throws when notified during a layout or scroll, where the stub instead
            /// repeats the rebuild.
            /// </summary>
            public void NotifyDataSetChanged() => _recyclerViews.ToList().ForEach(r => r.Rebuild());
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => _recyclerViews.ToList().ForEach(r => r.Rebind(positionStart, itemCount));
            /// <summary>
            /// Inserts, removes and moves rebuild every item here, where RecyclerView updates only
            /// the given range and animates it.
            /// </summary>
            public void NotifyItemRangeInserted(int positionStart, int itemCount) => NotifyDataSetChanged();
            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => NotifyDataSetChanged();
            public void NotifyItemMoved(int fromPosition, int toPosition) => NotifyDataSetChanged();

            internal void Attach(RecyclerView recyclerView)
            {
                _recyclerViews.Add(recyclerView);
                OnAttachedToRecyclerView(recyclerView);
            }

            internal void Detach(RecyclerView recyclerView)
            {
                _recyclerViews.Remove(recyclerView);
                OnDetachedFromRecyclerView(recyclerView);
            }
        }

        /// <summary>Keeps the scroll position; a view shows the item at that position.</summary>
        public abstract class LayoutManager : Java.Lang.Object
        {
            protected LayoutManager()
            {
            }

            protected LayoutManager(nint javaReference, JniHandleOwnership transfer)
                : base(javaReference, transfer)
            {
            }

            internal RecyclerView RecyclerView { get; set; }
            internal int Position { get; set; }

            public int ItemCount => RecyclerView?.GetAdapter()?.ItemCount ?? 0;

            public virtual void ScrollToPosition(int position) => Position = position;
            public virtual bool CanScrollHorizontally() => false;
            public virtual bool CanScrollVertically() => false;
            public virtual bool SupportsPredictiveItemAnimations() => false;

            internal void ClampPosition(int count) => Position = Math.Clamp(Position, 0, Math.Max(0, count - 1));
        }

        public class State : Java.Lang.Object
        {
        }

        public class RecycledViewPool : Java.Lang.Object
        {
            private readonly Dictionary<int, Stack<ViewHolder>> _scrap = new Dictionary<int, Stack<ViewHolder>>();
            private readonly Dictionary<int, int> _max = new Dictionary<int, int>();

            public virtual void SetMaxRecycledViews(int viewType, int max)
            {
                _max[viewType] = max;
                if (_scrap.TryGetValue(viewType, out var scrap))
                {
                    while (scrap.Count > max)
                    {
                        scrap.Pop();
                    }
                }
            }

            public virtual ViewHolder GetRecycledView(int viewType) =>
                _scrap.TryGetValue(viewType, out var scrap) && scrap.Count > 0 ? scrap.Pop() : null;

            public virtual void PutRecycledView(ViewHolder scrap)
            {
                if (!_scrap.TryGetValue(scrap.ItemViewType, out var stack))
                {
                    _scrap[scrap.ItemViewType] = stack = new Stack<ViewHolder>();
                }
                if (scrap.IsRecyclable && stack.Count < (_max.TryGetValue(scrap.ItemViewType, out var max) ? max : 5))
                {
                    stack.Push(scrap);
                }
            }

            public virtual void Clear() => _scrap.Clear();
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            protected OnScrollListener()
            {
            }

            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
            }

            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
            }
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) => outRect.Set(0, 0, 0, 0);
        }

        public abstract class ItemAnimator : Java.Lang.Object
        {
        }

        public abstract class OnFlingListener : Java.Lang.Object
        {
        }

        public class InterceptTouchEventEventArgs : TouchEventArgs
        {
            public InterceptTouchEventEventArgs(bool handled, MotionEvent e)
                : base(handled, e)
            {
            }
        }
    }

    public class DefaultItemAnimator : RecyclerView.ItemAnimator
    {
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context)
            : this(context, Vertical, false)
        {
        }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public LinearLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : this(context)
        {
        }

        protected LinearLayoutManager(nint javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// LinearLayoutManager throws IllegalArgumentException for an orientation other than
        /// Horizontal or Vertical; the stub stores any value.
        /// </summary>
        public virtual int Orientation { get; set; }
        public virtual bool ReverseLayout { get; set; }
        public virtual bool RecycleChildrenOnDetach { get; set; }

        public override bool CanScrollHorizontally() => Orientation == Horizontal;
        public override bool CanScrollVertically() => Orientation == Vertical;

        private int Shown => ItemCount == 0 ? RecyclerView.NoPosition : Position;

        /// <summary>
        /// All four return the one stored position, or NoPosition with no items, unlike
        /// LinearLayoutManager, which reports the range of visible children.
        /// </summary>
        public virtual int FindFirstCompletelyVisibleItemPosition() => Shown;
        public virtual int FindLastCompletelyVisibleItemPosition() => Shown;
        public virtual int FindFirstVisibleItemPosition() => Shown;
        public virtual int FindLastVisibleItemPosition() => Shown;

        /// <summary>
        /// The offset is ignored here; LinearLayoutManager places the item that many pixels from
        /// the start edge.
        /// </summary>
        public virtual void ScrollToPositionWithOffset(int position, int offset) => ScrollToPosition(position);

        protected virtual int GetExtraLayoutSpace(RecyclerView.State state) => 0;
    }

    public abstract class SnapHelper : RecyclerView.OnFlingListener
    {
        /// <summary>No fling reaches the host's lists: there is nothing to snap.</summary>
        public virtual void AttachToRecyclerView(RecyclerView recyclerView)
        {
        }

        public abstract int FindTargetSnapPosition(RecyclerView.LayoutManager layoutManager, int velocityX, int velocityY);
    }

    /// <summary>Snaps one page (item) on from the shown one, in the direction of the fling.</summary>
    public class PagerSnapHelper : SnapHelper
    {
        public PagerSnapHelper()
        {
        }

        public override int FindTargetSnapPosition(RecyclerView.LayoutManager layoutManager, int velocityX, int velocityY)
        {
            var count = layoutManager.ItemCount;
            if (count == 0)
            {
                return RecyclerView.NoPosition;
            }
            var velocity = layoutManager.CanScrollHorizontally() ? velocityX : velocityY;
            var target = layoutManager.Position + Math.Sign(velocity);
            return Math.Clamp(target, 0, count - 1);
        }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Vertical = 1;

        /// <summary>
        /// Context and orientation are ignored and Drawable starts null; DividerItemDecoration
        /// reads its divider from the theme's listDivider attribute.
        /// </summary>
        public DividerItemDecoration(Context context, int orientation)
        {
        }

        public virtual Drawable Drawable { get; set; }
    }

    public class ItemTouchHelper : RecyclerView.ItemDecoration
    {
        public const int Left = 4;
        public const int Right = 8;

        public ItemTouchHelper(Callback callback)
        {
        }

        /// <summary>No swipe or drag reaches the host's lists.</summary>
        public virtual void AttachToRecyclerView(RecyclerView recyclerView)
        {
        }

        public abstract class Callback : Java.Lang.Object
        {
            protected Callback()
            {
            }

            public static int MakeMovementFlags(int dragFlags, int swipeFlags) =>
                (swipeFlags | dragFlags) << 0 | swipeFlags << 8 | dragFlags << 16;

            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
        }
    }
}
