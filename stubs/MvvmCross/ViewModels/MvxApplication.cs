// Stand-in for MvvmCross: the application object and its start (MvvmCross.ViewModels.MvxApplication,
// IMvxAppStart).
using MvvmCross.IoC;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();
        Task Startup();
    }

    /// <summary>
    /// Unlike the MvvmCross interface, this stub has only StartAsync, with no hint argument, and no
    /// Start, IsStarted or ResetStart, so a started app start cannot be reset.
    /// </summary>
    public interface IMvxAppStart
    {
        /// <summary>Runs the application's Startup, then navigates to the first view model.</summary>
        Task StartAsync();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        public virtual Task Startup() => Task.CompletedTask;

        /// <summary>The creatable types of the assembly that declares the application class.</summary>
        protected IEnumerable<Type> CreatableTypes() => GetType().Assembly.CreatableTypes();

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
            => Mvx.IoCProvider.RegisterSingleton<IMvxAppStart>(
                new MvxAppStart<TViewModel>(this, () => Mvx.IoCProvider.Resolve<IMvxNavigationService>()));
    }

    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        private readonly IMvxApplication _application;
        private readonly Func<IMvxNavigationService> _navigationService;
        private int _started;

        public MvxAppStart(IMvxApplication application, Func<IMvxNavigationService> navigationService)
        {
            _application = application;
            _navigationService = navigationService;
        }

        public async Task StartAsync()
        {
            if (Interlocked.Exchange(ref _started, 1) != 0)
                return;
            await _application.Startup();
            await _navigationService().Navigate<TViewModel>();
        }
    }
}
