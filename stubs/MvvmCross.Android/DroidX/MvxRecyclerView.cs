// Stand-in for MvvmCross.DroidX.RecyclerView: the bindable RecyclerView, its adapter, view holder and template
// selectors. The adapter shows ItemsSource, follows its collection changes and gives each holder its item as
// data context; holders raise item clicks to the adapter's ItemClick/ItemLongClick commands.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.DroidX.RecyclerView.ItemTemplates
{
    public interface IMvxTemplateSelector
    {
        int GetItemViewType(object forItemObject);
        int GetItemLayoutId(int fromViewType);
    }

    /// <summary>One layout for every item.</summary>
    public class MvxDefaultTemplateSelector : IMvxTemplateSelector
    {
        private readonly int _itemTemplateId;

        public MvxDefaultTemplateSelector(int itemTemplateId)
        {
            _itemTemplateId = itemTemplateId;
        }

        public int GetItemViewType(object forItemObject) => _itemTemplateId;

        public int GetItemLayoutId(int fromViewType) => _itemTemplateId;
    }
}

namespace MvvmCross.DroidX.RecyclerView
{
    using AndroidRecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

    public interface IMvxRecyclerAdapter
    {
        IEnumerable ItemsSource { get; set; }
        IMvxTemplateSelector ItemTemplateSelector { get; set; }
        ICommand ItemClick { get; set; }
        ICommand ItemLongClick { get; set; }
    }

    public class MvxRecyclerAdapter : AndroidRecyclerView.Adapter, IMvxRecyclerAdapter
    {
        private IEnumerable _itemsSource;
        private INotifyCollectionChanged _observedCollection;

        /// <param name="bindingContext">The context whose layout inflater the item views use (the parent's context's when null).</param>
        public MvxRecyclerAdapter(IMvxAndroidBindingContext bindingContext)
        {
            BindingContext = bindingContext;
        }

        public IMvxAndroidBindingContext BindingContext { get; }

        public ICommand ItemClick { get; set; }

        public ICommand ItemLongClick { get; set; }

        public IMvxTemplateSelector ItemTemplateSelector { get; set; }

        public virtual IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (ReferenceEquals(_itemsSource, value))
                    return;
                if (_observedCollection != null)
                    _observedCollection.CollectionChanged -= OnItemsSourceCollectionChanged;
                _itemsSource = value;
                _observedCollection = value as INotifyCollectionChanged;
                // This stub subscribes with a strong handler, so the collection keeps the adapter
                // alive until ItemsSource changes or the adapter is disposed. MvvmCross's adapter
                // uses a weak subscription instead.
                if (_observedCollection != null)
                    _observedCollection.CollectionChanged += OnItemsSourceCollectionChanged;
                NotifyDataSetChanged();
            }
        }

        public override int ItemCount => _itemsSource.Count();

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            => MvxMainThread.Run(() => NotifyDataSetChanged(e));

        private void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    NotifyItemRangeInserted(e.NewStartingIndex, e.NewItems.Count);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    NotifyItemRangeRemoved(e.OldStartingIndex, e.OldItems.Count);
                    break;
                case NotifyCollectionChangedAction.Replace when e.NewItems.Count == e.OldItems.Count && e.NewStartingIndex >= 0:
                    NotifyItemRangeChanged(e.NewStartingIndex, e.NewItems.Count);
                    break;
                // A move of two or more items falls through to a full refresh here. MvvmCross's
                // adapter reports a NotifyItemMoved for each moved item.
                case NotifyCollectionChangedAction.Move when e.NewItems.Count == 1:
                    NotifyItemMoved(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                default:
                    NotifyDataSetChanged();
                    break;
            }
        }

        public virtual object GetItem(int viewPosition) => _itemsSource.ElementAt(viewPosition);

        public override int GetItemViewType(int position)
            => ItemTemplateSelector?.GetItemViewType(GetItem(position))
                ?? throw new InvalidOperationException("The adapter has no ItemTemplateSelector");

        public override AndroidRecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext?.LayoutInflaterHolder);
            return new MvxRecyclerViewHolder(InflateViewForHolder(parent, viewType, itemBindingContext), itemBindingContext)
            {
                Id = viewType
            };
        }

        protected virtual View InflateViewForHolder(ViewGroup parent, int viewType, IMvxAndroidBindingContext bindingContext)
        {
            var layoutId = ItemTemplateSelector?.GetItemLayoutId(viewType)
                ?? throw new InvalidOperationException("The adapter has no ItemTemplateSelector");
            return bindingContext.BindingInflate(layoutId, parent, false);
        }

        public override void OnBindViewHolder(AndroidRecyclerView.ViewHolder holder, int position)
        {
            if (holder is not MvxRecyclerViewHolder viewHolder)
                return;
            viewHolder.DataContext = GetItem(position);
            viewHolder.Click -= OnItemViewClick;
            viewHolder.Click += OnItemViewClick;
            viewHolder.LongClick -= OnItemViewLongClick;
            viewHolder.LongClick += OnItemViewLongClick;
        }

        public override void OnViewAttachedToWindow(AndroidRecyclerView.ViewHolder holder)
        {
            base.OnViewAttachedToWindow(holder);
            (holder as MvxRecyclerViewHolder)?.OnAttachedToWindow();
        }

        public override void OnViewDetachedFromWindow(AndroidRecyclerView.ViewHolder holder)
        {
            (holder as MvxRecyclerViewHolder)?.OnDetachedFromWindow();
            base.OnViewDetachedFromWindow(holder);
        }

        /// <summary>A recycled holder gives up its data context and this adapter's click handlers: pools are shared between adapters.</summary>
        public override void OnViewRecycled(AndroidRecyclerView.ViewHolder holder)
        {
            if (holder is MvxRecyclerViewHolder viewHolder)
            {
                viewHolder.Click -= OnItemViewClick;
                viewHolder.LongClick -= OnItemViewLongClick;
                viewHolder.OnViewRecycled();
            }
            base.OnViewRecycled(holder);
        }

        private void OnItemViewClick(object sender, EventArgs e) => ExecuteCommandOnItem(ItemClick, sender);

        private void OnItemViewLongClick(object sender, EventArgs e) => ExecuteCommandOnItem(ItemLongClick, sender);

        private static void ExecuteCommandOnItem(ICommand command, object holder)
        {
            var item = (holder as MvxRecyclerViewHolder)?.DataContext;
            if (command != null && item != null && command.CanExecute(item))
                command.Execute(item);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _observedCollection != null)
            {
                _observedCollection.CollectionChanged -= OnItemsSourceCollectionChanged;
                _observedCollection = null;
            }
            base.Dispose(disposing);
        }
    }

    public class MvxRecyclerViewHolder : AndroidRecyclerView.ViewHolder, IMvxBindingContextOwner
    {
        private object _cachedDataContext;

        public MvxRecyclerViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView)
        {
            BindingContext = context;
            itemView.Click += (s, e) => Click?.Invoke(this, EventArgs.Empty);
            itemView.LongClick += (s, e) =>
            {
                e.Handled = LongClick != null;
                LongClick?.Invoke(this, EventArgs.Empty);
            };
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public int Id { get; set; } = -1;

        public event EventHandler<EventArgs> Click;

        public event EventHandler<EventArgs> LongClick;

        /// <summary>A holder detached from the window gives up its data context and takes it back when attached again.</summary>
        public virtual void OnAttachedToWindow()
        {
            if (_cachedDataContext != null && DataContext == null)
                DataContext = _cachedDataContext;
            _cachedDataContext = null;
        }

        public virtual void OnDetachedFromWindow()
        {
            _cachedDataContext = DataContext;
            DataContext = null;
        }

        public virtual void OnViewRecycled()
        {
            _cachedDataContext = null;
            DataContext = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                BindingContext?.ClearAllBindings();
            base.Dispose(disposing);
        }
    }

    public class MvxRecyclerView : AndroidRecyclerView
    {
        public MvxRecyclerView(Context context, IAttributeSet attrs) : this(context, attrs, 0, new MvxRecyclerAdapter(null))
        {
        }

        public MvxRecyclerView(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs, defStyle, new MvxRecyclerAdapter(null))
        {
        }

        /// <summary>
        /// MvvmCross builds the item template selector from the layout's template attributes. This
        /// stub reads nothing from attrs, so ItemTemplateId or ItemTemplateSelector must be set
        /// before items are shown, or GetItemViewType throws. A null adapter leaves the view with
        /// no layout manager.
        /// </summary>
        public MvxRecyclerView(Context context, IAttributeSet attrs, int defStyle, IMvxRecyclerAdapter adapter)
            : base(context, attrs, defStyle)
        {
            if (adapter == null)
                return;
            if (GetLayoutManager() == null)
                SetLayoutManager(new LinearLayoutManager(context));
            Adapter = adapter;
        }

        protected MvxRecyclerView(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>Setting a new adapter carries the items, template selector and item commands over from the old one.</summary>
        public new IMvxRecyclerAdapter Adapter
        {
            get => GetAdapter() as IMvxRecyclerAdapter;
            set
            {
                var existing = Adapter;
                if (ReferenceEquals(existing, value))
                    return;
                if (value != null && existing != null)
                {
                    value.ItemsSource ??= existing.ItemsSource;
                    value.ItemTemplateSelector = existing.ItemTemplateSelector ?? value.ItemTemplateSelector;
                    value.ItemClick ??= existing.ItemClick;
                    value.ItemLongClick ??= existing.ItemLongClick;
                }
                SetAdapter((Adapter)value);
                if (existing != null)
                    existing.ItemsSource = null;
            }
        }

        public IEnumerable ItemsSource
        {
            get => Adapter?.ItemsSource;
            set => SetOnAdapter(a => a.ItemsSource = value);
        }

        public int ItemTemplateId
        {
            set => SetOnAdapter(a => a.ItemTemplateSelector = new MvxDefaultTemplateSelector(value));
        }

        public IMvxTemplateSelector ItemTemplateSelector
        {
            get => Adapter?.ItemTemplateSelector;
            set => SetOnAdapter(a => a.ItemTemplateSelector = value);
        }

        public ICommand ItemClick
        {
            get => Adapter?.ItemClick;
            set => SetOnAdapter(a => a.ItemClick = value);
        }

        public ICommand ItemLongClick
        {
            get => Adapter?.ItemLongClick;
            set => SetOnAdapter(a => a.ItemLongClick = value);
        }

        private void SetOnAdapter(Action<IMvxRecyclerAdapter> set)
        {
            var adapter = Adapter;
            if (adapter != null)
                set(adapter);
        }
    }
}
