// Stand-in for Mono.Android's application model: Android.App, Android.OS, Android.Content(.PM, .Res),
// Android.Database, Android.Net, Android.Provider and the framework's Android.Manifest / Android.Resource
// ids. No Android system runs behind it: ActivityThread does what the system does to activities, and
// the main-thread queue (Looper) is pumped by the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string Internet = "android.permission.INTERNET";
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
    using Android.Runtime;

    public enum BuildVersionCodes
    {
        Base = 1,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
        UpsideDownCake = 34,
        VanillaIceCream = 35,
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

        public Bundle(Bundle other)
        {
            foreach (var pair in other._values)
            {
                _values[pair.Key] = pair.Value;
            }
        }

        public ICollection<string> KeySet() => _values.Keys.ToList();
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public void Remove(string key) => _values.Remove(key);
        public void PutString(string key, string value) => _values[key] = value;
        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;
        public void PutInt(string key, int value) => _values[key] = value;
        public int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public void PutLong(string key, long value) => _values[key] = value;
        public long GetLong(string key, long defaultValue = 0) => _values.TryGetValue(key, out var v) && v is long l ? l : defaultValue;
        public void PutBoolean(string key, bool value) => _values[key] = value;
        public bool GetBoolean(string key, bool defaultValue = false) => _values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;
        public void PutBundle(string key, Bundle value) => _values[key] = value;
        public Bundle GetBundle(string key) => _values.TryGetValue(key, out var v) ? v as Bundle : null;
        public object Get(string key) => _values.TryGetValue(key, out var v) ? v : null;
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

        public static Looper MyLooper() => MainLooper.IsCurrentThread ? MainLooper : null;

        public bool IsCurrentThread => Environment.CurrentManagedThreadId == _threadId;

        internal void Post(Action action)
        {
            lock (_queue)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_queue);
            }
        }

        /// <summary>Runs posted work on the calling thread until the queue is empty; returns how many ran.</summary>
        public int RunPending()
        {
            var count = 0;
            while (true)
            {
                Action next;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        return count;
                    }
                    next = _queue.Dequeue();
                }
                next();
                count++;
            }
        }

        /// <summary>Runs posted work on the calling (main) thread until <see cref="Quit"/>.</summary>
        public static void Loop()
        {
            var looper = MainLooper;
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

        public Handler()
            : this(Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public Looper Looper => _looper;

        public bool Post(Action action)
        {
            _looper.Post(action);
            return true;
        }

        public bool Post(Java.Lang.IRunnable runnable) => Post(runnable.Run);

        public bool PostDelayed(Action action, long delayMillis)
        {
            Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => _looper.Post(action), TaskScheduler.Default);
            return true;
        }
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public abstract string Scheme { get; }
        public abstract string SchemeSpecificPart { get; }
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
                SchemeSpecificPart = hash >= 0 ? rest.Substring(0, hash) : rest;
                if (SchemeSpecificPart.StartsWith("//", StringComparison.Ordinal))
                {
                    var hier = SchemeSpecificPart.Substring(2);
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
                    Path = rest;
                }
            }

            public override string Scheme { get; }
            public override string SchemeSpecificPart { get; }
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
        public const string ActionAppNotificationSettings = "android.settings.APP_NOTIFICATION_SETTINGS";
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
        int Count { get; }
        int Position { get; }
        bool MoveToFirst();
        bool MoveToNext();
        bool MoveToPosition(int position);
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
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

        public int Count => _rows.Count;
        public int Position { get; private set; } = -1;
        public string[] GetColumnNames() => _columns;

        public void AddRow(Java.Lang.Object[] columnValues) => _rows.Add(columnValues);

        public bool MoveToFirst() => MoveToPosition(0);
        public bool MoveToNext() => MoveToPosition(Position + 1);

        public bool MoveToPosition(int position)
        {
            Position = System.Math.Clamp(position, -1, _rows.Count);
            return Position >= 0 && Position < _rows.Count;
        }

        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);
        public string GetString(int columnIndex) => _rows[Position][columnIndex]?.ToString();
        public int GetInt(int columnIndex) => (int)_rows[Position][columnIndex];
        public void Close() => Position = -1;
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        FullSensor = 10,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags : long
    {
        None = 0,
        MetaData = 128,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long LongVersionCode { get; set; }
    }

    /// <summary>Answers about the running app from its AndroidManifest.xml (see <see cref="Android.Content.Res.ResourceTable"/>).</summary>
    public class PackageManager : Java.Lang.Object
    {
        public sealed class PackageInfoFlags : Java.Lang.Object
        {
            private PackageInfoFlags(long value)
            {
                Value = value;
            }

            public long Value { get; }

            public static PackageInfoFlags Of(long value) => new PackageInfoFlags(value);
        }

        public PackageInfo GetPackageInfo(string packageName, Android.Content.PM.PackageInfoFlags flags) => GetPackageInfo(packageName);

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName);

        private static PackageInfo GetPackageInfo(string packageName)
        {
            if (packageName != Android.Content.Res.ResourceTable.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo
            {
                PackageName = packageName,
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

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTask = 0x00008000,
        ClearTop = 0x04000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000,
        GrantReadUriPermission = 0x00000001,
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type)
        {
            PackageName = context?.PackageName;
            Type = type;
        }

        public string PackageName { get; }

        public string ClassName => Type.FullName;

        /// <summary>The .NET class of the component.</summary>
        public Type Type { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionLocaleChanged = "android.intent.action.LOCALE_CHANGED";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        private readonly Bundle _extras = new Bundle();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Uri uri)
        {
            Action = action;
            Data = uri;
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
        public virtual ActivityFlags Flags { get; set; }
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

        public virtual Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public virtual Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public virtual Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public virtual Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public virtual Intent PutExtra(string name, string value)
        {
            _extras.PutString(name, value);
            return this;
        }

        public virtual Intent PutExtra(string name, int value)
        {
            _extras.PutInt(name, value);
            return this;
        }

        public virtual Intent PutExtra(string name, bool value)
        {
            _extras.PutBoolean(name, value);
            return this;
        }

        public virtual Intent PutExtra(string name, long value)
        {
            _extras.PutLong(name, value);
            return this;
        }

        public virtual Intent PutExtras(Bundle extras)
        {
            foreach (var key in extras.KeySet())
            {
                switch (extras.Get(key))
                {
                    case string s: _extras.PutString(key, s); break;
                    case int i: _extras.PutInt(key, i); break;
                    case bool b: _extras.PutBoolean(key, b); break;
                    case long l: _extras.PutLong(key, l); break;
                    case Bundle bundle: _extras.PutBundle(key, bundle); break;
                }
            }
            return this;
        }

        public virtual bool HasExtra(string name) => _extras.ContainsKey(name);
        public virtual string GetStringExtra(string name) => _extras.GetString(name);
        public virtual int GetIntExtra(string name, int defaultValue) => _extras.GetInt(name, defaultValue);
        public virtual bool GetBooleanExtra(string name, bool defaultValue) => _extras.GetBoolean(name, defaultValue);
        public virtual long GetLongExtra(string name, long defaultValue) => _extras.GetLong(name, defaultValue);

        public override string ToString() =>
            $"Intent {{ act={Action} dat={Data} typ={Type} cmp={Component?.ClassName} extras={string.Join(",", _extras.KeySet())} }}";
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        public void AddAction(string action) => _actions.Add(action);

        public bool HasAction(string action) => _actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver()
        {
        }

        protected BroadcastReceiver(nint javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface IDialogInterface
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnCancelListener
    {
        void OnCancel(IDialogInterface dialog);
    }

    public class DialogKeyEventArgs : EventArgs
    {
        public DialogKeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
        {
            Handled = handled;
            KeyCode = keyCode;
            Event = e;
        }

        public bool Handled { get; set; }
        public Keycode KeyCode { get; }
        public KeyEvent Event { get; }
    }

    /// <summary>Content of local files: content:// and file:// uris name a path on this machine.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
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
        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers =
            new List<(BroadcastReceiver, IntentFilter, Context)>();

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

        /// <summary>The app's private folders, under ActivityThread.DataDirectory.</summary>
        public virtual Java.IO.File DataDir => AppDir(null);
        public virtual Java.IO.File FilesDir => AppDir("files");
        public virtual Java.IO.File CacheDir => AppDir("cache");

        private static Java.IO.File AppDir(string name)
        {
            var path = name == null ? ActivityThread.DataDirectory : Path.Combine(ActivityThread.DataDirectory, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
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
            if (intent.Component?.Type != null)
            {
                Looper.MainLooper.Post(() => ActivityThread.StartActivity(intent));
            }
            else
            {
                Console.WriteLine($"[Android] start activity: {intent}");
            }
        }

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
            {
                Receivers.Add((receiver, filter, this));
            }
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers)
            {
                if (Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                {
                    throw new ArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        /// <summary>Delivers the intent on the main thread to the receivers registered for its action.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> targets;
            lock (Receivers)
            {
                targets = Receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList();
            }
            foreach (var target in targets)
            {
                Looper.MainLooper.Post(() => target.Receiver.OnReceive(target.Context, intent));
            }
        }

        public string GetString(int resId) => ResourceTable.GetValue(resId) ?? string.Empty;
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
