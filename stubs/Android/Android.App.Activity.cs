// Stand-in for Mono.Android's Android.App: activities with their lifecycle, the application, dialogs,
// notifications and the manifest attributes. ActivityThread does the Android system's part: the host
// (stubs/AndroidHost) creates the application and starts the launcher activity through it, and
// StartActivity/Finish go through it on the main-thread queue.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataPathPrefix { get; set; }
        public string DataMimeType { get; set; }
        public bool AutoVerify { get; set; }
    }

    public enum OverrideTransition
    {
        Open = 0,
        Close = 1,
    }

    public class SearchManager : Java.Lang.Object
    {
        public const string SuggestColumnText1 = "suggest_text_1";
    }

    /// <summary>The legacy framework fragment manager; the app uses AndroidX's.</summary>
    public class FragmentManager : Java.Lang.Object
    {
    }

    public class Application : ContextWrapper
    {
        private static Context _context;

        protected Application(nint javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            _context ??= this;
        }

        /// <summary>The running application (the first one created).</summary>
        public static Context Context => _context;

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : ContextWrapper
    {
        private Window _window;
        private LayoutInflater _inflater;

        public Activity()
        {
        }

        public virtual Intent Intent { get; set; }
        public virtual Window Window => _window ??= new PhoneWindow(this);
        public virtual IWindowManager WindowManager => Android.Views.WindowManager.Instance;
        public virtual LayoutInflater LayoutInflater => _inflater ??= LayoutInflater.From(this);
        public virtual View CurrentFocus => Window.DecorView.FindFocus();
        public virtual bool IsTaskRoot => ActivityThread.Activities.FirstOrDefault() == this;
        public virtual bool IsFinishing { get; private set; }
        public override Context ApplicationContext => Application.Context;

        /// <summary>Where the activity is in its lifecycle (for the host and tests).</summary>
        public LifecycleState State { get; private set; } = LifecycleState.Initialized;

        public virtual View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id)
            where T : View => (T)FindViewById(id);

        public virtual void SetContentView(int layoutResID)
        {
            var content = (ViewGroup)Window.DecorView;
            content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, content, true);
        }

        public virtual bool MoveTaskToBack(bool nonRoot)
        {
            if (!nonRoot && !IsTaskRoot)
            {
                return false;
            }
            Looper.MainLooper.Post(ActivityThread.MoveTaskToBack);
            return true;
        }

        /// <summary>
        /// This stub does nothing here; Android would apply the given enter and exit animations to
        /// the next transition.
        /// </summary>
        public virtual void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        /// <summary>
        /// This stub ignores the override; Android would use these animations for the activity's
        /// open or close transition.
        /// </summary>
        public virtual void OverrideActivityTransition(OverrideTransition overrideType, int enterAnim, int exitAnim)
        {
        }

        public virtual void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            Looper.MainLooper.Post(() => ActivityThread.Destroy(this));
        }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        // What the system calls; the host and ActivityThread drive the lifecycle through these.
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            State = LifecycleState.Created;
        }

        public void PerformStart()
        {
            OnStart();
            State = LifecycleState.Started;
        }

        /// <summary>Resumes the activity; its window is attached (views get OnAttachedToWindow) on the next turn of the queue.</summary>
        public void PerformResume()
        {
            OnResume();
            State = LifecycleState.Resumed;
            Looper.MainLooper.Post(() =>
            {
                if (State == LifecycleState.Resumed)
                {
                    Window.DecorView.DispatchAttachedToWindow();
                }
            });
        }

        public void PerformPause()
        {
            OnPause();
            State = LifecycleState.Paused;
        }

        public void PerformStop()
        {
            OnStop();
            State = LifecycleState.Stopped;
        }

        public void PerformDestroy()
        {
            Window.DecorView.DispatchDetachedFromWindow();
            OnDestroy();
            State = LifecycleState.Destroyed;
        }
    }

    public enum LifecycleState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed,
    }

    /// <summary>
    /// The Android system's part: the running application and the task's stack of activities.
    /// StartActivity creates the activity named by the intent and takes it to Resumed (pausing the one
    /// before); Destroy finishes one and resumes the one below.
    /// </summary>
    public static class ActivityThread
    {
        private static readonly List<Activity> Stack = new List<Activity>();

        public static Application Application { get; private set; }

        /// <summary>
        /// The app's data folder (Context.DataDir, with files/ and cache/ in it). The host (or a test) may set
        /// it; by default a folder named after the package under the user's local application data.
        /// </summary>
        public static string DataDirectory
        {
            get => _dataDirectory ?? System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                Android.Content.Res.ResourceTable.PackageName);
            set => _dataDirectory = value;
        }

        private static string _dataDirectory;

        public static IReadOnlyList<Activity> Activities => Stack.ToList();

        public static Activity CurrentActivity => Stack.LastOrDefault();

        /// <summary>Creates the app's [Application] class and calls its OnCreate.</summary>
        public static Application CreateApplication(Type applicationType)
        {
            Application = (Application)Create(applicationType);
            Application.OnCreate();
            return Application;
        }

        /// <summary>Creates the activity the intent names and takes it through OnCreate, OnStart and OnResume.</summary>
        public static Activity StartActivity(Intent intent)
        {
            // Unlike Android, where starting an activity only queues the launch, this stub
            // creates, starts and resumes the activity synchronously and returns the instance.
            var activity = (Activity)Create(intent.Component.Type);
            activity.Intent = intent;
            var previous = CurrentActivity;
            if (previous?.State == LifecycleState.Resumed)
            {
                previous.PerformPause();
            }
            Stack.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            if (previous != null && previous.State == LifecycleState.Paused)
            {
                previous.PerformStop();
            }
            return activity;
        }

        internal static void Destroy(Activity activity)
        {
            if (!Stack.Contains(activity))
            {
                return;
            }
            var wasTop = activity == CurrentActivity;
            if (activity.State == LifecycleState.Resumed)
            {
                activity.PerformPause();
            }
            Stack.Remove(activity);
            if (wasTop && CurrentActivity is { } below && below.State != LifecycleState.Resumed)
            {
                if (below.State == LifecycleState.Stopped)
                {
                    below.PerformStart();
                }
                below.PerformResume();
            }
            if (activity.State == LifecycleState.Paused)
            {
                activity.PerformStop();
            }
            activity.PerformDestroy();
        }

        internal static void MoveTaskToBack()
        {
            var top = CurrentActivity;
            if (top?.State == LifecycleState.Resumed)
            {
                top.PerformPause();
                top.PerformStop();
            }
        }

        private static object Create(Type type)
        {
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            if (type.GetConstructor(flags, Type.EmptyTypes) is { } ctor)
            {
                return ctor.Invoke(null);
            }
            return type.GetConstructor(flags, new[] { typeof(nint), typeof(JniHandleOwnership) })
                ?.Invoke(new object[] { (nint)0, JniHandleOwnership.DoNotTransfer })
                ?? throw new MissingMethodException(type.FullName, ".ctor()");
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private readonly Context _context;
        private Window _window;
        private bool _created;

        public Dialog(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// The theme id is ignored in this stub; Android would style the dialog with that theme.
        /// </summary>
        public Dialog(Context context, int themeResId)
            : this(context)
        {
        }

        /// <summary>
        /// The cancelable flag and the cancel handler are dropped in this stub, so no cancel is
        /// ever reported; on Android they decide whether the dialog can be cancelled and who hears
        /// of it.
        /// </summary>
        protected Dialog(Context context, bool cancelable, EventHandler cancelHandler)
            : this(context)
        {
        }

        protected Dialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener)
            : this(context)
        {
        }

        protected Dialog(nint javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Context Context => _context;
        public virtual Window Window => _window ??= new PhoneWindow(_context);
        public bool IsShowing { get; private set; }

        public event EventHandler<DialogKeyEventArgs> KeyPress;
        public event EventHandler DismissEvent;
        public event EventHandler ShowEvent;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void SetContentView(View view)
        {
            var content = (ViewGroup)Window.DecorView;
            content.RemoveAllViews();
            content.AddView(view);
        }

        /// <summary>Nothing cancels a dialog on the host (no Back key, no touch outside it).</summary>
        public virtual void SetCancelable(bool flag)
        {
        }

        public virtual void Show()
        {
            if (IsShowing)
            {
                return;
            }
            if (!_created)
            {
                _created = true;
                OnCreate(null);
            }
            IsShowing = true;
            Window.DecorView.DispatchAttachedToWindow();
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Hide()
        {
            IsShowing = false;
        }

        public virtual void Dismiss()
        {
            if (!IsShowing && !_created)
            {
                return;
            }
            IsShowing = false;
            Window.DecorView.DispatchDetachedFromWindow();
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public class AlertDialog : Dialog
    {
        protected internal AlertDialog(Context context)
            : base(context)
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private View _view;

            public Builder(Context context)
            {
                _context = context;
            }

            /// <summary>
            /// The flag is ignored in this stub; on Android it sets whether Back can cancel the
            /// built dialog.
            /// </summary>
            public virtual Builder SetCancelable(bool cancelable) => this;

            public virtual Builder SetView(View view)
            {
                _view = view;
                return this;
            }

            public virtual AlertDialog Create()
            {
                var dialog = new AlertDialog(_context);
                if (_view != null)
                {
                    dialog.SetContentView(_view);
                }
                return dialog;
            }
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// Id, name and importance are not kept in this stub; Android stores them as the channel's
        /// settings.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public string ContentTitle { get; set; }
        public string ContentText { get; set; }

        public override string ToString() => $"[{ChannelId}] {ContentTitle}: {ContentText}";
    }

    /// <summary>Prints each posted notification.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        /// <summary>
        /// Always true in this stub; on Android it is false when the user has turned the app's
        /// notifications off.
        /// </summary>
        public bool AreNotificationsEnabled() => true;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        /// <summary>
        /// This stub only prints a line, even for an id already used; Android would show the
        /// notification and replace one already shown with the same id.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            Console.WriteLine($"[Android] notification {id}: {notification}");
        }
    }
}
