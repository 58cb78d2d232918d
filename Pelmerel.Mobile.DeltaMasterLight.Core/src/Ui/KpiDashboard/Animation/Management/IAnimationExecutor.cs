namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management
{
    /// <summary>
    /// An object used as a parameter to tell the animation what part of the dashboard data will
    /// be animated. 
    /// Typically similar sized images animated on top of each other are used here.
    /// Kpi Values in laid on top of each other will be animated into different sizes that
    /// look very pretty and add a lot of dynamics, or by collapsing.
    /// </summary>
    public interface IAnimationExecutor
    {
        /// <summary>
        /// Executes an animation.
        /// </summary>
        Task ExecuteAsync(CancellationToken cancellationToken);
    }
}
