namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management
{
    /// <summary>
    /// The animation manager handles bulk animations. When views are animated, mostly animations are not 
    /// in isolation, several views are animated at the same time.
    /// 
    /// <see cref="BeginAnimation"/> together with a call to <see cref="CommitAnimation"/> adds all of the 
    /// views that are within the animation action and animates them in parallel.
    /// Use this for multiple cards that are changed when the zoom value changes.
    /// </summary>
    public interface IAnimationManager
    {
        /// <summary>
        /// This is a flags value, so one animation group can combine several types, for example
        /// KpiValueScaling | SparklineStateChange = 0x05. None means no animation group is running.
        /// Animations added with AddAnimations between BeginAnimation and CommitAnimation run
        /// together as one group. CancelCurrentAnimation drops a group that was begun but not
        /// committed.
        /// </summary>
        AnimationType CurrentAnimationType { get; set; }

        /// <summary>
        /// Indicates currently animating.
        /// </summary>
        bool IsAnimating { get; }

        /// <summary>
        /// An event to signal when the IsAnimating flag changes.
        /// </summary>
        event EventHandler<bool> IsAnimatingChanged;

        /// <summary>
        /// Prepare a set of animation tasks.
        /// </summary>
        void AddAnimations(params AnimationData[] animationDatas);

        /// <summary>
        /// Remove running animations.
        /// </summary>
        void RemoveAnimations(params AnimationData[] animationDatas);

        /// <summary>
        /// Begin grouping animations.
        /// </summary>
        /// <param name="animationType">The animation type that should be animated here.</param>
        Task BeginAnimation(AnimationType animationType);

        /// <summary>
        /// Finish grouping animations and execute animations.
        /// </summary>
        Task CommitAnimation();

        /// <summary>
        /// Cancel animation that is ready to execute.
        /// Use this, when animation is canceled, e.g. zoom state is never changed.
        /// </summary>
        Task CancelCurrentAnimation();

        /// <summary>
        /// Prepares an animation, and executes it automatically. Use this, when animations should start after changes
        /// and not in bundles.
        /// </summary>
        /// <param name="animationType">The animation type to set.</param>
        /// <param name="animatedAction">The action that makes changes so that something is animated.</param>
        Task Animate(AnimationType animationType, Action animatedAction);
    }
}
