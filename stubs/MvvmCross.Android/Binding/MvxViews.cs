// Stand-in for MvvmCross's Android layer: bindable views (MvvmCross.Platforms.Android.Binding.Views
// .MvxFrameControl, MvxAppCompatSpinner) and MvvmCross.DroidX.MvxSwipeRefreshLayout.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    /// <summary>A FrameLayout with its own binding context; with a template id (or MvxTemplate="@layout/…") the
    /// template is inflated into it, bound, once the data context is set.</summary>
    public class MvxFrameControl : FrameLayout, IMvxAndroidBindingContextOwner
    {
        private readonly int _templateId;
        private View _content;

        public MvxFrameControl(Context context, IAttributeSet attrs)
            : this(ReadTemplateId(attrs), context, attrs)
        {
        }

        public MvxFrameControl(int templateId, Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            _templateId = templateId;
            BindingContext = new MvxAndroidBindingContext(context, new MvxSimpleLayoutInflaterHolder(LayoutInflater.From(context)));
            if (templateId != 0)
            {
                this.DelayBind(() =>
                {
                    if (_content == null)
                        _content = AndroidBindingContext.BindingInflate(_templateId, this);
                });
            }
        }

        protected MvxFrameControl(nint javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public IMvxBindingContext BindingContext { get; set; }

        public IMvxAndroidBindingContext AndroidBindingContext => BindingContext as IMvxAndroidBindingContext;

        public object DataContext
        {
            get => BindingContext?.DataContext;
            set => BindingContext.DataContext = value;
        }

        private static int ReadTemplateId(IAttributeSet attrs)
            => attrs?.GetAttributeValue(null, "MvxTemplate") is { } template
                ? global::Android.Content.Res.ResourceTable.ResolveReference(template)
                : 0;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                BindingContext?.ClearAllBindings();
            base.Dispose(disposing);
        }
    }

    /// <summary>A spinner showing ItemsSource (one entry per item, its text from ToString()).</summary>
    public class MvxAppCompatSpinner : AppCompatSpinner
    {
        public MvxAppCompatSpinner(Context context) : this(context, null)
        {
        }

        public MvxAppCompatSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Adapter = new MvxSpinnerAdapter();
        }

        protected MvxAppCompatSpinner(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private MvxSpinnerAdapter SpinnerAdapter => Adapter as MvxSpinnerAdapter;

        [MvxSetToNullAfterBinding]
        public IEnumerable ItemsSource
        {
            get => SpinnerAdapter?.ItemsSource;
            set
            {
                if (SpinnerAdapter != null)
                    SpinnerAdapter.ItemsSource = value;
            }
        }

        public int ItemTemplateId { get; set; }

        public int DropDownItemTemplateId { get; set; }

        public object SelectedItem => SelectedItemPosition >= 0 && SelectedItemPosition < (SpinnerAdapter?.Count ?? 0)
            ? SpinnerAdapter.GetRawItem(SelectedItemPosition)
            : null;
    }

    public class MvxSpinnerAdapter : Java.Lang.Object, ISpinnerAdapter
    {
        private IEnumerable _itemsSource;

        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (_itemsSource is INotifyCollectionChanged old)
                    old.CollectionChanged -= OnCollectionChanged;
                _itemsSource = value;
                if (_itemsSource is INotifyCollectionChanged current)
                    current.CollectionChanged += OnCollectionChanged;
                DataSetChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler DataSetChanged;

        public int Count => _itemsSource.Count();

        public object GetRawItem(int position) => _itemsSource.ElementAt(position);

        public Java.Lang.Object GetItem(int position) => GetRawItem(position)?.ToString();

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => DataSetChanged?.Invoke(this, EventArgs.Empty);
    }
}

namespace MvvmCross.DroidX
{
    /// <summary>Pulling to refresh executes RefreshCommand.</summary>
    public class MvxSwipeRefreshLayout : SwipeRefreshLayout
    {
        public MvxSwipeRefreshLayout(Context context) : this(context, null)
        {
        }

        public MvxSwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Refresh += OnRefresh;
        }

        protected MvxSwipeRefreshLayout(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ICommand RefreshCommand { get; set; }

        private void OnRefresh(object sender, EventArgs e)
        {
            var command = RefreshCommand;
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }
    }
}
