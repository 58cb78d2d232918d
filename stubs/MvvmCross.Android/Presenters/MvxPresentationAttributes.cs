// Stand-in for MvvmCross's Android layer: the presentation attributes read by the presenter
// (MvvmCross.Platforms.Android.Presenters.Attributes).
namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    /// <summary>
    /// The fragment is shown in the view with id FragmentContentId of the activity showing
    /// ActivityHostViewModelType (the current activity when null); animations of int.MinValue are none.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxFragmentPresentationAttribute : Attribute
    {
        public const int DefaultFragmentContentId = 16908290; // android.R.id.content

        public MvxFragmentPresentationAttribute(
            Type activityHostViewModelType = null,
            int fragmentContentId = DefaultFragmentContentId,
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

        public Type ActivityHostViewModelType { get; set; }
        public int FragmentContentId { get; set; }
        public bool AddToBackStack { get; set; }
        public int EnterAnimation { get; set; }
        public int ExitAnimation { get; set; }
        public int PopEnterAnimation { get; set; }
        public int PopExitAnimation { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>The dialog fragment is shown over the current activity.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxDialogFragmentPresentationAttribute : Attribute
    {
        public bool Cancelable { get; set; } = true;
        public string Tag { get; set; }
    }

    /// <summary>The activity is started for its view model (the default for activities).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxActivityPresentationAttribute : Attribute
    {
    }
}
