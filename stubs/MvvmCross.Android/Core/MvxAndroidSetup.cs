// Stand-in for MvvmCross's Android layer: the Android setup (MvvmCross.Platforms.Android.Core.MvxAndroidSetup)
// and the application class that names it (MvvmCross.Platforms.Android.Views.MvxAndroidApplication).
// On top of the core setup it registers the main-thread dispatcher on the main looper, the current top
// activity, the presenter over the setup's assembly, and the Android target bindings and binding names.
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Base;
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

    /// <summary>Runs work on the main looper's thread: inline when already there, else posted to its queue.</summary>
    public class MvxAndroidMainThreadDispatcher : IMvxMainThreadAsyncDispatcher
    {
        private readonly Handler _handler = new(Looper.MainLooper);

        public bool IsOnMainThread => Looper.MainLooper.IsCurrentThread;

        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
            => ExecuteOnMainThreadAsync(() =>
            {
                action();
                return Task.CompletedTask;
            }, maskExceptions);

        public async Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true)
        {
            if (IsOnMainThread)
            {
                await Run(action, maskExceptions);
                return;
            }
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _handler.Post(async () =>
            {
                try
                {
                    await Run(action, maskExceptions);
                    done.SetResult();
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            await done.Task;
        }

        private static async Task Run(Func<Task> action, bool maskExceptions)
        {
            try
            {
                await action();
            }
            catch (Exception e) when (maskExceptions)
            {
                System.Diagnostics.Trace.TraceError($"Exception masked on the main thread: {e}");
            }
        }
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    public abstract class MvxAndroidSetup : MvxSetup
    {
        public Application ApplicationContext { get; private set; }

        /// <summary>Gives the setup the running application (MvxAndroidSetupSingleton calls it).</summary>
        public virtual void PlatformInitialize(Application application) => ApplicationContext = application;

        /// <summary>Assemblies whose activities and fragments are views for the presenter; the setup's own by default.</summary>
        protected virtual IEnumerable<Assembly> AndroidViewAssemblies => new[] { GetType().Assembly };

        protected override IMvxMainThreadAsyncDispatcher CreateMainThreadDispatcher() => new MvxAndroidMainThreadDispatcher();

        protected override IMvxViewPresenter CreateViewPresenter() => new MvxAndroidViewPresenter(AndroidViewAssemblies);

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

    public abstract class MvxAndroidSetup<TApplication> : MvxAndroidSetup where TApplication : class, IMvxApplication
    {
        protected override IMvxApplication CreateApp() => Mvx.IoCProvider.IoCConstruct<TApplication>();
    }

    /// <summary>Initializes the registered setup once for the running application.</summary>
    public sealed class MvxAndroidSetupSingleton
    {
        private static readonly MvxAndroidSetupSingleton Instance = new();
        private Context _applicationContext;

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            Instance._applicationContext ??= applicationContext;
            return Instance;
        }

        public MvxSetup Setup => MvxSetup.Instance;

        public void EnsureInitialized()
        {
            var setup = MvxSetup.Instance;
            if (!setup.IsInitialized && setup is MvxAndroidSetup androidSetup)
                androidSetup.PlatformInitialize((_applicationContext as Application) ?? ActivityThread.Application);
            setup.EnsureInitialized();
        }
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    using MvvmCross.Platforms.Android.Core;

    public abstract class MvxAndroidApplication : Application
    {
        protected MvxAndroidApplication()
        {
            Instance = this;
        }

        protected MvxAndroidApplication(nint javaReference, global::Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Instance = this;
        }

        public static MvxAndroidApplication Instance { get; private set; }
    }

    /// <summary>Registers TSetup as the setup of the process; a launcher then calls
    /// MvxAndroidSetupSingleton.EnsureSingletonAvailable(context).EnsureInitialized() and IMvxAppStart.StartAsync().</summary>
    public abstract class MvxAndroidApplication<TMvxAndroidSetup, TApplication> : MvxAndroidApplication
        where TMvxAndroidSetup : MvxAndroidSetup<TApplication>, new()
        where TApplication : class, IMvxApplication
    {
        protected MvxAndroidApplication()
        {
            MvxSetup.RegisterSetupType<TMvxAndroidSetup>();
        }

        protected MvxAndroidApplication(nint javaReference, global::Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            MvxSetup.RegisterSetupType<TMvxAndroidSetup>();
        }
    }
}
