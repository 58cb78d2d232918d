// Stand-in for MvvmCross Binding: the owner extensions (MvvmCross.Binding.BindingContext
// .MvxBindingContextOwnerExtensions): CreateBindingSet, DelayBind, AddBinding.
using MvvmCross.Binding.Bindings;

namespace MvvmCross.Binding.BindingContext
{
    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget target)
            where TTarget : class, IMvxBindingContextOwner
            => new(target);

        public static void DelayBind(this IMvxBindingContextOwner owner, Action action) => owner.BindingContext.DelayBind(action);

        /// <summary>Registers the binding with the owner's context and gives it the current data context.</summary>
        public static void AddBinding(this IMvxBindingContextOwner owner, object target, IMvxUpdateableBinding binding)
        {
            owner.BindingContext.RegisterBinding(target, binding);
            if (owner.BindingContext.DataContext != null)
                binding.DataContext = owner.BindingContext.DataContext;
        }
    }
}
