// Stand-in for MvvmCross's Android layer: bindable views (MvvmCross.Platforms.Android.Binding.Views
// .MvxFrameControl, MvxAppCompatSpinner) and MvvmCross.DroidX.MvxSwipeRefreshLayout.
using System.Collections;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    /// <summary>A FrameLayout with its own binding context; with a template id the template is inflated into it
    /// once the data context is set.</summary>
    public class MvxFrameControl : FrameLayout, IMvxAndroidBindingContextOwner
    {
        /// <summary>
        /// MvvmCross's own constructor reads the template id from the layout's attributes. This
        /// stub always passes 0, so a control built from XML inflates nothing.
        /// </summary>
        public MvxFrameControl(Context context, IAttributeSet attrs)
            : this(0, context, attrs)
        {
        }

        public MvxFrameControl(int templateId, Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            BindingContext = new MvxAndroidBindingContext(context, null);
            if (templateId != 0)
                this.DelayBind(() => AndroidBindingContext.BindingInflate(templateId, this, true));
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
        private readonly MvxSpinnerAdapter _adapter = new();

        /// <summary>
        /// MvvmCross's spinner reads its item and drop-down template ids from attrs. This stub
        /// reads neither, and its adapter gives each row only the item's ToString() text.
        /// </summary>
        public MvxAppCompatSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Adapter = _adapter;
        }

        public IEnumerable ItemsSource
        {
            get => _adapter.ItemsSource;
            set => _adapter.ItemsSource = value;
        }

        /// <summary>
        /// Nothing reads this id in this stub. In MvvmCross the spinner's adapter inflates the
        /// drop-down rows from it.
        /// </summary>
        public int DropDownItemTemplateId { get; set; }
    }

    public class MvxSpinnerAdapter : Java.Lang.Object, ISpinnerAdapter
    {
        public IEnumerable ItemsSource { get; set; }

        public int Count => ItemsSource.Count();

        public Java.Lang.Object GetItem(int position) => ItemsSource.ElementAt(position)?.ToString();
    }
}

namespace MvvmCross.DroidX
{
    /// <summary>Pulling to refresh executes RefreshCommand.</summary>
    public class MvxSwipeRefreshLayout : SwipeRefreshLayout
    {
        public MvxSwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Refresh += OnRefresh;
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
