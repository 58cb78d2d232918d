/*
 * Wraps a function that takes a cancellation token as an IAnimationExecutor, so callers such as
 * AnimatableCollectionBinding can supply animation logic inline.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management
{
    /// <summary>
    /// Executor which takes a function for executing an animation.
    /// </summary>
    public class DelegateAnimationExecutor : IAnimationExecutor
    {
        private readonly Func<CancellationToken, Task> _animationFunction;

        public DelegateAnimationExecutor(Func<CancellationToken, Task> animationFunction)
        {
            if (animationFunction == null) throw new ArgumentNullException(nameof(animationFunction));

            _animationFunction = animationFunction;
        }

        public async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // The token is passed through unchanged, and whether cancellation is honoured depends
            // on the supplied function.
            await _animationFunction(cancellationToken);
        }
    }
}
