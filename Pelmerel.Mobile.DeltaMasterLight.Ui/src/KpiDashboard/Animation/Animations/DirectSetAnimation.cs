/*
 * Creates animation steps whose executors apply a final state at once and return an already
 * completed task, so awaiting one of them never waits. Each overload captures a target view or a
 * callback, plus getter delegates that are read only when the executor runs, not when the step is
 * built. None of the executors look at the cancellation token they receive.
 */
using System.Globalization;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Animation.Animations;

/// <summary>
/// Builds steps that apply their change at once, without an animator, and all are tagged with the
/// All kind and the DirectSetAnimation part.
/// </summary>
public static class DirectSetAnimation
{
    /// <summary>
    /// Copied onto each step this class builds; no overload sets any other kind or part.
    /// </summary>
    private const AnimationType MainAnimationType = AnimationType.All;
    private const AnimationPartType SubAnimationType = AnimationPartType.DirectSetAnimation;

    public static AnimationData CreateAnimation(TextView textView, Func<string> getText, Func<int> getFontHeight)
    {
        return new AnimationData
        {
            AnimationType = MainAnimationType,
            AnimationPartType = SubAnimationType,
            AnimationExecutor =
                new DelegateAnimationExecutor(cancellationToken =>
                {
                    textView.Text = getText();
                    // The value from the height delegate is applied in density-independent pixels,
                    // so 18 gives 18 dip on any screen density.
                    textView.SetTextSize(ComplexUnitType.Dip, getFontHeight.Invoke());
                    // Alpha is forced to fully opaque, so a view whose alpha was lowered elsewhere
                    // shows again with its new text.
                    textView.Alpha = 1;
                    return Task.CompletedTask;
                })
        };
    }

    public static AnimationData CreateAnimation(TextView textView, Func<string> getText)
    {
        return new AnimationData
        {
            AnimationType = MainAnimationType,
            AnimationPartType = SubAnimationType,
            AnimationExecutor =
                new DelegateAnimationExecutor(cancellationToken =>
                {
                    // Unlike the overload above, this one leaves the current text size as it is.
                    textView.Text = getText();
                    textView.Alpha = 1;
                    return Task.CompletedTask;
                })
        };
    }


    public static AnimationData CreateAnimation(View layer, Func<System.Drawing.Color> getColor)
    {
        return new AnimationData
        {
            AnimationType = MainAnimationType,
            AnimationPartType = SubAnimationType,
            AnimationExecutor =
                new DelegateAnimationExecutor(cancellationToken =>
                {
                    // The System.Drawing color goes through the converter, and if the result is
                    // not an Android Color, gray is used instead of failing.
                    Color color = new ColorToColorConverter().Convert(getColor(), typeof(View), null,
                        CultureInfo.CurrentCulture) as Color? ?? Color.Gray;
                    layer.SetBackgroundColor(color);
                    return Task.CompletedTask;
                })
        };
    }
    
    public static AnimationData CreateAnimation(Action updateColumnSizes)
    {
        return new AnimationData
        {
            AnimationType = MainAnimationType,
            AnimationPartType = SubAnimationType,
            AnimationExecutor =
                new DelegateAnimationExecutor(cancellationToken =>
                {
                    // Only runs the callback, so whatever sizing work happens is up to the
                    // caller's delegate.
                    updateColumnSizes.Invoke();
                    return Task.CompletedTask;
                })
        };
    }
}
