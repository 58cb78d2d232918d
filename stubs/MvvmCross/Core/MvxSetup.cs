// Stand-in for MvvmCross: the platform-independent part of the setup (MvvmCross.Core.MvxSetup).
// Initialize() makes the IoC container, registers logging and the framework services, lets the
// platform/app setup add its own, then creates and initializes the application.
using System.Reflection;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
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

        public bool IsInitialized { get; private set; }

        public IMvxIoCProvider IoCProvider { get; private set; }

        public IMvxApplication Application { get; private set; }

        /// <summary>Runs Initialize once.</summary>
        public void EnsureInitialized()
        {
            lock (SetupLock)
            {
                if (IsInitialized)
                    return;
                Initialize();
                IsInitialized = true;
            }
        }

        protected virtual void Initialize()
        {
            IoCProvider = MvxIoCProvider.Initialize();
            IoCProvider.RegisterSingleton(IoCProvider);

            IoCProvider.RegisterSingleton(CreateLogFactory());
            IoCProvider.RegisterType(typeof(ILogger<>), typeof(Logger<>));

            IoCProvider.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(CreateMainThreadDispatcher());
            IoCProvider.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(MvxTargetBindingFactoryRegistry.Default);
            IoCProvider.RegisterSingleton<IMvxBindingNameRegistry>(MvxBindingNameRegistry.Default);
            IoCProvider.RegisterSingleton<IMvxValueConverterRegistry>(MvxValueConverterRegistry.Default);
            IoCProvider.LazyConstructAndRegisterSingleton<IMvxMessenger, MvxMessengerHub>();
            IoCProvider.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(IoCProvider));
            IoCProvider.RegisterSingleton(() => CreateViewPresenter());

            InitializeFirstChance(IoCProvider);

            var converters = IoCProvider.Resolve<IMvxValueConverterRegistry>();
            foreach (var assembly in ValueConverterAssemblies)
                converters.AddOrOverwriteFrom(assembly);
            FillValueConverters(converters);
            FillTargetFactories(IoCProvider.Resolve<IMvxTargetBindingFactoryRegistry>());
            FillBindingNames(IoCProvider.Resolve<IMvxBindingNameRegistry>());

            Application = CreateApp();
            IoCProvider.RegisterSingleton(Application);
            Application.Initialize();

            InitializeLastChance(IoCProvider);
        }

        /// <summary>The logger factory behind ILoggerFactory and every ILogger&lt;T&gt;.</summary>
        protected abstract ILoggerFactory CreateLogFactory();

        protected abstract IMvxApplication CreateApp();

        /// <summary>The presenter the navigation service hands view models to; resolved on the first navigation.</summary>
        protected abstract IMvxViewPresenter CreateViewPresenter();

        protected virtual IMvxMainThreadAsyncDispatcher CreateMainThreadDispatcher() => MvxMainThreadAsyncDispatcher.Instance;

        /// <summary>Before the application is created: register what the application's services need.</summary>
        protected virtual void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
        }

        /// <summary>After the application's Initialize: registrations here win over the application's.</summary>
        protected virtual void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
        }

        /// <summary>Assemblies whose value converters are registered by name.</summary>
        protected virtual IEnumerable<Assembly> ValueConverterAssemblies => new[] { GetType().Assembly };

        protected virtual void FillValueConverters(IMvxValueConverterRegistry registry)
        {
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }

        protected virtual void FillBindingNames(IMvxBindingNameRegistry registry)
        {
        }
    }

    /// <summary>A setup whose application is TApplication, constructed through the IoC container.</summary>
    public abstract class MvxSetup<TApplication> : MvxSetup where TApplication : class, IMvxApplication
    {
        protected override IMvxApplication CreateApp() => Mvx.IoCProvider.IoCConstruct<TApplication>();
    }
}
