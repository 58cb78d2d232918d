// Stand-in for MvvmCross's Android layer: fragments and dialog fragments bound to a view model
// (MvvmCross.Platforms.Android.Views.Fragments). The presenter sets the view model before adding the fragment.
// A fragment's bindings are cleared when its view is destroyed and its view model hears ViewDestroy when the
// fragment is; a dialog fragment does neither (no dialog's view model here needs it).
using Android.Runtime;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    public abstract class MvxFragment<TViewModel> : Fragment, IMvxAndroidView
        where TViewModel : class, IMvxViewModel
    {
        protected MvxFragment()
        {
            BindingContext = new MvxAndroidBindingContext(null, this);
        }

        protected MvxFragment(nint javaReference, JniHandleOwnership transfer) : this()
        {
        }

        public IMvxBindingContext BindingContext { get; set; }

        public TViewModel ViewModel
        {
            get => BindingContext.DataContext as TViewModel;
            set => BindingContext.DataContext = value;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            BindingContext.ClearAllBindings();
        }

        public override void OnDestroy()
        {
            ViewModel?.ViewDestroy();
            base.OnDestroy();
        }
    }

    public abstract class MvxDialogFragment<TViewModel> : AppCompatDialogFragment, IMvxAndroidView
        where TViewModel : class, IMvxViewModel
    {
        protected MvxDialogFragment()
        {
            BindingContext = new MvxAndroidBindingContext(null, this);
        }

        protected MvxDialogFragment(nint javaReference, JniHandleOwnership transfer) : this()
        {
        }

        public IMvxBindingContext BindingContext { get; set; }

        public TViewModel ViewModel
        {
            get => BindingContext.DataContext as TViewModel;
            set => BindingContext.DataContext = value;
        }
    }
}
