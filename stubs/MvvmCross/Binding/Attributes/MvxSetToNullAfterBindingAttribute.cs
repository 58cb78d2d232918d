// Stand-in for MvvmCross Binding: marks a bound property to be set to null when its bindings are cleared
// (MvvmCross.Binding.Attributes.MvxSetToNullAfterBindingAttribute); MvxBindingContext.ClearAllBindings does so.
namespace MvvmCross.Binding.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MvxSetToNullAfterBindingAttribute : Attribute
    {
    }
}
