// Stand-in for MvvmCross's Android layer: the presentation attributes read by the presenter
// (MvvmCross.Platforms.Android.Presenters.Attributes).
namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    /// <summary>
    /// The fragment is shown in the view with id FragmentContentId of the activity showing
    /// ActivityHostViewModelType; animations of int.MinValue are none.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxFragmentPresentationAttribute : Attribute
    {
        public MvxFragmentPresentationAttribute(
            Type activityHostViewModelType,
            int fragmentContentId,
            bool addToBackStack = false,
            int enterAnimation = int.MinValue,
            int exitAnimation = int.MinValue,
            int popEnterAnimation = int.MinValue,
            int popExitAnimation = int.MinValue)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
            EnterAnimation = enterAnimation;
            ExitAnimation = exitAnimation;
            PopEnterAnimation = popEnterAnimation;
            PopExitAnimation = popExitAnimation;
        }

        public Type ActivityHostViewModelType { get; }
        public int FragmentContentId { get; }
        public bool AddToBackStack { get; set; }
        public int EnterAnimation { get; }
        public int ExitAnimation { get; }
        public int PopEnterAnimation { get; }
        public int PopExitAnimation { get; }
    }

    /// <summary>The dialog fragment is shown over the current activity.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxDialogFragmentPresentationAttribute : Attribute
    {
    }
}
