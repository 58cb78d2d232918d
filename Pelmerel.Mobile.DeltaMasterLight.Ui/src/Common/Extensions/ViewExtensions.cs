/*
 * Sets a view's layout height or width in pixels. A null view or a negative size throws, and a
 * view without layout parameters is left unchanged.
 */
using Android.Views;
using Ardalis.GuardClauses;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Extensions;
public static class ViewExtensions
{
    public static void SetHeight(this View view, int height)
    {
        Guard.Against.Null(view);
        Guard.Against.Negative(height);
        if (view.LayoutParameters is null)
        {
            return;
        }
        view.LayoutParameters.Height = height;
        // Reassigning the same parameters object makes Android apply the changed size and request
        // a new layout.
        view.LayoutParameters = view.LayoutParameters;
    }

    public static void SetWidth(this View view, int width)
    {
        Guard.Against.Null(view);
        Guard.Against.Negative(width);
        if (view.LayoutParameters is null)
        {
            return;
        }
        view.LayoutParameters.Width = width;
        view.LayoutParameters = view.LayoutParameters;
    }
}
