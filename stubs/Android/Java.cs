// Stand-in for the Java binding layer of Mono.Android: Java.Lang, Java.Interop, Java.IO, Java.Util,
// Java.Security and Android.Runtime. Plain .NET objects, no Java VM behind them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        /// <summary>
        /// The name is dropped, whereas Mono.Android's RegisterAttribute keeps it in a Name
        /// property.
        /// </summary>
        public RegisterAttribute(string name)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
        }
    }

    public readonly struct JniObjectReference
    {
        public JniObjectReference(nint handle)
        {
            Handle = handle;
        }

        public nint Handle { get; }

        public bool IsValid => Handle != 0;
    }
}

namespace Java.Lang
{
    using Android.Runtime;
    using Java.Interop;

    /// <summary>Root of all Java-side objects. The handle is a plain counter; Dispose clears it.</summary>
    public class Object : IDisposable
    {
        private static long _nextHandle;

        public Object()
        {
            Handle = (nint)Interlocked.Increment(ref _nextHandle);
        }

        public Object(nint handle, JniHandleOwnership transfer)
        {
            Handle = handle != 0 ? handle : (nint)Interlocked.Increment(ref _nextHandle);
        }

        public nint Handle { get; private set; }

        public JniObjectReference PeerReference => new JniObjectReference(Handle);

        public Class Class => Class.Of(GetType());

        public void Dispose()
        {
            Dispose(true);
            Handle = 0;
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(int value) => new Boxed(value);
        public static implicit operator Object(long value) => new Boxed(value);
        public static implicit operator Object(float value) => new Boxed(value);
        public static implicit operator Object(string value) => value == null ? null : new Boxed(value);

        public static explicit operator int(Object value) => Convert.ToInt32(Unbox(value), CultureInfo.InvariantCulture);
        public static explicit operator float(Object value) => Convert.ToSingle(Unbox(value), CultureInfo.InvariantCulture);

        private static object Unbox(Object value) =>
            value is Boxed boxed ? boxed.Value : throw new InvalidCastException($"{value?.GetType().Name ?? "null"} holds no primitive value");

        /// <summary>A .NET value held as a Java object (java.lang.Integer, java.lang.String …).</summary>
        internal sealed class Boxed : Object
        {
            public Boxed(object value)
            {
                Value = value;
            }

            public object Value { get; }

            public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);

            public override bool Equals(object obj) => obj is Boxed other && Equals(Value, other.Value);

            public override int GetHashCode() => Value?.GetHashCode() ?? 0;
        }
    }

    public sealed class Class : Object
    {
        private static readonly Dictionary<Type, Class> Classes = new Dictionary<Type, Class>();

        private Class(Type type)
        {
            Type = type;
        }

        /// <summary>The .NET type this class stands for.</summary>
        public Type Type { get; }

        /// <summary>
        /// Gives the .NET full name, such as System.Int32 for Integer.Type, whereas Mono.Android
        /// gives the Java class name, such as int or java.lang.String.
        /// </summary>
        public string Name => Type.FullName;

        public static Class Of(Type type)
        {
            lock (Classes)
            {
                if (!Classes.TryGetValue(type, out var cls))
                {
                    cls = new Class(type);
                    Classes[type] = cls;
                }
                return cls;
            }
        }

        public override string ToString() => "class " + Name;
    }

    public interface ICharSequence
    {
    }

    public sealed class Integer : Object
    {
        public static Class Type => Class.Of(typeof(int));
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action _action;

        public Runnable(Action handler)
        {
            _action = handler;
        }

        public void Run() => _action?.Invoke();
    }

    public static class Math
    {
        public static int Round(float a) => (int)System.Math.Floor(a + 0.5f);
    }
}

namespace Java.IO
{
    /// <summary>A path on the local file system, as java.io.File.</summary>
    public class File : Java.Lang.Object
    {
        private readonly string _path;

        public File(string pathname)
        {
            _path = pathname;
        }

        public File(File parent, string child)
        {
            _path = parent == null ? child : System.IO.Path.Combine(parent._path, child);
        }

        public string AbsolutePath => System.IO.Path.GetFullPath(_path);

        public string CanonicalPath
        {
            get
            {
                var full = System.IO.Path.GetFullPath(_path);
                var info = new FileInfo(full);
                // Only a link at the last path component is followed, whereas java.io.File also
                // resolves links in the folders leading to it.
                var target = info.Exists || Directory.Exists(full)
                    ? (info.ResolveLinkTarget(true)?.FullName ?? full)
                    : full;
                return target.Length > 1 ? target.TrimEnd(System.IO.Path.DirectorySeparatorChar) : target;
            }
        }

        public File CanonicalFile => new File(CanonicalPath);

        public string Parent => System.IO.Path.GetDirectoryName(_path) is { Length: > 0 } parent ? parent : null;

        public File ParentFile => Parent is { } parent ? new File(parent) : null;

        public bool Exists() => System.IO.File.Exists(_path) || Directory.Exists(_path);

        public bool CreateNewFile()
        {
            try
            {
                using (new FileStream(_path, FileMode.CreateNew))
                {
                }
                return true;
            }
            catch (IOException) when (Exists())
            {
                return false;
            }
        }

        public bool Mkdirs()
        {
            if (Directory.Exists(_path))
            {
                return false;
            }
            // A folder that cannot be created makes this throw, whereas java.io.File.mkdirs
            // returns false.
            Directory.CreateDirectory(_path);
            return true;
        }

        public override bool Equals(object obj) => obj is File other && other._path == _path;

        public override int GetHashCode() => _path.GetHashCode();

        public override string ToString() => _path;
    }

    /// <summary>Buffered writing to a stream, as java.io.BufferedOutputStream over a .NET stream.</summary>
    public class BufferedOutputStream : Java.Lang.Object
    {
        private readonly BufferedStream _stream;

        public BufferedOutputStream(Stream stream)
        {
            _stream = new BufferedStream(stream);
        }

        public Task WriteAsync(byte[] buffer, int offset, int count) => _stream.WriteAsync(buffer, offset, count);

        public void Flush() => _stream.Flush();

        public void Close() => _stream.Dispose();
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        private readonly CultureInfo _culture;

        /// <summary>
        /// A name that .NET rejects throws CultureNotFoundException here, whereas java.util.Locale
        /// accepts any string.
        /// </summary>
        public Locale(string language)
            : this(CultureInfo.GetCultureInfo(language))
        {
        }

        private Locale(CultureInfo culture)
        {
            _culture = culture;
        }

        public string DisplayName => _culture.DisplayName;

        public string Language => _culture.TwoLetterISOLanguageName;

        public string Country => _culture.IsNeutralCulture || _culture.Name.Length == 0
            ? string.Empty
            : (_culture.Name.Split('-') is var parts && parts.Length > 1 ? parts[^1] : string.Empty);

        public string Script => _culture.Name.Split('-') is var parts && parts.Length == 3 ? parts[1] : string.Empty;

        public static Locale[] GetAvailableLocales() =>
            Array.ConvertAll(CultureInfo.GetCultures(CultureTypes.AllCultures), c => new Locale(c));

        /// <summary>
        /// A culture with a script, such as sr-Latn-RS, gives sr_Latn_RS, whereas
        /// java.util.Locale.toString puts the script last, as sr_RS_#Latn.
        /// </summary>
        public override string ToString() => _culture.Name.Replace('-', '_');
    }
}

namespace Java.Security
{
    /// <summary>Imported by the app; nothing in it is used.</summary>
    public abstract class MessageDigest : Java.Lang.Object
    {
    }
}
