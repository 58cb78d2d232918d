/*
 * Turns Android animator callbacks into an awaitable task. The task is set to true when an
 * animation ends and to false when it is cancelled, so callers can await the end of an animation.
 * Optional callbacks run on start, and on end before the result is set.
 */
using System;
using System.Threading.Tasks;
using Android.Animation;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Animation.Animations.Listeners
{
    public class AnimatorListener : Java.Lang.Object, Animator.IAnimatorListener
    {
        public TaskCompletionSource<bool> TaskCompletionSource { get; }
        public Action<Animator> AnimationStarted { get; set; }
        public Action<Animator> AnimationEnded { get; set; }

        public AnimatorListener()
        {
            TaskCompletionSource = new TaskCompletionSource<bool>();
        }

        public void OnAnimationCancel(Animator animation)
        {
            // Android calls OnAnimationEnd after OnAnimationCancel. TrySetResult keeps the first
            // result, false, instead of throwing, but AnimationEnded still runs.
            TaskCompletionSource.TrySetResult(false);
        }

        public void OnAnimationEnd(Animator animation)
        {
            AnimationEnded?.Invoke(animation);
            TaskCompletionSource.TrySetResult(true);
        }

        public void OnAnimationRepeat(Animator animation)
        {
        }

        public void OnAnimationStart(Animator animation)
        {
            AnimationStarted?.Invoke(animation);
        }
    }
}
