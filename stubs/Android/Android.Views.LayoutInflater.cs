// Stand-in for Mono.Android's LayoutInflater: builds a view tree from the app's layout XML.
// A layout id is looked up in res/R.txt (see Android.Content.Res.ResourceTable), its file read from
// res/layout/<name>.xml, and each element created by class name — plain Android names (TextView,
// LinearLayout) or qualified ones (the app's own classes, MvvmCross's, by .NET full name, case-insensitive) — through its
// (Context, IAttributeSet) constructor; <fragment android:id=…> becomes a FrameLayout container with that id.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Android.Views
{
    using Android.Content;
    using Android.Content.Res;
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

        /// <summary>
        /// Builds a new inflater on every call, so a Factory2 set on one inflater is not seen by
        /// the next. Android returns the context's shared inflater service.
        /// </summary>
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public virtual View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = LoadLayout(resource);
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
            // The prefix is added only to names without a dot. When no (Context, IAttributeSet)
            // constructor exists, the constructor taking only a Context is tried. Android always
            // joins prefix and name and requires the two-argument constructor.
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
            if (name == "fragment")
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
            if (Android("id") is { } id)
            {
                view.Id = ResourceTable.ResolveReference(id);
            }
            if (Android("tag") is { } tag)
            {
                view.Tag = tag;
            }
            // Only id, tag, text, orientation and the value gone are read. A visibility of
            // invisible leaves the view Visible here, whereas on Android the view reads its own
            // attributes and becomes Invisible.
            if (Android("visibility") == "gone")
            {
                view.Visibility = ViewStates.Gone;
            }
            if (view is TextView textView && Android("text") is { } text)
            {
                textView.Text = text;
            }
            if (view is LinearLayout linearLayout && Android("orientation") is { } orientation)
            {
                linearLayout.Orientation = orientation == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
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
            var type = views.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
                ?? (name.Contains('.')
                    ? null
                    : views.FirstOrDefault(t => t.Namespace == "Android.Widget" && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                        ?? views.FirstOrDefault(t => t.Namespace == "Android.Views" && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)));
            if (type != null)
            {
                ViewTypes[name] = type;
            }
            return type;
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

        public string GetAttributeValue(int index) => _attributes[index].Value;

        public string GetAttributeValue(string namespaceURI, string name) =>
            _attributes.FirstOrDefault(a => a.Name.LocalName == name && (string.IsNullOrEmpty(namespaceURI) || a.Name.NamespaceName == namespaceURI))?.Value;
    }
}
