/*
 * Produces AnimationData steps that all carry the AddFilterCaptions animation type, each wrapping
 * a DelegateAnimationExecutor that changes an Android view when it runs. The factories only
 * capture views and getter delegates, so text, colour and font height are read when the executor
 * runs, not when the data is built. Three factories set values at once. The filter caption factory
 * instead reveals newly appended caption text across three half-second delays that honour the
 * cancellation token. The sparkline factories reuse SparklineAnimation results and only retag
 * their animation type.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Animation.Animations;

/// <summary>
/// Builds animation steps tagged with the AddFilterCaptions animation type for revealing newly added filters
/// on tiles.
/// </summary>
public static class AddFilterAnimation
{
    /// <summary>
    /// Applied to every AnimationData returned here, including those first built by
    /// SparklineAnimation.
    /// </summary>
    private const AnimationType MainAnimationType = AnimationType.AddFilterCaptions;

    public static AnimationData CreateKpiValueDirectSetAnimation(TextView textView, Func<string> getText, Func<int> getFontHeight)
    {
        var data = new AnimationData();
        data.AnimationType = MainAnimationType;
        data.AnimationPartType = AnimationPartType.KpiValueDirectSet;
        // The getters are called only when the executor runs, so the text and size reflect that
        // moment; the token is unused because the work finishes synchronously.
        data.AnimationExecutor = new DelegateAnimationExecutor(cancellationToken =>
        {
            textView.Text = getText();
            // The font height is applied as density-independent pixels, not as scaled text pixels.
            textView.SetTextSize(ComplexUnitType.Dip, getFontHeight());
            return Task.CompletedTask;
        });

        return data;
    }

    public static AnimationData CreateKpiValueFormatDirectSetAnimation(TextView textView, Func<string> getText)
    {
	    var data = new AnimationData();
	    data.AnimationType = MainAnimationType;
	    // Shares the KpiValueDirectSet part type with the text-and-size variant but leaves the
	    // font size as it is.
	    data.AnimationPartType = AnimationPartType.KpiValueDirectSet;
	    data.AnimationExecutor = new DelegateAnimationExecutor(cancellationToken =>
	    {
		    textView.Text = getText();
		    return Task.CompletedTask;
	    });
	    
	    return data;
    }

    public static AnimationData CreateFilterCaptionFlashingAnimation(TextView titleTextView, TextView filterTextView, Func<string> getText)
    {
        var data = new AnimationData();
        data.AnimationType = MainAnimationType;
        data.AnimationPartType = AnimationPartType.FilterFlashing;
        data.AnimationExecutor = new DelegateAnimationExecutor(async cancellationToken =>
        {
            // Null texts count as empty so the length comparison below always has two strings to
            // compare.
            var oldText = titleTextView.Text ?? string.Empty;
            var newText = getText() ?? string.Empty;
            // Only a longer caption animates, e.g. old "Sales" (5 chars) and new "Sales, Region"
            // (13) flash ", Region"; an equal or shorter text is set immediately. The appended
            // part is taken by length alone, and the two prefixes are not compared.
            if (newText.Length > oldText.Length)
            {
                var additionalText = string.Concat(newText.Skip(oldText.Length));

                // The overlay copies the title's colour states and becomes visible while still
                // fully transparent, so it takes its place before it appears.
                filterTextView.SetTextColor(titleTextView.TextColors);
                filterTextView.Alpha = 0f;
                filterTextView.Visibility = ViewStates.Visible;
                filterTextView.Text = additionalText;
                
                // Animation does not use layout directly, so it will not wrap at the edge of the parent
                // automatically. Set the max width manually to the max available width dynamically
                filterTextView.Measure(0, 0);
                // Measure(0, 0) passes unspecified specs, so MeasuredWidth is the overlay's
                // natural width; without a parent View the limit falls back to int.MaxValue.
                var maxParentWidth = (filterTextView.Parent as View)?.Width ?? int.MaxValue;
                // The title is capped to the space left beside the overlay, e.g. parent 400 px,
                // overlay 120, overlay right padding 8 and title left padding 16 give 256 px.
                var maxWidth = maxParentWidth
                               - filterTextView.MeasuredWidth
                               - filterTextView.PaddingRight
                               - titleTextView.PaddingLeft;
                titleTextView.SetMaxWidth(maxWidth);

                // Cancellation during any of the three delays ends the executor with an exception
                // before the later steps run.
                await Task.Delay(500, cancellationToken);

                filterTextView.Alpha = 1f;

                await Task.Delay(500, cancellationToken);

                // The overlay is reset and the width cap lifted before the final pause, so the
                // title shows unrestricted again.
                filterTextView.Alpha = 0f;
                filterTextView.Visibility = ViewStates.Gone;
                filterTextView.Text = string.Empty;
                titleTextView.SetMaxWidth(int.MaxValue);

                await Task.Delay(500, cancellationToken);

                // The full new caption replaces the old one only after the whole sequence, about
                // 1.5 s after it starts.
                titleTextView.Text = newText;
            }
            else
            {
                titleTextView.Text = newText;
            }
        });
        
        return data;
    }

    public static AnimationData CreateBackgroundColorDirectSetAnimation(View background, Func<System.Drawing.Color> getColor)
    {
        var data = new AnimationData();
        data.AnimationType = MainAnimationType;
        data.AnimationPartType = AnimationPartType.KpiValueDirectSet;
        data.AnimationExecutor = new DelegateAnimationExecutor(cancellationToken =>
        {
	        // The converter maps the System.Drawing colour to an Android Color; if its result is
	        // not an Android Color, the as-cast yields null and gray is used.
	        var graphicsColor = new ColorToColorConverter().Convert(getColor(),
		        typeof(View),
		        null,
		        System.Globalization.CultureInfo.CurrentCulture) as Color?;
	        
	        var actualGraphicsColor = graphicsColor ?? Color.Gray;
            background.SetBackgroundColor(actualGraphicsColor);
            return Task.CompletedTask;
        });

        return data;
    }

    public static AnimationData CreateSparklineHeightAnimation(View bar, Func<SparklineBarVm> getViewModel)
    {
        // Part type and executor come from SparklineAnimation; only the animation type is
        // replaced.
        var data = SparklineAnimation.CreateSparklineHeightAnimation(bar, getViewModel);
        data.AnimationType = MainAnimationType;
        return data;
    }

    public static AnimationData CreateSparklineColorAnimation(View bar, Func<SparklineBarVm> getViewModel)
    {
        var data = SparklineAnimation.CreateSparklineColorAnimation(bar, getViewModel);
        data.AnimationType = MainAnimationType;
        return data;
    }
}
