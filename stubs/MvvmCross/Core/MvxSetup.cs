// Stand-in for MvvmCross: the platform-independent part of the setup (MvvmCross.Core.MvxSetup).
// Initialize() makes the IoC container, registers logging and the framework services, lets the
// platform/app setup add its own, then creates and initializes the application.
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Core
{
    public abstract class MvxSetup
    {
        private static readonly object SetupLock = new();
        private static Type _setupType;
        private static MvxSetup _instance;

        /// <summary>Remembers the setup class the application uses (called by MvxAndroidApplication).</summary>
        public static void RegisterSetupType<TSetup>() where TSetup : MvxSetup, new()
        {
            lock (SetupLock)
                _setupType = typeof(TSetup);
        }

        /// <summary>The one setup of the process, created from the registered type on first use.</summary>
        public static MvxSetup Instance
        {
            get
            {
                lock (SetupLock)
                {
                    if (_instance == null)
                    {
                        if (_setupType == null)
                            throw new InvalidOperationException("No setup type registered; call MvxSetup.RegisterSetupType<T>()");
                        _instance = (MvxSetup)Activator.CreateInstance(_setupType);
                    }
                    return _instance;
                }
            }
        }

        private bool _initialized;

        /// <summary>Runs Initialize once.</summary>
        public void EnsureInitialized()
        {
            lock (SetupLock)
            {
                if (_initialized)
                    return;
                Initialize();
                _initialized = true;
            }
        }

        private void Initialize()
        {
            var ioc = MvxIoCProvider.Initialize();
            ioc.RegisterSingleton(ioc);

            ioc.RegisterSingleton(CreateLogFactory());
            ioc.RegisterType(typeof(ILogger<>), typeof(Logger<>));

            ioc.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(MvxMainThreadAsyncDispatcher.Instance);
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(ioc));
            ioc.RegisterSingleton(() => CreateViewPresenter());

            InitializeFirstChance(ioc);

            FillTargetFactories(MvxTargetBindingFactoryRegistry.Default);
            FillBindingNames(MvxBindingNameRegistry.Default);

            CreateApp().Initialize();

            InitializeLastChance(ioc);
        }

        /// <summary>The logger factory behind ILoggerFactory and every ILogger&lt;T&gt;.</summary>
        protected abstract ILoggerFactory CreateLogFactory();

        protected abstract IMvxApplication CreateApp();

        /// <summary>The presenter the navigation service hands view models to; resolved on the first navigation.</summary>
        protected abstract IMvxViewPresenter CreateViewPresenter();

        /// <summary>Before the application is created: register what the application's services need.</summary>
        protected virtual void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
        }

        /// <summary>After the application's Initialize: registrations here win over the application's.</summary>
        protected virtual void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }

        protected virtual void FillBindingNames(IMvxBindingNameRegistry registry)
        {
        }
    }
}
