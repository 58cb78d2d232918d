using Android.Graphics;
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common
{
    /// <summary>
    /// Base of the activities opened over the dashboards screen (settings, about, filters, value
    /// editor); each gives the colour its status bar takes when the activity is created.
    /// </summary>
    public abstract class BaseFragmentActivity<T> : MvxActivity<T> where T : class, IMvxViewModel
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The window draws the status bar background itself, in the colour of the subclass.
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            Window.SetStatusBarColor(GetStatusBarColor());
        }

        protected virtual Color GetStatusBarColor() => Color.Transparent;
    }
}
