// Stand-in for Mono.Android's LayoutInflater: builds a view tree from the app's layout XML.
// A layout id is looked up in res/R.txt (see Android.Content.Res.ResourceTable), its file read from
// res/layout/<name>.xml, and each element created by class name — plain Android names (TextView,
// LinearLayout) or qualified ones (androidx.recyclerview.widget.RecyclerView, the app's own classes, by
// .NET full name or [Register] name, case-insensitive, else by simple name) — through its
// (Context, IAttributeSet) constructor. <include>, <merge>, <view class=…> are followed;
// <fragment android:id=…> becomes a FrameLayout container with that id.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Android.Views
{
    using Android.Content;
    using Android.Content.Res;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Runtime;
    using Android.Util;
    using Android.Widget;

    public class InflateException : Exception
    {
        public InflateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly ConcurrentDictionary<string, XDocument> Layouts = new ConcurrentDictionary<string, XDocument>();
        private static readonly ConcurrentDictionary<string, Type> ViewTypes = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private static readonly XNamespace Ns = ResourceTable.AndroidNs;

        protected LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>Asked first for each element's view; returning null lets the inflater create it.</summary>
        public IFactory2 Factory2 { get; set; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public virtual LayoutInflater CloneInContext(Context newContext) => new LayoutInflater(newContext) { Factory2 = Factory2 };

        public virtual View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = LoadLayout(resource);
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                {
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true", null);
                }
                InflateChildren(element, root);
                return root;
            }
            var view = CreateViewFromElement(root, element);
            var attrs = new XmlAttributeSet(element);
            if (root != null)
            {
                view.LayoutParameters = root.GenerateLayoutParams(attrs);
            }
            InflateChildren(element, view as ViewGroup);
            if (root != null && attachToRoot)
            {
                root.AddView(view, view.LayoutParameters);
                return root;
            }
            return view;
        }

        /// <summary>Creates the view for a class name (as in a layout element) with its attributes applied.</summary>
        public View CreateView(string name, string prefix, IAttributeSet attrs)
        {
            var fullName = prefix != null && !name.Contains('.') ? prefix + name : name;
            var type = ResolveViewType(fullName) ?? throw new InflateException($"Error inflating class {fullName}: no such view class", null);
            View view;
            try
            {
                var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
                var withAttrs = type.GetConstructor(flags, new[] { typeof(Context), typeof(IAttributeSet) });
                view = withAttrs != null
                    ? (View)withAttrs.Invoke(new object[] { Context, attrs })
                    : (View)(type.GetConstructor(flags, new[] { typeof(Context) })
                        ?? throw new MissingMethodException(type.FullName, ".ctor(Context, IAttributeSet)")).Invoke(new object[] { Context });
            }
            catch (Exception e)
            {
                throw new InflateException($"Error inflating class {fullName} ({(attrs as XmlAttributeSet)?.PositionDescription})", e is TargetInvocationException { InnerException: { } inner } ? inner : e);
            }
            if (attrs is XmlAttributeSet set)
            {
                ApplyAttributes(view, set);
            }
            return view;
        }

        private XElement LoadLayout(int resource)
        {
            if (resource == Android.Resource.Layout.SimpleListItem1)
            {
                return XElement.Parse($"<TextView xmlns:android=\"{Ns}\" android:id=\"@android:id/text1\" android:layout_width=\"match_parent\" android:layout_height=\"wrap_content\" />");
            }
            var name = ResourceTable.GetName(resource);
            if (name?.Type != "layout")
            {
                throw new Resources.NotFoundException(resource);
            }
            var file = ResourceTable.ResolveAlias("layout", name.Value.Name).Name + ".xml";
            var dir = System.IO.Path.Combine(ResourceTable.Directory, "layout");
            var path = System.IO.Path.Combine(dir, file);
            if (!System.IO.File.Exists(path) && System.IO.Directory.Exists(dir))
            {
                path = System.IO.Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(System.IO.Path.GetFileName(f), file, StringComparison.OrdinalIgnoreCase)) ?? path;
            }
            return Layouts.GetOrAdd(path, p => XDocument.Load(p, LoadOptions.SetLineInfo | LoadOptions.SetBaseUri)).Root;
        }

        private void InflateChildren(XElement parentElement, ViewGroup parent)
        {
            foreach (var element in parentElement.Elements())
            {
                switch (element.Name.LocalName)
                {
                    case "requestFocus":
                    case "tag":
                        continue;
                    case "include":
                        var layout = ResourceTable.ResolveReference((string)element.Attribute("layout"));
                        if (LoadLayout(layout).Name.LocalName == "merge")
                        {
                            Inflate(layout, parent, true);
                            continue;
                        }
                        var included = Inflate(layout, parent, false);
                        var includeAttrs = new XmlAttributeSet(element);
                        if (includeAttrs.GetAttributeValue(Ns.NamespaceName, "id") is { } includeId)
                        {
                            included.Id = ResourceTable.ResolveReference(includeId);
                        }
                        if (includeAttrs.GetAttributeValue(Ns.NamespaceName, "layout_width") != null)
                        {
                            included.LayoutParameters = parent.GenerateLayoutParams(includeAttrs);
                        }
                        parent.AddView(included, included.LayoutParameters);
                        continue;
                }
                var view = CreateViewFromElement(parent, element);
                var attrs = new XmlAttributeSet(element);
                var layoutParams = parent?.GenerateLayoutParams(attrs);
                InflateChildren(element, view as ViewGroup);
                if (parent == null)
                {
                    throw new InflateException($"{attrs.PositionDescription}: {view} has children but is no ViewGroup", null);
                }
                parent.AddView(view, layoutParams);
            }
        }

        private View CreateViewFromElement(View parent, XElement element)
        {
            var name = element.Name.LocalName;
            var attrs = new XmlAttributeSet(element);
            if (name == "view")
            {
                name = (string)element.Attribute("class");
            }
            else if (name == "fragment")
            {
                var container = new FrameLayout(Context, attrs);
                ApplyAttributes(container, attrs);
                return container;
            }
            var view = Factory2?.OnCreateView(parent, name, Context, attrs) ?? CreateView(name, null, attrs);
            ApplyAttributes(view, attrs);
            return view;
        }

        private static void ApplyAttributes(View view, XmlAttributeSet attrs)
        {
            string Android(string name) => attrs.GetAttributeValue(Ns.NamespaceName, name);
            bool? Bool(string name) => bool.TryParse(Android(name), out var value) ? value : null;
            string Text(string value) => value != null && value.StartsWith("@", StringComparison.Ordinal) && value.Contains('/')
                ? ResourceTable.GetValue(ResourceTable.GetName(ResourceTable.ResolveReference(value))?.Type ?? "string", value.Substring(value.IndexOf('/') + 1))
                : value;

            if (Android("id") is { } id)
            {
                view.Id = ResourceTable.ResolveReference(id);
            }
            if (Android("tag") is { } tag)
            {
                view.Tag = Text(tag);
            }
            switch (Android("visibility"))
            {
                case "visible": view.Visibility = ViewStates.Visible; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
                case "gone": view.Visibility = ViewStates.Gone; break;
            }
            if (Bool("enabled") is { } enabled)
            {
                view.Enabled = enabled;
            }
            if (Bool("clickable") is { } clickable)
            {
                view.Clickable = clickable;
            }
            if (Bool("focusable") is { } focusable)
            {
                view.Focusable = focusable;
            }
            if (Bool("focusableInTouchMode") is { } focusableInTouchMode)
            {
                view.FocusableInTouchMode = focusableInTouchMode;
            }
            if (Android("background") is { } background)
            {
                if (background.StartsWith("#", StringComparison.Ordinal))
                {
                    view.SetBackgroundColor(new Color(ResourceTable.ParseColor(background)));
                }
                else if (ResourceTable.ResolveReference(background) is var backgroundId and not 0)
                {
                    view.SetBackgroundResource(backgroundId);
                }
            }
            if (view is TextView textView)
            {
                if (Android("text") is { } text)
                {
                    textView.Text = Text(text);
                }
                if (Android("hint") is { } hint)
                {
                    textView.Hint = Text(hint);
                }
            }
            if (view is CompoundButton compoundButton && Bool("checked") is { } isChecked)
            {
                compoundButton.Checked = isChecked;
            }
            if (view is LinearLayout linearLayout && Android("orientation") is { } orientation)
            {
                linearLayout.Orientation = orientation == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            }
            if (view is ImageView imageView
                && (Android("src") ?? attrs.GetAttributeValue(null, "srcCompat")) is { } src
                && ResourceTable.ResolveReference(src) is var srcId and not 0)
            {
                imageView.SetImageResource(srcId);
            }
        }

        private static Type ResolveViewType(string name)
        {
            if (ViewTypes.TryGetValue(name, out var known))
            {
                return known;
            }
            var views = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(LoadableTypes)
                .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
                .ToList();
            var simpleName = name.Substring(name.LastIndexOf('.') + 1);
            var type = views.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
                ?? views.FirstOrDefault(t => string.Equals(t.GetCustomAttribute<RegisterAttribute>(false)?.Name?.Replace('/', '.'), name, StringComparison.OrdinalIgnoreCase))
                ?? (name.Contains('.')
                    ? null
                    : views.FirstOrDefault(t => t.Namespace == "Android.Widget" && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                        ?? views.FirstOrDefault(t => t.Namespace == "Android.Views" && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
                ?? views.Where(t => string.Equals(t.Name, simpleName, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(t => CommonSuffixLength(t.FullName, name))
                    .FirstOrDefault();
            if (type != null)
            {
                ViewTypes[name] = type;
            }
            return type;
        }

        private static int CommonSuffixLength(string a, string b)
        {
            var n = 0;
            while (n < a.Length && n < b.Length && char.ToLowerInvariant(a[a.Length - 1 - n]) == char.ToLowerInvariant(b[b.Length - 1 - n]))
            {
                n++;
            }
            return n;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        public interface IFactory
        {
            View OnCreateView(string name, Context context, IAttributeSet attrs);
        }

        public interface IFactory2 : IFactory
        {
            View OnCreateView(View parent, string name, Context context, IAttributeSet attrs);
        }
    }

    /// <summary>The attributes of one layout element (xmlns declarations left out).</summary>
    internal sealed class XmlAttributeSet : IAttributeSet
    {
        private readonly XElement _element;
        private readonly List<XAttribute> _attributes;

        public XmlAttributeSet(XElement element)
        {
            _element = element;
            _attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
        }

        public int AttributeCount => _attributes.Count;

        public string PositionDescription =>
            $"{System.IO.Path.GetFileName(_element.BaseUri)} line {((IXmlLineInfo)_element).LineNumber} <{_element.Name.LocalName}>";

        public string GetAttributeName(int index) => _attributes[index].Name.LocalName;

        public string GetAttributeNamespace(int index) => _attributes[index].Name.NamespaceName;

        public string GetAttributeValue(int index) => _attributes[index].Value;

        public string GetAttributeValue(string namespaceURI, string name) =>
            _attributes.FirstOrDefault(a => a.Name.LocalName == name && (string.IsNullOrEmpty(namespaceURI) || a.Name.NamespaceName == namespaceURI))?.Value;
    }
}
