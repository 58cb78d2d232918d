/*
 * Builds the animation steps for one sparkline bar and for a whole sparkline's visibility, each
 * wrapped in AnimationData with a DelegateAnimationExecutor. Each executor reads the current view
 * model or visibility when it runs, not when it is created, and returns a task that completes when
 * its Android animators finish. Height steps chain ValueAnimators from
 * CreateLayoutParameterAnimator, which rewrite the bar's LinearLayout height or margin through
 * LayoutAnimationUpdateListener. Each step awaits an AnimatorListener before the next one starts.
 * Color steps play an optional average color and then the final color in sequence in an
 * AnimatorSet.
 */
using Android.Animation;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Animation.Animations.Listeners;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Sparklines;
using MvvmCross.Plugin.Color.Platforms.Android;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Animation.Animations
{
    public static class SparklineAnimation
    {
        /// <summary>
        /// Every step built in this class uses this animation type.
        /// </summary>
        private const AnimationType MainAnimationType = AnimationType.All;

        /// <summary>
        /// Duration in seconds of the average step, used both for the height change to
        /// AverageHeight and for the average color.
        /// </summary>
        private const double SetAverageHeightDuration = 0.5;
        /// <summary>
        /// Pixel height the bar shrinks to before its baseline is moved or before it switches
        /// sides.
        /// </summary>
        private const int SparklineBarAnimationMinHeight = 6;

        /// <summary>
        ///     Diese Methode erstellt die Animation, die die Änderung der Höhe des Balkens behandelt.
        /// </summary>
        /// <param name="bar">Der aktuelle Balken; der Balken, der verändert werden muss.</param>
        /// <param name="getViewModel">Eine Funktion, die das SparklineBarVm des Parent-Elements zurück gibt.</param>
        public static AnimationData CreateSparklineHeightAnimation(View bar, Func<SparklineBarVm> getViewModel)
        {
            return new AnimationData
            {
                AnimationType = MainAnimationType,
                AnimationPartType = AnimationPartType.SparklineState,
                AnimationExecutor = new DelegateAnimationExecutor(async _ =>
                {
                    //get the viewmodel from the latest state
                    var viewModel = getViewModel();
                    // Without a view model nothing is animated and the step finishes at once.
                    if (viewModel is null)
                        return;

                    // A filter change always takes the individual-scaling path, whatever
                    // CurrentState says. A state that matches none of the cases below runs no
                    // animation.
                    var sparklineState = viewModel.IsFilterChange
                        ? SparklineActivationState.ActivatedWithIndividualScaling
                        : viewModel.CurrentState;

                    //Anmerkung: Diese Unterscheidung ist notwendig, da der Balken im Standard-Fall erst vertikal nach 'oben' oder 'unten' animiert werden muss (Level AutoScaled),
                    //bevor die Größen-Animation ausgeführt wird. Im Filter-Fall (Scaled-Animation) muss der Balken eine angenommene Durchschnittsgröße direkt erreichen und den Größenwert
                    // über eine Animation erreichen.
                    switch (sparklineState)
                    {
                        case SparklineActivationState.ActivatedWithLevelScaling:
                            //Wenn alle Balken gleich groß skaliert sind, wird in der aktuellen Width-Animation immer die Anzahl der möglichen Balken betrachtet, sodass balken, die einem anderen Wert
                            //zugewiesen sind, verschoben werden müssen. Dazu wird zuerst immer eine vertikale animation nach oben oder unten (abhängig von Wert des Balkens) ausgeführt.
                            await CreateSparklineHeightAnimationForLevelScaling(viewModel, bar);
                            break;

                        case SparklineActivationState.ActivatedWithIndividualScaling:
                            //im Filter-Fall muss der Balken eine angenommene Baseline nicht vertikal verschoben werden
                            await CreateSparklineHeightAnimationForIndividualScaling(viewModel, bar);
                            break;

                        case SparklineActivationState.Deactivated:
                            //gibt es in diesem Fall keine Sparline-Daten, wird auch keine andere Animation ausgeführt und die Barhöhe wird auf 0 gesetzt.
                            await CreateSparklineHeightAnimationForDeactivatedSparkline(viewModel, bar);
                            break;
                    }
                })
            };
        }

        /// <summary>
        /// Anchors the bar just off the baseline on the side it grows towards. It then animates the
        /// height from the bar's measured height to Height over HeightAnimationDuration seconds and
        /// waits for the animation to end.
        /// </summary>
        private static async Task CreateSparklineHeightAnimationForLevelScaling(SparklineBarVm viewModel, View bar)
        {
            if (bar.LayoutParameters is not LinearLayout.LayoutParams layoutParameters) return;

            if (viewModel.BarGrowsUpwards)
            {
                int baselineSpacer;
                // Clamps the bottom margin to the range 3 to AvailableHeight - 5, treating
                // BaseLineHeight as a distance from the top. Example with AvailableHeight 100: a
                // baseline of 40 gives 60, 99 gives 3, and 2 gives 95.
                if (viewModel.BaseLineHeight > viewModel.AvailableHeight - 3)
                    baselineSpacer = 3;
                else if (viewModel.BaseLineHeight < 5f)
                    baselineSpacer = viewModel.AvailableHeight - 5;
                else baselineSpacer = viewModel.AvailableHeight - (int)viewModel.BaseLineHeight;

                layoutParameters.Gravity = GravityFlags.Bottom;
                layoutParameters.BottomMargin = baselineSpacer;
            }
            else
            {
                int baselineSpacer;
                // Mirror clamp for downward bars: the top margin is the baseline itself, kept
                // between 3 and AvailableHeight - 5. With AvailableHeight 100: a baseline of 40
                // gives 40, 98 gives 95, and 1 gives 3.
                if (viewModel.BaseLineHeight > viewModel.AvailableHeight - 5)
                    baselineSpacer = viewModel.AvailableHeight - 5;
                else if (viewModel.BaseLineHeight < 3f)
                    baselineSpacer = 3;
                else baselineSpacer = (int)viewModel.BaseLineHeight;

                layoutParameters.Gravity = GravityFlags.Top;
                layoutParameters.TopMargin = baselineSpacer;
            }

            // The parameters are reassigned so the view applies the new gravity and margin before
            // the height animation starts.
            bar.LayoutParameters = layoutParameters;

            var heightAnimation =
                CreateLayoutParameterAnimator(bar, bar.Height, viewModel.Height, viewModel.BarGrowsUpwards, LayoutAnimationUpdateListener.LayoutParameterType.Height, viewModel.HeightAnimationDuration);

            var listener = new AnimatorListener();
            heightAnimation.AddListener(listener);
            heightAnimation.Start();
            // Awaiting the listener's task keeps the step running until the animator ends. A
            // cancelled animator also ends the wait, because the result is not checked.
            await listener.TaskCompletionSource.Task;
        }

        /// <summary>
        /// Plays the filter case in up to four stages. First it optionally shrinks the bar and
        /// moves it to the baseline. Then it grows or shrinks the bar to AverageHeight as the
        /// average step. If the average lies on the other side, it shrinks the bar and flips it
        /// back. Finally it animates the bar to Height.
        /// </summary>
        private static async Task CreateSparklineHeightAnimationForIndividualScaling(SparklineBarVm viewModel, View bar)
        {
            //gibt es 2 verschiedene Animationen, je nachdem ob der Balkenwert zu beginn der Animation negativ oder positiv ist.
            var barNeedsDirectionSwitch = !(Math.Sign(viewModel.Value.GetValueOrDefault(-1d)) == Math.Sign(viewModel.AverageValue));

            if (viewModel.AnimateBaseLine)
            {
                // Shrinks the bar to the minimum height over half a second, so the baseline move
                // that follows is made with a small bar.
                var preModeAnimation = CreateLayoutParameterAnimator(bar, bar.Height,
                    SparklineBarAnimationMinHeight, viewModel.BarGrowsUpwards, LayoutAnimationUpdateListener.LayoutParameterType.Height, SetAverageHeightDuration);

                var listener = new AnimatorListener();
                preModeAnimation.AddListener(listener);
                preModeAnimation.Start();
                await listener.TaskCompletionSource.Task;

                // The parameters are read again after the await, because the update listener has
                // been rewriting them during the animation.
                if (bar.LayoutParameters is not LinearLayout.LayoutParams layoutParameters)
                    return;

                // The margin animation starts at the current margin on the growth side and ends at
                // the unclamped baseline position. For upward bars that is AvailableHeight -
                // BaseLineHeight from the bottom, with 0 raised to 1. For downward bars it is
                // BaseLineHeight from the top. Example: AvailableHeight 100 and baseline 40 give
                // 60 upward or 40 downward.
                var from = viewModel.BarGrowsUpwards ? layoutParameters.BottomMargin : layoutParameters.TopMargin;
                var to = viewModel.BarGrowsUpwards
                    ? (viewModel.AvailableHeight - (int)viewModel.BaseLineHeight == 0
                        ? 1
                        : viewModel.AvailableHeight - (int)viewModel.BaseLineHeight)
                    : (int)viewModel.BaseLineHeight;

                // Inside this block AnimateBaseLine is true, so the margin move lasts one second.
                var preAnimationBaseLine =
                    CreateLayoutParameterAnimator(bar, from, to, viewModel.BarGrowsUpwards, LayoutAnimationUpdateListener.LayoutParameterType.Margin, viewModel.AnimateBaseLine ? 1 : 0);

                var marginAnimationListener = new AnimatorListener();
                preAnimationBaseLine.AddListener(marginAnimationListener);
                preAnimationBaseLine.Start();
                await marginAnimationListener.TaskCompletionSource.Task;
            }


            // When switching sides, the bar is anchored on the other side of the unclamped
            // baseline. An upward bar then hangs from the baseline by its top margin, and a
            // downward bar stands on it by its bottom margin, so the average step grows away from
            // the bar's usual side.
            if (barNeedsDirectionSwitch)
            {
                if (bar.LayoutParameters is not LinearLayout.LayoutParams layoutParameters)
                    return;

                if (viewModel.BarGrowsUpwards)
                {
                    layoutParameters.Gravity = GravityFlags.Top;
                    layoutParameters.TopMargin = (int)viewModel.BaseLineHeight;
                }
                else
                {
                    layoutParameters.Gravity = GravityFlags.Bottom;
                    layoutParameters.BottomMargin = (viewModel.AvailableHeight - (int)viewModel.BaseLineHeight == 0
                        ? 1
                        : viewModel.AvailableHeight - (int)viewModel.BaseLineHeight);
                }

                bar.LayoutParameters = layoutParameters;
            }
            else
            //Vor Beginn der letzten Animation auf die Hälfte der D-Wert Animation muss noch der BAlkenwert mit einem Margin von der Baseline positioniert werden.
            {
                // Otherwise the bar is anchored on its usual side with the same clamped spacer as
                // in level scaling (see the examples in that method).
                if (bar.LayoutParameters is not LinearLayout.LayoutParams layoutParameters)
                    return;

                if (viewModel.BarGrowsUpwards)
                {
                    int baselineSpacer;
                    if (viewModel.BaseLineHeight > viewModel.AvailableHeight - 3)
                        baselineSpacer = 3;
                    else if (viewModel.BaseLineHeight < 5f)
                        baselineSpacer = viewModel.AvailableHeight - 5;
                    else baselineSpacer = viewModel.AvailableHeight - (int)viewModel.BaseLineHeight;

                    layoutParameters.Gravity = GravityFlags.Bottom;
                    layoutParameters.BottomMargin = baselineSpacer;
                }
                else
                {
                    int baselineSpacer;
                    if (viewModel.BaseLineHeight > viewModel.AvailableHeight - 5)
                        baselineSpacer = viewModel.AvailableHeight - 5;
                    else if (viewModel.BaseLineHeight < 3f)
                        baselineSpacer = 3;
                    else baselineSpacer = (int)viewModel.BaseLineHeight;

                    layoutParameters.Gravity = GravityFlags.Top;
                    layoutParameters.TopMargin = baselineSpacer;
                }

                bar.LayoutParameters = layoutParameters;
            }

            // The average step: the bar goes from its current height to AverageHeight over
            // SetAverageHeightDuration, the same duration the average color step uses.
            var heightAnimation =
                CreateLayoutParameterAnimator(bar, bar.Height, viewModel.AverageHeight, viewModel.BarGrowsUpwards, LayoutAnimationUpdateListener.LayoutParameterType.Height, SetAverageHeightDuration);

            var animationListener = new AnimatorListener();
            heightAnimation.AddListener(animationListener);
            heightAnimation.Start();
            await animationListener.TaskCompletionSource.Task;


            // The remaining travel is the bar's current height down to zero plus the target
            // height, which divides HeightAnimationDuration between shrinking and regrowing.
            // Example: a bar at 40 with Height 60 and a duration of 1 second shrinks over 40 / 100
            // = 0.4 seconds.
            double startToFinishHeight = Math.Abs(bar.Height) + viewModel.Height;

            if (barNeedsDirectionSwitch)
            {
                // Shrinks the bar to the minimum height on the average's side before flipping it
                // back to its own side.
                var preAnimation = CreateLayoutParameterAnimator(bar, bar.Height,
                    SparklineBarAnimationMinHeight, viewModel.BarGrowsUpwards, LayoutAnimationUpdateListener.LayoutParameterType.Height, viewModel.HeightAnimationDuration *
                    (Math.Abs(bar.Height) / startToFinishHeight));

                var listener = new AnimatorListener();
                preAnimation.AddListener(listener);
                preAnimation.Start();
                await listener.TaskCompletionSource.Task;

                if (bar.LayoutParameters is not LinearLayout.LayoutParams layoutParameters)
                    return;

                // Now that the bar is small, it is re-anchored on its own growth side with the
                // clamped spacer.
                if (viewModel.BarGrowsUpwards)
                {
                    int baselineSpacer;
                    if (viewModel.BaseLineHeight > viewModel.AvailableHeight - 3)
                        baselineSpacer = 3;
                    else if (viewModel.BaseLineHeight < 5f)
                        baselineSpacer = viewModel.AvailableHeight - 5;
                    else baselineSpacer = viewModel.AvailableHeight - (int)viewModel.BaseLineHeight;

                    layoutParameters.Gravity = GravityFlags.Bottom;
                    layoutParameters.BottomMargin = baselineSpacer;
                }
                else
                {
                    int baselineSpacer;
                    if (viewModel.BaseLineHeight > viewModel.AvailableHeight - 5)
                        baselineSpacer = viewModel.AvailableHeight - 5;
                    else if (viewModel.BaseLineHeight < 3f)
                        baselineSpacer = 3;
                    else baselineSpacer = (int)viewModel.BaseLineHeight;

                    layoutParameters.Gravity = GravityFlags.Top;
                    layoutParameters.TopMargin = baselineSpacer;
                }

                bar.LayoutParameters = layoutParameters;
            }

            // Recomputed from the bar's height after the shrink so the final growth gets its
            // matching share. Example: if the bar now measures 6 and Height is 60, the growth
            // takes 60 / 66 of HeightAnimationDuration, about 0.91 seconds when that duration is 1
            // second.
            startToFinishHeight = Math.Abs(bar.Height) + viewModel.Height;

            // Without a side switch, the final growth gets the full HeightAnimationDuration.
            var duration = barNeedsDirectionSwitch ? viewModel.HeightAnimationDuration * (viewModel.Height / startToFinishHeight) : viewModel.HeightAnimationDuration;

            var currentHeight = bar.Height;
            var chartAnimation =
                CreateLayoutParameterAnimator(bar, currentHeight, viewModel.Height, viewModel.BarGrowsUpwards, LayoutAnimationUpdateListener.LayoutParameterType.Height, duration);

            var currentAnimationListener = new AnimatorListener();
            chartAnimation.AddListener(currentAnimationListener);
            chartAnimation.Start();
            await currentAnimationListener.TaskCompletionSource.Task;
        }

        /// <summary>
        /// Animates the bar's height down to 0 over HeightAnimationDuration seconds. Margins and
        /// gravity are left as they are.
        /// </summary>
        private static async Task CreateSparklineHeightAnimationForDeactivatedSparkline(SparklineBarVm viewModel, View bar)
        {
            var heightAnimation = CreateLayoutParameterAnimator(bar, bar.Height, 0, viewModel.BarGrowsUpwards, LayoutAnimationUpdateListener.LayoutParameterType.Height, viewModel.HeightAnimationDuration);
            var listener = new AnimatorListener();
            heightAnimation.AddListener(listener);
            heightAnimation.Start();
            await listener.TaskCompletionSource.Task;
        }

        /// <summary>
        ///     Diese Methode behandelt die animation aller Farben, die von der Höhe des Balkens abhängen (Durchschnitt, Balken, OutlierBalken).
        /// </summary>
        /// <param name="bar">Der Balken, der animiert werden soll. Je nach Prperty, die animiert werden soll</param>
        /// <param name="getViewModel">Die Methode, die das Paten-ViewModel des Elternelements zurückgibt.</param>
        public static AnimationData CreateSparklineColorAnimation(View bar, Func<SparklineBarVm> getViewModel)
        {
            return new AnimationData
            {
                AnimationType = MainAnimationType,
                AnimationPartType = AnimationPartType.SparklineState,
                AnimationExecutor = new DelegateAnimationExecutor(_ =>
                {
                    var viewModel = getViewModel();
                    if (viewModel is null)
                        return Task.CompletedTask;

                    // Adds 1000 ms to each color animator when the baseline is animated or the
                    // sparkline is deactivated; otherwise no delay is added. Example: with the
                    // delay, a HeightAnimationDuration of 0.8 gives a final color animation of
                    // 1800 ms.
                    var resolveDelay = !viewModel.AnimateBaseLine && viewModel.CurrentState != SparklineActivationState.Deactivated ?
                        0 :
                        1000;

                    var animationsToRun = new List<Animator>();
                    Android.Graphics.Color? averageValueColor = default;

                    // Colors animate from the bar's current solid background. Any other
                    // background, or none at all, counts as white.
                    var startBackground = (bar.Background as ColorDrawable)?.Color ?? Android.Graphics.Color.White;

                    // With an average step, the bar first changes to AverageValueColor over
                    // SetAverageHeightDuration plus the delay. The final color then starts from
                    // that average color.
                    if (viewModel.ShowAverageStep)
                    {
                        averageValueColor = viewModel.AverageValueColor.ToNativeColor();
                        var averageAnimationColor = ValueAnimator.OfArgb((int)startBackground, (int)averageValueColor.Value);
                        // If no animator could be created, the average color is applied at once
                        // and the final animation still starts from it.
                        if (averageAnimationColor == null)
                        {
                            bar.SetBackgroundColor(averageValueColor.Value);
                        }
                        else
                        {
                            averageAnimationColor.SetDuration((long)(SetAverageHeightDuration * 1000 + resolveDelay));
                            averageAnimationColor.AddUpdateListener(new ColorAnimationUpdateListener(bar));
                            animationsToRun.Add(averageAnimationColor);
                        }
                    }

                    var resolvedColor = viewModel.Color.ToNativeColor();
                    // The final color runs to the view model's color, starting from the average
                    // color if there is one and from the starting background otherwise.
                    var colorAnimation = ValueAnimator.OfArgb((int)(averageValueColor ?? startBackground), (int)resolvedColor);
                    // Without an animator, the final color is set directly and the step completes
                    // immediately.
                    if (colorAnimation == null)
                    {
                        bar.SetBackgroundColor(resolvedColor);
                        return Task.CompletedTask;
                    }

                    colorAnimation.SetDuration((long)(viewModel.HeightAnimationDuration * 1000 + resolveDelay));
                    colorAnimation.AddUpdateListener(new ColorAnimationUpdateListener(bar));
                    animationsToRun.Add(colorAnimation);

                    var animation = new AnimatorListener();
                    // The set plays the average color and then the final color. The returned task
                    // is set only when the whole set ends, so callers wait for both animations.
                    var animationSet = new AnimatorSet();
                    animationSet.AddListener(animation);
                    animationSet.PlaySequentially(animationsToRun);
                    animationSet.Start();
                    return animation.TaskCompletionSource.Task;
                })
            };
        }

        /// <summary>
        /// Fades a whole sparkline in or out over 10 ms, reading the target visibility when the
        /// step runs.
        /// </summary>
        public static AnimationData CreateSparklineVisibilityAnimation(Sparkline sparkline, Func<bool?> getIsVisible)
        {
            return new AnimationData
            {
                AnimationType = MainAnimationType,
                AnimationPartType = AnimationPartType.SparklineState,
                AnimationExecutor = new DelegateAnimationExecutor(_ =>
                {
                    sparkline.ScrollState = sparkline.ScrollState;

                    var resolvedIsVisible = getIsVisible();
                    // A null visibility means no decision has been made, so nothing changes.
                    if (!resolvedIsVisible.HasValue)
                        return Task.CompletedTask;

                    // The sparkline is already in the requested state. Invisible matches neither
                    // target, so an invisible sparkline is always animated.
                    if (resolvedIsVisible.Value && sparkline.Visibility == ViewStates.Visible ||
                        !resolvedIsVisible.Value && sparkline.Visibility == ViewStates.Gone)
                        return Task.CompletedTask;

                    if (resolvedIsVisible.Value)
                    {
                        var animator = new AnimatorListener();
                        // Visibility is set before the fade so that the alpha change is drawn.
                        sparkline.Visibility = ViewStates.Visible;

                        // Alpha returns to 1, which undoes the 0 left behind by an earlier hide.
                        sparkline.Animate()?.Alpha(1)?.SetDuration(10)?.SetListener(animator);

                        return animator.TaskCompletionSource.Task;
                    }

                    // Hiding fades the alpha to 0 first and sets Gone only once the fade has
                    // ended.
                    var animatorHide = new AnimatorListener
                    {
                        AnimationEnded = _ =>
                        {
                            sparkline.Visibility = ViewStates.Gone;
                        }
                    };

                    sparkline.Animate()?.Alpha(0)?.SetDuration(10)?.SetListener(animatorHide);
                    return animatorHide.TaskCompletionSource.Task;
                })
            };
        }

        /// <summary>
        ///     dies erkennt die Animation, bei der die Höhe des Balkens verändert wird..
        /// </summary>
        /// <param name="start">Anfangswert.</param>
        /// <param name="end">Endwert</param>
        /// <param name="bar">Sparkline-Balken, der angepasst werden soll.</param>
        /// <param name="barGrowsUpwards">ist true fals der Balken nach oben wächst. Nach unten falls nicht</param>
        /// <param name="type">gibt die Layout Animation an, die überchrieben werden soll. Height überschreibt die Höhe des Elements, Margin den Abstand des Elements</param>
        /// <param name="durationInSeconds">Laufzeit der Animation.</param>
        private static ValueAnimator CreateLayoutParameterAnimator(View bar, int start, int end, bool barGrowsUpwards, LayoutAnimationUpdateListener.LayoutParameterType type,
            double durationInSeconds)
        {
            // Animates integer pixel values from start to end. Each frame goes through
            // LayoutAnimationUpdateListener into the bar's height or its growth-side margin.
            var heightAnimation = ValueAnimator.OfInt(start, end);
            // Negative durations are clamped to 0. Seconds are converted to milliseconds and
            // truncated, so 0.5 gives 500 ms and 0.0004 gives 0 ms.
            if (durationInSeconds < 0)
                durationInSeconds = 0;
            var duration = (durationInSeconds * 1000);

            heightAnimation.SetDuration((long)duration);
            heightAnimation.AddUpdateListener(new LayoutAnimationUpdateListener(bar, type, barGrowsUpwards));

            return heightAnimation;
        }
    }
}
