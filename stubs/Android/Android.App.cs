// Stand-in for Mono.Android's application model: Android.App, Android.OS, Android.Content(.PM, .Res),
// Android.Database, Android.Net, Android.Provider and the framework's Android.Manifest / Android.Resource
// ids. No Android system runs behind it: ActivityThread does what the system does to activities, and
// the main-thread queue (Looper) is pumped by the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }

    /// <summary>Framework resource ids (the android: names), with their platform values.</summary>
    public static class Resource
    {
        public static class Attribute
        {
            public const int StateEnabled = 16842910;
            public const int StatePressed = 16842919;
        }

        public static class Color
        {
            public const int Transparent = 17170445;
        }

        public static class Id
        {
            public const int Text1 = 16908308;
        }

        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        P = 28,
        R = 30,
        Tiramisu = 33,
        UpsideDownCake = 34,
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public ICollection<string> KeySet() => _values.Keys.ToList();
        public void PutString(string key, string value) => _values[key] = value;
        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;
    }

    /// <summary>
    /// The main thread's message queue. Posted work runs when the host pumps the queue
    /// (<see cref="Loop"/>, or <see cref="RunPending"/> until it is empty).
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private readonly Queue<Action> _queue = new Queue<Action>();
        private int _threadId;
        private bool _quit;

        private Looper(int threadId)
        {
            _threadId = threadId;
        }

        public static Looper MainLooper { get; } = new Looper(Environment.CurrentManagedThreadId);

        /// <summary>Makes the calling thread the main thread.</summary>
        public static void PrepareMainLooper() => MainLooper._threadId = Environment.CurrentManagedThreadId;

        public bool IsCurrentThread => Environment.CurrentManagedThreadId == _threadId;

        internal void Post(Action action)
        {
            lock (_queue)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_queue);
            }
        }

        /// <summary>Runs posted work on the calling (main) thread until <see cref="Quit"/>.</summary>
        public static void Loop()
        {
            // Always pumps MainLooper, from whatever thread calls it, whereas Android's
            // Looper.loop() runs the calling thread's own looper and throws if that thread has
            // none.
            var looper = MainLooper;
            // Clearing the flag lets a later Loop() resume after Quit, and work posted in between
            // still runs. A quit Android looper cannot be restarted.
            looper._quit = false;
            while (true)
            {
                Action next;
                lock (looper._queue)
                {
                    while (looper._queue.Count == 0 && !looper._quit)
                    {
                        Monitor.Wait(looper._queue);
                    }
                    if (looper._quit)
                    {
                        return;
                    }
                    next = looper._queue.Dequeue();
                }
                next();
            }
        }

        public void Quit()
        {
            lock (_queue)
            {
                _quit = true;
                Monitor.PulseAll(_queue);
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            _looper.Post(action);
            // Always returns true, even after Quit, whereas Android's Handler.post returns false
            // once the looper is quitting.
            return true;
        }
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public abstract string Scheme { get; }
        public abstract string Authority { get; }
        public abstract string Path { get; }

        public static Uri Parse(string uriString) => new StringUri(uriString);

        public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);

        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new StringUri(scheme + ":" + ssp + (fragment == null ? string.Empty : "#" + fragment));

        private sealed class StringUri : Uri
        {
            private readonly string _value;

            public StringUri(string value)
            {
                _value = value;
                var colon = value.IndexOf(':');
                Scheme = colon > 0 ? value.Substring(0, colon) : null;
                var rest = colon > 0 ? value.Substring(colon + 1) : value;
                var hash = rest.IndexOf('#');
                var schemeSpecificPart = hash >= 0 ? rest.Substring(0, hash) : rest;
                if (schemeSpecificPart.StartsWith("//", StringComparison.Ordinal))
                {
                    var hier = schemeSpecificPart.Substring(2);
                    var query = hier.IndexOf('?');
                    if (query >= 0)
                    {
                        hier = hier.Substring(0, query);
                    }
                    var slash = hier.IndexOf('/');
                    Authority = slash >= 0 ? hier.Substring(0, slash) : hier;
                    Path = slash >= 0 ? System.Uri.UnescapeDataString(hier.Substring(slash)) : string.Empty;
                }
                else if (Scheme == null)
                {
                    // A string without a scheme keeps its query and fragment in Path, undecoded. A
                    // string such as "file:/a", with a single slash, gets a null Path. Android's
                    // Uri.getPath strips and decodes the first case and gives "/a" for the second.
                    Path = rest;
                }
            }

            public override string Scheme { get; }
            public override string Authority { get; }
            public override string Path { get; }

            public override string ToString() => _value;

            public override bool Equals(object obj) => obj is StringUri other && other._value == _value;

            public override int GetHashCode() => _value.GetHashCode();
        }
    }
}

namespace Android.Provider
{
    public class Settings : Java.Lang.Object
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }

    public interface IOpenableColumns
    {
        public const string DisplayName = "_display_name";
        public const string Size = "_size";
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();
        bool MoveToPosition(int position);
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] _columns;
        private readonly List<Java.Lang.Object[]> _rows = new List<Java.Lang.Object[]>();

        public MatrixCursor(string[] columnNames)
        {
            _columns = columnNames;
        }
        public int Position { get; private set; } = -1;

        /// <summary>
        /// Rows are not checked against the column count, whereas Android's MatrixCursor.addRow
        /// throws IllegalArgumentException when the lengths differ.
        /// </summary>
        public void AddRow(Java.Lang.Object[] columnValues) => _rows.Add(columnValues);

        public bool MoveToFirst() => MoveToPosition(0);

        public bool MoveToPosition(int position)
        {
            Position = System.Math.Clamp(position, -1, _rows.Count);
            return Position >= 0 && Position < _rows.Count;
        }

        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);
        public string GetString(int columnIndex) => _rows[Position][columnIndex]?.ToString();
        public void Close() => Position = -1;
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    public enum Permission
    {
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags : long
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long LongVersionCode { get; set; }
    }

    /// <summary>Answers about the running app from its AndroidManifest.xml (see <see cref="Android.Content.Res.ResourceTable"/>).</summary>
    public class PackageManager : Java.Lang.Object
    {
        public sealed class PackageInfoFlags : Java.Lang.Object
        {
            /// <summary>
            /// The value is dropped, and both GetPackageInfo overloads ignore their flags.
            /// </summary>
            public static PackageInfoFlags Of(long value) => new PackageInfoFlags();
        }

        public PackageInfo GetPackageInfo(string packageName, Android.Content.PM.PackageInfoFlags flags) => GetPackageInfo(packageName);

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName);

        private static PackageInfo GetPackageInfo(string packageName)
        {
            // Only the app's own package is known here. Any other name throws, even one that
            // Android would find installed.
            if (packageName != Android.Content.Res.ResourceTable.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo
            {
                VersionName = Android.Content.Res.ResourceTable.VersionName,
                VersionCode = (int)Android.Content.Res.ResourceTable.VersionCode,
                LongVersionCode = Android.Content.Res.ResourceTable.VersionCode,
            };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name)
                : base(name)
            {
            }
        }
    }
}

namespace Android.Content
{
    using Android.App;
    using Android.Content.PM;
    using Android.Content.Res;
    using Android.Database;
    using Android.OS;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Views.InputMethods;
    using Uri = Android.Net.Uri;

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type)
        {
            Type = type;
        }

        public string ClassName => Type.FullName;

        /// <summary>The .NET class of the component.</summary>
        public Type Type { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionLocaleChanged = "android.intent.action.LOCALE_CHANGED";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        private readonly Bundle _extras = new Bundle();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
        }

        public virtual string Action { get; set; }
        public virtual Uri Data { get; set; }
        public virtual string Scheme => Data?.Scheme;
        public virtual string Type { get; set; }
        public virtual ComponentName Component { get; set; }
        /// <summary>
        /// Never null, unlike Android's getExtras, which gives null for an intent that has no
        /// extras.
        /// </summary>
        public virtual Bundle Extras => _extras;
        public ICollection<string> Categories { get; } = new List<string>();

        public virtual Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public virtual Intent SetData(Uri data)
        {
            Data = data;
            return this;
        }

        public virtual Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public virtual Intent PutExtra(string name, string value)
        {
            _extras.PutString(name, value);
            return this;
        }
        public virtual string GetStringExtra(string name) => _extras.GetString(name);

        public override string ToString() =>
            $"Intent {{ act={Action} dat={Data} typ={Type} cmp={Component?.ClassName} extras={string.Join(",", _extras.KeySet())} }}";
    }

    public class IntentFilter : Java.Lang.Object
    {
        /// <summary>
        /// The action is ignored.
        /// </summary>
        public IntentFilter(string action)
        {
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver()
        {
        }

        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface IDialogInterface
    {
    }

    public interface IDialogInterfaceOnCancelListener
    {
    }

    public class DialogKeyEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public Keycode KeyCode { get; }
        public KeyEvent Event { get; }
    }

    /// <summary>Content of local files: content:// and file:// uris name a path on this machine.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            // Projection, selection, arguments and sort order are ignored. An existing file always
            // yields one row with both columns, and a missing one yields null.
            if (uri.Path == null || !System.IO.File.Exists(uri.Path))
            {
                return null;
            }
            var cursor = new MatrixCursor(new[] { Android.Provider.IOpenableColumns.DisplayName, Android.Provider.IOpenableColumns.Size });
            cursor.AddRow(new Java.Lang.Object[] { Path.GetFileName(uri.Path), new FileInfo(uri.Path).Length });
            return cursor;
        }

        public Stream OpenInputStream(Uri uri) => System.IO.File.OpenRead(uri.Path);
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";
        public const string WindowService = "window";

        private static readonly ContentResolver SharedContentResolver = new ContentResolver();
        private static readonly PackageManager SharedPackageManager = new PackageManager();
        private static readonly List<BroadcastReceiver> Receivers = new List<BroadcastReceiver>();

        protected Context()
        {
        }

        protected Context(nint javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public virtual Resources Resources => Resources.Shared;
        public virtual AssetManager Assets => AssetManager.Shared;
        public virtual string PackageName => ResourceTable.PackageName;
        public virtual Context ApplicationContext => Application.Context;
        public virtual PackageManager PackageManager => SharedPackageManager;
        public virtual ContentResolver ContentResolver => SharedContentResolver;
        public virtual Java.IO.File CacheDir
        {
            get
            {
                var path = Path.Combine(ActivityThread.DataDirectory, "cache");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray(set, attrs);

        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            InputMethodService => InputMethodManager.Instance,
            NotificationService => NotificationManager.Instance,
            WindowService => Android.Views.WindowManager.Instance,
            _ => null,
        };

        public virtual void StartActivity(Intent intent)
        {
            // An intent without a component class is only logged, whereas Android throws
            // ActivityNotFoundException when nothing handles it. An explicit intent does not start
            // during this call; it starts only when the host pumps MainLooper.
            if (intent.Component?.Type != null)
            {
                Looper.MainLooper.Post(() => ActivityThread.StartActivity(intent));
            }
            else
            {
                Console.WriteLine($"[Android] start activity: {intent}");
            }
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
            {
                Receivers.Add(receiver);
            }
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers)
            {
                if (!Receivers.Remove(receiver))
                {
                    throw new ArgumentException("Receiver not registered: " + receiver);
                }
            }
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        protected ContextWrapper(nint javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
