/*
 * Base activity that loads the shared main layout, finds its main frame and registers itself as
 * that frame's window-insets listener. Each time insets are delivered, it records them in a
 * rectangle and passes the top inset to the subclass through StatusBarHeight. On Android 11 (API
 * 30) and later it reads the system gesture insets; before that it reads the older system-window
 * insets.
 */
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Mvx;

[Register("pelmerel.mobile.deltamasterlight.ui.common.mvx.insetsafemvxappcompatactivity")]
public abstract class InsetSafeMvxAppCompatActivity<T> : MvxActivity<T>, IOnApplyWindowInsetsListener where T : class, IMvxViewModel
{
    private Rect _windowInsets = null!;
    protected ViewGroup _mainFrame = null!;

    /// <summary>
    /// Subclasses decide what happens when the top inset is written here.
    /// </summary>
    protected abstract int StatusBarHeight { get; set; }

    protected int ActivityLayoutId => Resource.Layout.main_view;

    protected override void OnCreate(Bundle? bundle)
    {
        base.OnCreate(bundle);

        SetContentView(ActivityLayoutId);

        _mainFrame = FindViewById<ViewGroup>(Resource.Id.main_frame)!;

        ViewCompat.SetOnApplyWindowInsetsListener(_mainFrame, this);
    }

    public WindowInsetsCompat OnApplyWindowInsets(View v, WindowInsetsCompat insets)
    {
        _windowInsets = new Rect();

        if(OperatingSystem.IsAndroidVersionAtLeast(30))
        {
            Insets? sysBars = insets.GetInsets(WindowInsets.Type.SystemGestures());
                            
            _windowInsets.Set(sysBars!.Left, sysBars.Top, sysBars.Right, sysBars.Bottom);

            StatusBarHeight = sysBars.Top;
        }
        else
        {
            #pragma warning disable CA1416
            _windowInsets.Set(insets.SystemWindowInsetLeft, insets.SystemWindowInsetTop, insets.SystemWindowInsetRight, insets.SystemWindowInsetBottom);

            StatusBarHeight = insets.SystemWindowInsetTop;
            #pragma warning restore CA1416
        }

        // The insets are returned unchanged, so they are passed on to other views unconsumed.
        return insets;
    }
}
