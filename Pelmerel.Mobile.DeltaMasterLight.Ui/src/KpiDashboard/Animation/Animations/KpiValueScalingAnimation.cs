/*
 * Creates the steps of the KPI value scaling animation: resizing the value text, which grows
 * through a ValueAnimator but shrinks at once, swapping the formatted text, fading the background
 * color, rerunning column sizing, and retagging a sparkline color step. Animated executors return
 * the task of their AnimatorListener's TaskCompletionSource, so awaiting such a step waits on that
 * listener. The instant executors return a completed task. Getter delegates are read when the
 * executor runs, not when the step is built.
 */
using System.Globalization;
using Android.Animation;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Animation.Animations.Listeners;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Animation.Animations;

/// <summary>
/// Steps for the KpiValueScaling kind. Most are tagged KpiValueFontScaling, and the column-size step is tagged
/// ChangeLayoutWidth.
/// </summary>
public static class KpiValueScalingAnimation
{
    private const AnimationType MainAnimationType = AnimationType.KpiValueScaling;
    private const double ScaleUpDurationInSeconds = 0.25;
    /// <summary>
    /// Together with ScaleUpDurationInSeconds this gives 5/90 × 0.25 s per point of target size
    /// above 14; for a target of 32 that is 18 × 5/90 × 0.25 × 1000 = 250 ms.
    /// </summary>
    private const double ScaleUpDurationPerPointSize = 5.0 / 90;

    public static AnimationData CreateKpiValueScalingAnimation(DeltaTextView textView, Func<string> getValueText,
        Func<int> getFontHeight)
    {
        return new AnimationData
        {
            AnimationType = MainAnimationType,
            AnimationPartType = AnimationPartType.KpiValueFontScaling,
            AnimationExecutor =
                new DelegateAnimationExecutor(cancellationToken =>
                {
                    // Used only to compute the duration; the sizes themselves are not clamped to
                    // it.
                    int minFontSize = 14;
                    // TextSize is in pixels, so it is converted to dp to be comparable with the
                    // target height, which is applied in dip.
                    float currentSize = Commons.Util.GetDpFromPx(textView.TextSize);
                    int targetFontSize = getFontHeight.Invoke();
                    // The new text is set before any size change, so it shows at the old size
                    // while the growth runs.
                    textView.Text = getValueText.Invoke();

                    // Only growth is animated; a smaller or equal target is applied directly
                    // below.
                    if (targetFontSize > currentSize)
                    {
                        // The duration depends on the target's distance from 14, not from the
                        // current size, so growing 30 to 32 takes as long as growing 20 to 32.
                        var duration = Math.Abs(targetFontSize - minFontSize) * ScaleUpDurationPerPointSize *
                                       ScaleUpDurationInSeconds * 1000;

                        // Cancellation is checked once, before the animator starts; on cancel the
                        // text is already new but the size stays at its old value.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return Task.CompletedTask;
                        }

                        var listener = new AnimatorListener();
                        var animator = ValueAnimator.OfFloat(currentSize, targetFontSize);
                        // Without an animator the target size is set directly, so the text still
                        // ends at the intended size.
                        if (animator == null)
                        {
                            textView.SetTextSize(Android.Util.ComplexUnitType.Dip, targetFontSize);
                            return Task.CompletedTask;
                        }

                        animator.SetDuration((long)duration);
                        animator.AddUpdateListener(new TextSizeAnimationUpdateListener(textView));
                        animator.AddListener(listener);
                        animator.Start();

                        return listener.TaskCompletionSource.Task;
                    }

                    textView.SetTextSize(Android.Util.ComplexUnitType.Dip, targetFontSize);
                    return Task.CompletedTask;
                })
        };
    }

    /// <summary>
    /// Sets only the text, leaving size and alpha untouched, unlike the text overloads of
    /// DirectSetAnimation, which also restore full opacity.
    /// </summary>
    public static AnimationData CreateKpiValueFormatDirectSetAnimation(TextView textView, Func<string> getText)
    {
        return new AnimationData
        {
            AnimationType = MainAnimationType,
            AnimationPartType = AnimationPartType.KpiValueFontScaling,
            AnimationExecutor =
                new DelegateAnimationExecutor(cancellationToken =>
                {
                    textView.Text = getText();
                    return Task.CompletedTask;
                })
        };
    }

    public static AnimationData CreateBackgroundColorTransitionAnimation(View backgroundContainer,
        Func<System.Drawing.Color> getColor)
    {
        return new AnimationData
        {
            AnimationType = MainAnimationType,
            AnimationPartType = AnimationPartType.KpiValueFontScaling,
            AnimationExecutor = new DelegateAnimationExecutor(cancellationToken =>
            {
                Color placeholderColor =
                    new ColorToColorConverter().Convert(getColor(), typeof(View), null,
                        CultureInfo.CurrentCulture) as Color? ?? Color.Gray;
                // The start color is read from the background when it is a ColorDrawable; any
                // other or missing background counts as white.
                var currentColor = (backgroundContainer.Background as Android.Graphics.Drawables.ColorDrawable)?.Color ??
                                   Color.White;
                var listener = new AnimatorListener();
                // OfArgb interpolates each ARGB channel separately, so the fade moves smoothly
                // between the two colors rather than stepping through unrelated values of the
                // packed int.
                var animator = ValueAnimator.OfArgb((int)currentColor, (int)placeholderColor);

                if (animator == null)
                {
                    backgroundContainer.SetBackgroundColor(placeholderColor);
                    return Task.CompletedTask;
                }

                // The fade always takes 250 ms, however far apart the two colors are.
                animator.SetDuration(250);
                animator.AddUpdateListener(new ColorAnimationUpdateListener(backgroundContainer));
                animator.AddListener(listener);
                animator.Start();

                return listener.TaskCompletionSource.Task;
            })
        };
    }

    /// <summary>
    /// Behaves like the callback step in DirectSetAnimation, but is tagged ChangeLayoutWidth within
    /// the KpiValueScaling kind.
    /// </summary>
    public static AnimationData CreateValueCaptionBorderConstraintDirectSetAnimation(Action updateColumnSizes)
    {
        return new AnimationData
        {
            AnimationType = MainAnimationType,
            AnimationPartType = AnimationPartType.ChangeLayoutWidth,
            AnimationExecutor =
                new DelegateAnimationExecutor(cancellationToken =>
                {
                    updateColumnSizes.Invoke();
                    return Task.CompletedTask;
                })
        };
    }
    
    public static AnimationData CreateSparklineColorAnimation(View bar, Func<SparklineBarVm> getViewModel)
    {
        // The sparkline step is built by SparklineAnimation and its tags are overwritten in place,
        // so it carries the KpiValueScaling kind and KpiValueFontScaling part instead of whatever
        // it was created with.
        AnimationData animationData = SparklineAnimation.CreateSparklineColorAnimation(bar, getViewModel);
        animationData.AnimationType = MainAnimationType;
        animationData.AnimationPartType = AnimationPartType.KpiValueFontScaling;
        return animationData;
    }
}
