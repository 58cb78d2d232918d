/*
 * Gesture listener that records whether a scroll or fling happened and whether its movement was
 * mainly horizontal. Both callbacks compare the absolute horizontal and vertical components and
 * return that result, so only horizontal gestures are reported as handled.
 */
using Android.Views;
using Android.Widget;
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.InputMethods;
using Console = System.Console;
using Exception = System.Exception;
using StringBuilder = System.Text.StringBuilder;
using Android.Content.Res;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;

[Register("pelmerel.mobile.deltamasterlight.ui.common.controls.scrollaxisresponsivegesturelistener")]
public class ScrollAxisResponsiveGestureListener : GestureDetector.SimpleOnGestureListener
{
    /// <summary>
    /// Nothing in this class sets it back to false.
    /// </summary>
    public bool DidScroll { get; set; } = false;
    public bool IsHorizontallyScrolled = false;

    public override bool OnDown(MotionEvent e)
    {
        // Reports every down event as handled.
        return true;
    }

    public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
    {
        DidScroll = true;
        // Ties count as vertical; e.g. distanceX 10 and distanceY 4 is horizontal, while 5 and 5
        // is not.
        IsHorizontallyScrolled = Math.Abs(distanceY) < Math.Abs(distanceX);
        return IsHorizontallyScrolled;
    }

    public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
    {
        DidScroll = true;
        // The same test, applied to the fling velocities.
        IsHorizontallyScrolled = Math.Abs(velocityY) < Math.Abs(velocityX);
        return IsHorizontallyScrolled;
    }
}
