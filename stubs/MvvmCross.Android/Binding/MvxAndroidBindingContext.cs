// Stand-in for MvvmCross's Android layer: the binding context of Android views
// (MvvmCross.Platforms.Android.Binding.BindingContext). BindingInflate inflates a layout and binds each view
// that carries a MvxBind attribute to this context's data context.
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.Parse;
using MvvmCross.Platforms.Android.Binding.Binders;

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public interface IMvxLayoutInflaterHolder
    {
        LayoutInflater LayoutInflater { get; }
    }

    public interface IMvxAndroidBindingContext : IMvxBindingContext, IMvxLayoutInflaterHolder
    {
        IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }
        View BindingInflate(int resourceId, ViewGroup viewGroup);
        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot);
    }

    public interface IMvxAndroidBindingContextOwner : IMvxBindingContextOwner
    {
    }

    public class MvxSimpleLayoutInflaterHolder : IMvxLayoutInflaterHolder
    {
        public MvxSimpleLayoutInflaterHolder(LayoutInflater layoutInflater)
        {
            LayoutInflater = layoutInflater;
        }

        public LayoutInflater LayoutInflater { get; }
    }

    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        private readonly Context _droidContext;

        public MvxAndroidBindingContext(Context droidContext, IMvxLayoutInflaterHolder layoutInflaterHolder, object source = null)
            : base(source)
        {
            _droidContext = droidContext;
            LayoutInflaterHolder = layoutInflaterHolder;
        }

        public IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }

        public LayoutInflater LayoutInflater => LayoutInflaterHolder?.LayoutInflater ?? LayoutInflater.From(_droidContext);

        public View BindingInflate(int resourceId, ViewGroup viewGroup) => BindingInflate(resourceId, viewGroup, viewGroup != null);

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            var inflater = LayoutInflater.CloneInContext(_droidContext ?? LayoutInflater.Context);
            var factory = new MvxBindingLayoutInflaterFactory(inflater);
            inflater.Factory2 = factory;
            View view;
            using (MvxAndroidBindingContextHelpers.Push(this))
                view = inflater.Inflate(resourceId, viewGroup, attachToRoot);
            foreach (var (target, bindingText) in factory.BoundViews)
            {
                foreach (var description in MvxBindingTextParser.Parse(bindingText))
                {
                    var binding = new MvxFullBinding(target, description);
                    RegisterBinding(target, binding);
                    if (DataContext != null)
                        binding.DataContext = DataContext;
                }
            }
            return view;
        }
    }

    /// <summary>The binding context that is inflating on this thread (used by views created during BindingInflate).</summary>
    public static class MvxAndroidBindingContextHelpers
    {
        [ThreadStatic]
        private static Stack<IMvxAndroidBindingContext> _current;

        public static IMvxAndroidBindingContext Current() => _current is { Count: > 0 } ? _current.Peek() : null;

        internal static IDisposable Push(IMvxAndroidBindingContext context)
        {
            _current ??= new Stack<IMvxAndroidBindingContext>();
            _current.Push(context);
            return new Pop();
        }

        private sealed class Pop : IDisposable
        {
            public void Dispose() => _current.Pop();
        }
    }

    public static class MvxAndroidBindingContextOwnerExtensions
    {
        public static View BindingInflate(this IMvxAndroidBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
            => ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup);

        public static View BindingInflate(this IMvxAndroidBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToRoot)
            => ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup, attachToRoot);
    }
}

namespace MvvmCross.Platforms.Android.Binding.Binders
{
    /// <summary>Creates each view of a layout through the inflater and remembers the views that carry MvxBind.</summary>
    public class MvxBindingLayoutInflaterFactory : LayoutInflater.IFactory2
    {
        private readonly LayoutInflater _inflater;

        public MvxBindingLayoutInflaterFactory(LayoutInflater inflater)
        {
            _inflater = inflater;
        }

        public List<(View View, string BindingText)> BoundViews { get; } = new();

        public View OnCreateView(View parent, string name, Context context, IAttributeSet attrs)
        {
            var view = _inflater.CreateView(name, null, attrs);
            var bindingText = attrs?.GetAttributeValue(null, "MvxBind");
            if (!string.IsNullOrWhiteSpace(bindingText))
                BoundViews.Add((view, bindingText));
            return view;
        }

        public View OnCreateView(string name, Context context, IAttributeSet attrs) => OnCreateView(null, name, context, attrs);
    }
}
