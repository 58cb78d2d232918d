// Stand-in for MvvmCross's Android layer: how a view is matched with its view model — the view model type its
// generic base names, the instance the presenter hands an activity (kept under a key in the intent), and the
// view model of a shown view being the data context of its bindings.
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Views
{
    /// <summary>What MvxActivity&lt;T&gt;, MvxFragment&lt;T&gt; and MvxDialogFragment&lt;T&gt; are alike: their view model is the
    /// data context of their bindings, and their own layout inflater inflates for them.</summary>
    internal interface IMvxAndroidView : IMvxAndroidBindingContextOwner, IMvxLayoutInflaterHolder, IMvxView
    {
        IMvxViewModel IMvxView.ViewModel
        {
            get => BindingContext.DataContext as IMvxViewModel;
            set => BindingContext.DataContext = value;
        }
    }

    public static class MvxAndroidViewModelCache
    {
        public const string ExtraKey = "MvxViewModelRequestKey";

        private static readonly Dictionary<string, IMvxViewModel> Pending = new();

        public static string Store(IMvxViewModel viewModel)
        {
            var key = Guid.NewGuid().ToString("N");
            lock (Pending)
                Pending[key] = viewModel;
            return key;
        }

        public static IMvxViewModel Take(string key)
        {
            if (key == null)
                return null;
            lock (Pending)
                return Pending.Remove(key, out var viewModel) ? viewModel : null;
        }
    }

    public static class MvxViewModelTypeFinder
    {
        private static readonly Type[] ViewBases =
        {
            typeof(MvxActivity<>), typeof(Fragments.MvxFragment<>), typeof(Fragments.MvxDialogFragment<>)
        };

        /// <summary>The view model type named by the view's MvxActivity&lt;T&gt;/MvxFragment&lt;T&gt;/MvxDialogFragment&lt;T&gt; base.</summary>
        public static Type FindViewModelType(Type viewType)
        {
            for (var type = viewType; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && ViewBases.Contains(type.GetGenericTypeDefinition()))
                    return type.GetGenericArguments()[0];
            }
            return null;
        }
    }
}
