/*
 * Applies each frame of an ARGB value animator as the background color of one view. The animated
 * value must be a boxed int, as produced by ValueAnimator.OfArgb.
 */
using Android.Animation;
using Android.Graphics;
using Android.Views;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Animation.Animations.Listeners
{
    public class ColorAnimationUpdateListener : Java.Lang.Object, ValueAnimator.IAnimatorUpdateListener
    {
        private readonly View _view;
        public ColorAnimationUpdateListener(View view)
        {
            _view = view;
        }

        public void OnAnimationUpdate(ValueAnimator animation)
        {
            var color = new Color((int) animation.AnimatedValue);
            _view.SetBackgroundColor(color);
        }
    }
}
