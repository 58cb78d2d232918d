// Stand-in for Mono.Android's resources (Android.Content.Res): the app's compiled resources are read
// from `res/` under AppContext.BaseDirectory — aapt's symbol list res/R.txt for the ids, res/values*/*.xml
// for values, res/layout/*.xml for layouts (see Android.Views.LayoutInflater) — and its package name
// and version from AndroidManifest.xml beside the app (or in res/).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.Res
{
    using Android.Graphics;
    using Android.Util;

    /// <summary>The app's resource ids and values.</summary>
    public static class ResourceTable
    {
        private static readonly object Sync = new object();
        private static Dictionary<int, (string Type, string Name)> _names;
        private static Dictionary<(string Type, string Name), int> _ids;
        private static Dictionary<(string Type, string Name), string> _values;
        private static XElement _manifest;
        private static bool _manifestRead;
        private static string _directory;

        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        /// <summary>The res folder; AppContext.BaseDirectory/res unless set.</summary>
        public static string Directory
        {
            get => _directory ?? System.IO.Path.Combine(AppContext.BaseDirectory, "res");
            set
            {
                lock (Sync)
                {
                    _directory = value;
                    _names = null;
                    _ids = null;
                    _values = null;
                    _manifestRead = false;
                }
            }
        }

        public static string PackageName =>
            (string)Manifest?.Attribute("package") ?? Assembly.GetEntryAssembly()?.GetName().Name?.ToLowerInvariant() ?? "app";

        public static string VersionName =>
            (string)Manifest?.Attribute(AndroidNs + "versionName") ?? Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0";

        public static long VersionCode =>
            long.TryParse((string)Manifest?.Attribute(AndroidNs + "versionCode"), out var code) ? code : 1;

        private static XElement Manifest
        {
            get
            {
                lock (Sync)
                {
                    if (!_manifestRead)
                    {
                        _manifestRead = true;
                        var file = new[]
                        {
                            System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"),
                            System.IO.Path.Combine(Directory, "AndroidManifest.xml"),
                        }.FirstOrDefault(System.IO.File.Exists);
                        _manifest = file == null ? null : XDocument.Load(file).Root;
                    }
                    return _manifest;
                }
            }
        }

        private static void Load()
        {
            lock (Sync)
            {
                if (_names != null)
                {
                    return;
                }
                var names = new Dictionary<int, (string, string)>();
                var ids = new Dictionary<(string, string), int>();
                var rTxt = System.IO.Path.Combine(Directory, "R.txt");
                foreach (var line in System.IO.File.Exists(rTxt) ? System.IO.File.ReadLines(rTxt) : Enumerable.Empty<string>())
                {
                    // int <type> <name> 0x7f0a0012 — the int[] styleable lines carry no single id.
                    var parts = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 4 && parts[0] == "int" && parts[3].StartsWith("0x", StringComparison.Ordinal))
                    {
                        var id = int.Parse(parts[3].Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                        names[id] = (parts[1], parts[2]);
                        ids[(parts[1], parts[2])] = id;
                    }
                }
                var values = new Dictionary<(string, string), string>();
                var valuesDir = System.IO.Path.Combine(Directory, "values");
                if (System.IO.Directory.Exists(valuesDir))
                {
                    foreach (var file in System.IO.Directory.GetFiles(valuesDir, "*.xml"))
                    {
                        foreach (var element in XDocument.Load(file).Root?.Elements() ?? Enumerable.Empty<XElement>())
                        {
                            var type = element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName;
                            var name = (string)element.Attribute("name");
                            if (type != null && name != null)
                            {
                                values[(type, name)] = element.Value.Trim();
                            }
                        }
                    }
                }
                _ids = ids;
                _values = values;
                _names = names;
            }
        }

        /// <summary>The type and name of an app resource id, e.g. ("layout", "view_statusbar").</summary>
        public static (string Type, string Name)? GetName(int id)
        {
            Load();
            return _names.TryGetValue(id, out var name) ? name : null;
        }

        public static int GetId(string type, string name)
        {
            Load();
            return _ids.TryGetValue((type, name), out var id) ? id : 0;
        }

        /// <summary>
        /// The id that a reference names: "@+id/foo", "@id/foo", "@layout/bar", "@android:id/text1"; 0 if none.
        /// </summary>
        public static int ResolveReference(string reference)
        {
            if (string.IsNullOrEmpty(reference) || reference[0] != '@')
            {
                return 0;
            }
            var body = reference.Substring(1).TrimStart('+');
            var slash = body.IndexOf('/');
            if (slash < 0)
            {
                return 0;
            }
            var type = body.Substring(0, slash);
            var name = body.Substring(slash + 1);
            if (type.StartsWith("android:", StringComparison.Ordinal))
            {
                return FrameworkId(type.Substring("android:".Length), name);
            }
            return GetId(type, name);
        }

        private static int FrameworkId(string type, string name)
        {
            var className = char.ToUpperInvariant(type[0]) + type.Substring(1);
            var field = typeof(Android.Resource).GetNestedType(className)?.GetFields()
                .FirstOrDefault(f => string.Equals(f.Name, name.Replace("_", string.Empty), StringComparison.OrdinalIgnoreCase));
            return field == null ? 0 : (int)field.GetRawConstantValue();
        }

        /// <summary>The text of a value resource (colour, dimension, string …), references followed.</summary>
        public static string GetValue(int id) => GetName(id) is { } name ? GetValue(name.Type, name.Name) : null;

        public static string GetValue(string type, string name)
        {
            var target = ResolveAlias(type, name);
            return _values.TryGetValue(target, out var value) && !IsReference(value) ? value : null;
        }

        /// <summary>The resource an alias value (e.g. &lt;item type="layout" name="a"&gt;@layout/b&lt;/item&gt;) stands for.</summary>
        public static (string Type, string Name) ResolveAlias(string type, string name)
        {
            Load();
            for (var depth = 0; depth < 10 && _values.TryGetValue((type, name), out var value) && IsReference(value); depth++)
            {
                var body = value.Substring(1).TrimStart('+');
                type = body.Substring(0, body.IndexOf('/'));
                name = body.Substring(body.IndexOf('/') + 1);
            }
            return (type, name);
        }

        private static bool IsReference(string value) => value.StartsWith("@", StringComparison.Ordinal) && value.Contains('/');

        /// <summary>A dimension in pixels ("12dp", "3px"), at the stand-in's density of 1.</summary>
        public static float ParseDimension(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }
            var number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            var unit = value.Substring(number.Length).Trim();
            var amount = float.Parse(number, CultureInfo.InvariantCulture);
            // Only dp and dip are scaled. Units such as sp, pt, in and mm come back as the bare
            // number, whereas Android converts them.
            return unit is "dp" or "dip" ? amount * Resources.Shared.DisplayMetrics.Density : amount;
        }

        /// <summary>A colour "#RRGGBB" or "#AARRGGBB" as ARGB.</summary>
        public static int ParseColor(string value)
        {
            // Only six or eight hex digits are handled. The short "#RGB" and "#ARGB" forms that
            // Android accepts are not expanded: "#F00" parses as 0x00000F00, which is transparent.
            var hex = value.TrimStart('#');
            return unchecked((int)uint.Parse(hex.Length == 6 ? "FF" + hex : hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Shared = new Resources();

        public virtual DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public virtual float GetDimension(int id) =>
            ResourceTable.ParseDimension(ResourceTable.GetValue(id) ?? throw new NotFoundException(id));

        public virtual int GetDimensionPixelSize(int id)
        {
            var px = GetDimension(id);
            var rounded = (int)(px + 0.5f);
            // Negative values truncate toward zero rather than round away from it. For example,
            // -1.6 gives (int)(-1.1) = -1 and -0.3 gives 0, where Android gives -2 and -1.
            return rounded == 0 && px > 0 ? 1 : rounded;
        }

        public virtual int GetColor(int id, Theme theme) => ResourceTable.ParseColor(ResourceTable.GetValue(id) ?? throw new NotFoundException(id));

        public class Theme : Java.Lang.Object
        {
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(int id)
                : base($"Resource ID #0x{id:x} (resources: {ResourceTable.Directory})")
            {
            }
        }
    }

    /// <summary>The app's assets: the Assets folder beside the app.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Shared = new AssetManager();
    }

    public class ColorStateList : Java.Lang.Object
    {
        private readonly int[] _colors;

        /// <summary>Nothing is drawn in a state, so only the colours are kept.</summary>
        public ColorStateList(int[][] states, int[] colors)
        {
            _colors = colors;
        }

        /// <summary>
        /// Takes the last colour, whereas Android's getDefaultColor uses the colour of the first
        /// empty state spec, or else the first colour. The two agree for ValueOf's single entry.
        /// </summary>
        public int DefaultColor => _colors.Length > 0 ? _colors[^1] : 0;

        public static ColorStateList ValueOf(Color color) => new ColorStateList(new[] { Array.Empty<int>() }, new[] { color.ToArgb() });
    }

    /// <summary>The values of styleable attributes, read from the attribute set of an inflated element.</summary>
    public class TypedArray : Java.Lang.Object
    {
        private readonly IAttributeSet _set;
        private readonly int[] _attrs;

        internal TypedArray(IAttributeSet set, int[] attrs)
        {
            _set = set;
            _attrs = attrs;
        }

        private string Raw(int index)
        {
            if (_set == null || index < 0 || index >= _attrs.Length)
            {
                return null;
            }
            // Attributes match by bare name, whatever their namespace, and the value comes back as
            // written. A reference such as @bool/x is not followed as Android's TypedArray would
            // follow it, and no style or theme defaults apply.
            var name = ResourceTable.GetName(_attrs[index])?.Name;
            for (var i = 0; name != null && i < _set.AttributeCount; i++)
            {
                if (_set.GetAttributeName(i) == name)
                {
                    return _set.GetAttributeValue(i);
                }
            }
            return null;
        }

        /// <summary>
        /// bool.TryParse accepts only a literal true or false, in any case. Anything else,
        /// including a resource reference, gives defValue.
        /// </summary>
        public bool GetBoolean(int index, bool defValue) => bool.TryParse(Raw(index), out var value) ? value : defValue;

        /// <summary>
        /// Does nothing, so a second call is harmless, whereas Android throws a RuntimeException
        /// when a TypedArray is recycled twice.
        /// </summary>
        public void Recycle()
        {
        }
    }
}
