// Stand-in for MvvmCross's Android layer: the Android setup (MvvmCross.Platforms.Android.Core.MvxAndroidSetup)
// and the application class that names it (MvvmCross.Platforms.Android.Views.MvxAndroidApplication).
// On top of the core setup it registers the current top activity, the presenter over the setup's assembly,
// and the Android target bindings and binding names.
using Android.App;
using Android.Content;
using Android.Runtime;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    /// <summary>The activity on top of the task (the Android stand-in's ActivityThread keeps the stack).</summary>
    public class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
    {
        public Activity Activity => ActivityThread.CurrentActivity;
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    public abstract class MvxAndroidSetup<TApplication> : MvxSetup where TApplication : class, IMvxApplication
    {
        protected override IMvxApplication CreateApp() => Mvx.IoCProvider.IoCConstruct<TApplication>();

        /// <summary>The activities and fragments of the setup's assembly are the views.</summary>
        protected override IMvxViewPresenter CreateViewPresenter() => new MvxAndroidViewPresenter(GetType().Assembly);

        protected override void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
            iocProvider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxAndroidCurrentTopActivity());
            base.InitializeFirstChance(iocProvider);
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            MvxAndroidBindingBuilder.FillTargetFactories(registry);
            base.FillTargetFactories(registry);
        }

        protected override void FillBindingNames(IMvxBindingNameRegistry registry)
        {
            MvxAndroidBindingBuilder.FillBindingNames(registry);
            base.FillBindingNames(registry);
        }
    }

    /// <summary>Initializes the registered setup once.</summary>
    public sealed class MvxAndroidSetupSingleton
    {
        private static readonly MvxAndroidSetupSingleton Instance = new();

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext) => Instance;

        public void EnsureInitialized() => MvxSetup.Instance.EnsureInitialized();
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    using MvvmCross.Platforms.Android.Core;

    public abstract class MvxAndroidApplication : Application
    {
        protected MvxAndroidApplication(nint javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Instance = this;
        }

        public static MvxAndroidApplication Instance { get; private set; }
    }

    /// <summary>Registers TMvxAndroidSetup as the setup of the process; a launcher then calls
    /// MvxAndroidSetupSingleton.EnsureSingletonAvailable(context).EnsureInitialized() and IMvxAppStart.StartAsync().</summary>
    public abstract class MvxAndroidApplication<TMvxAndroidSetup, TApplication> : MvxAndroidApplication
        where TMvxAndroidSetup : MvxAndroidSetup<TApplication>, new()
        where TApplication : class, IMvxApplication
    {
        protected MvxAndroidApplication(nint javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            MvxSetup.RegisterSetupType<TMvxAndroidSetup>();
        }
    }
}
