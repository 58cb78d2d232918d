// Stand-in for MvvmCross Binding: binding modes (MvvmCross.Binding.MvxBindingMode).
namespace MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        /// <summary>The target binding's own default (OneWay for plain properties).</summary>
        Default,
        TwoWay,
        OneWay,
        OneTime
    }
}
