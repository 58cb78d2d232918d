/*
 * Applies each frame of an integer value animator to one view's LinearLayout parameters. The
 * Height type sets the height. The Margin type sets the bottom margin for bars that grow upwards
 * and the top margin otherwise. The animated value must be a boxed int.
 */
using Android.Animation;
using Android.Views;
using Android.Widget;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Animation.Animations.Listeners
{
    public class LayoutAnimationUpdateListener : Java.Lang.Object, ValueAnimator.IAnimatorUpdateListener
    {
        private readonly View _view;
        private readonly LayoutParameterType _type;
        private readonly bool _barGrowsUpwards;

        public LayoutAnimationUpdateListener(View view, LayoutParameterType type, bool barGrowsUpwards)
        {
            _view = view;
            _type = type;
            _barGrowsUpwards = barGrowsUpwards;
        }

        public void OnAnimationUpdate(ValueAnimator animation)
        {
            // Views that are not laid out with LinearLayout parameters are left unchanged.
            if (_view.LayoutParameters is not LinearLayout.LayoutParams updateable)
                return;

            if (_type is LayoutParameterType.Height)
            {
                updateable.Height = (int)animation.AnimatedValue;
            }
            else
            {
                if (_barGrowsUpwards)
                    updateable.BottomMargin = (int)animation.AnimatedValue;
                else
                    updateable.TopMargin = (int)animation.AnimatedValue;
            }
            // Reassigning the parameters makes the view request a new layout, so the change
            // appears on screen.
            _view.LayoutParameters = updateable;
        }

        public enum LayoutParameterType
        {
            Height,
            Margin
        }
    }
}
