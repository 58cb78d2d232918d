// Stand-in for MvvmCross's Android layer: the presenter (MvvmCross.Platforms.Android.Presenters). The view of
// a view model is the activity/fragment class whose MvxActivity<T>/MvxFragment<T>/MvxDialogFragment<T> base
// names the view model type. Activities are started with the view model kept for their OnCreate; fragments
// go into their container of the host activity (by their presentation attribute); dialog fragments are
// shown over the current activity. Close finishes, pops or dismisses the view showing the view model.
using System.Reflection;
using Android.App;
using Android.Content;
using AndroidX.Fragment.App;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Presenters
{
    public class MvxAndroidViewPresenter : IMvxViewPresenter
    {
        private readonly Dictionary<Type, Type> _viewsByViewModel = new();

        /// <param name="viewAssembly">The assembly whose activities and fragments are the app's views.</param>
        public MvxAndroidViewPresenter(Assembly viewAssembly)
        {
            foreach (var type in viewAssembly.GetTypes())
            {
                if (type.IsAbstract || type.ContainsGenericParameters
                    || !(typeof(Activity).IsAssignableFrom(type) || typeof(Fragment).IsAssignableFrom(type)))
                    continue;
                var viewModelType = MvxViewModelTypeFinder.FindViewModelType(type);
                if (viewModelType != null && !viewModelType.IsInterface && !viewModelType.IsAbstract)
                    _viewsByViewModel[viewModelType] = type;
            }
        }

        public bool CanShow(Type viewModelType) => _viewsByViewModel.ContainsKey(viewModelType);

        public Task<bool> Show(MvxViewModelRequest request)
        {
            var viewType = _viewsByViewModel.GetValueOrDefault(request.ViewModelType)
                ?? throw new InvalidOperationException($"No view found for {request.ViewModelType.FullName}");
            if (typeof(Activity).IsAssignableFrom(viewType))
                ShowActivity(viewType, request.ViewModel);
            else if (typeof(DialogFragment).IsAssignableFrom(viewType))
                ((DialogFragment)CreateFragment(viewType, request.ViewModel)).Show(FindHostActivity(null).SupportFragmentManager, viewType.FullName);
            else
                ShowFragment(viewType, request.ViewModel, viewType.GetCustomAttribute<MvxFragmentPresentationAttribute>());
            return Task.FromResult(true);
        }

        private static void ShowActivity(Type viewType, IMvxViewModel viewModel)
        {
            Context context = ActivityThread.CurrentActivity ?? Application.Context;
            var intent = new Intent(context, viewType);
            intent.PutExtra(MvxAndroidViewModelCache.ExtraKey, MvxAndroidViewModelCache.Store(viewModel));
            context.StartActivity(intent);
        }

        private static void ShowFragment(Type viewType, IMvxViewModel viewModel, MvxFragmentPresentationAttribute attribute)
        {
            var host = FindHostActivity(attribute.ActivityHostViewModelType);
            var transaction = host.SupportFragmentManager.BeginTransaction();
            if (attribute.EnterAnimation != int.MinValue || attribute.ExitAnimation != int.MinValue)
                transaction.SetCustomAnimations(attribute.EnterAnimation, attribute.ExitAnimation, attribute.PopEnterAnimation, attribute.PopExitAnimation);
            transaction.Replace(attribute.FragmentContentId, CreateFragment(viewType, viewModel), viewType.FullName);
            if (attribute.AddToBackStack)
                transaction.AddToBackStack(viewType.FullName);
            transaction.Commit();
        }

        private static Fragment CreateFragment(Type viewType, IMvxViewModel viewModel)
        {
            var fragment = (Fragment)Activator.CreateInstance(viewType);
            ((IMvxView)fragment).ViewModel = viewModel;
            return fragment;
        }

        /// <summary>The activity showing a view model of the host type (the newest), else the current activity.</summary>
        private static FragmentActivity FindHostActivity(Type hostViewModelType)
        {
            if (hostViewModelType != null)
            {
                var host = ActivityThread.Activities.Reverse()
                    .OfType<FragmentActivity>()
                    .FirstOrDefault(a => a is IMvxView { ViewModel: { } vm } && hostViewModelType.IsInstanceOfType(vm));
                return host ?? throw new InvalidOperationException($"No activity shows a {hostViewModelType.Name} to host the fragment");
            }
            return ActivityThread.CurrentActivity as FragmentActivity
                ?? throw new InvalidOperationException("No current activity can host the fragment");
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            foreach (var activity in ActivityThread.Activities.Reverse())
            {
                if (activity is FragmentActivity fragmentActivity)
                {
                    var manager = fragmentActivity.SupportFragmentManager;
                    var fragment = manager.Fragments.LastOrDefault(f => f is IMvxView view && ReferenceEquals(view.ViewModel, viewModel));
                    if (fragment != null)
                    {
                        CloseFragment(manager, fragment);
                        return Task.FromResult(true);
                    }
                }
                if (activity is IMvxView activityView && ReferenceEquals(activityView.ViewModel, viewModel))
                {
                    activity.Finish();
                    return Task.FromResult(true);
                }
            }
            return Task.FromResult(false);
        }

        private static void CloseFragment(FragmentManager manager, Fragment fragment)
        {
            if (fragment is DialogFragment dialog)
            {
                dialog.Dismiss();
                return;
            }
            var attribute = fragment.GetType().GetCustomAttribute<MvxFragmentPresentationAttribute>();
            if (attribute?.AddToBackStack == true && manager.BackStackEntryCount > 0 && ReferenceEquals(manager.Fragments.LastOrDefault(), fragment))
                manager.PopBackStackImmediate();
            else
                manager.BeginTransaction().Remove(fragment).Commit();
        }
    }
}
