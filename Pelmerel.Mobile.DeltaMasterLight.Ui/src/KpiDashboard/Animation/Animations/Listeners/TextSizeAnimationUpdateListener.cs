/*
 * Applies each frame of a float value animator as the text size of one TextView, in
 * density-independent pixels. The animated value must be a boxed float, as from
 * ValueAnimator.OfFloat.
 */
using Android.Animation;
using Android.Util;
using Android.Widget;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Animation.Animations.Listeners
{
    public class TextSizeAnimationUpdateListener : Java.Lang.Object, ValueAnimator.IAnimatorUpdateListener
    {
        private readonly TextView _textView;

        public TextSizeAnimationUpdateListener(TextView textView)
        {
            _textView = textView;
        }

        public void OnAnimationUpdate(ValueAnimator animation)
        {
            var newTextSize = (float)animation.AnimatedValue;
            _textView.SetTextSize(ComplexUnitType.Dip, newTextSize);
        }
    }
}
