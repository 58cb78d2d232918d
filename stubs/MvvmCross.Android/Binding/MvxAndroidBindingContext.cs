// Stand-in for MvvmCross's Android layer: the binding context of Android views
// (MvvmCross.Platforms.Android.Binding.BindingContext). BindingInflate inflates a layout with the holder's
// inflater; the views are bound by the fluent bindings the code applies to this context.
using Android.Content;
using Android.Views;
using MvvmCross.Binding.BindingContext;

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public interface IMvxLayoutInflaterHolder
    {
        LayoutInflater LayoutInflater { get; }
    }

    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        IMvxLayoutInflaterHolder LayoutInflaterHolder { get; }
        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot);
    }

    public interface IMvxAndroidBindingContextOwner : IMvxBindingContextOwner
    {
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

        public IMvxLayoutInflaterHolder LayoutInflaterHolder { get; }

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
            => (LayoutInflaterHolder?.LayoutInflater ?? LayoutInflater.From(_droidContext)).Inflate(resourceId, viewGroup, attachToRoot);
    }

    public static class MvxAndroidBindingContextOwnerExtensions
    {
        public static View BindingInflate(this IMvxAndroidBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
            => ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup, viewGroup != null);
    }
}

namespace MvvmCross.Platforms.Android.Binding.Binders
{
    /// <summary>The namespace, imported by the Ui project and otherwise unused.</summary>
    internal static class NamespaceMarker
    {
    }
}
