// Stand-in for MvvmCross's Android layer: how an activity or fragment gets its view model — the instance the
// presenter handed over (kept under a key in the intent), else a new one of the type its generic base names,
// created through the IoC container with Prepare() and Initialize() run.
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views
{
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

        /// <summary>Creates the view model a view was started without (e.g. the first activity).</summary>
        public static IMvxViewModel LoadViewModel(Type viewType)
        {
            var viewModelType = FindViewModelType(viewType);
            if (viewModelType == null || viewModelType.IsAbstract || viewModelType.IsInterface || Mvx.IoCProvider == null)
                return null;
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType);
            viewModel.Prepare();
            viewModel.InitializeTask = viewModel.Initialize();
            return viewModel;
        }
    }
}
