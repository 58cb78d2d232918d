using System;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common
{
    /// <summary>
    /// Dialog fragment that covers the whole screen, status bar included. It hides the keyboard of
    /// its own window, which the activity cannot reach.
    /// </summary>
    public abstract class BaseFullscreenDialogFragment<T> : BaseDialogFragment<T>, IFullscreenDialogFragment where T : class, IMvxViewModel
    {
        protected BaseFullscreenDialogFragment()
        {
        }

        protected BaseFullscreenDialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnStart()
        {
            base.OnStart();
            Dialog?.Window?.AddFlags(WindowManagerFlags.Fullscreen);
        }

        /// <param name="clearFocus">Whether the focused view gives up its focus as well.</param>
        public void HideSoftKeyboard(bool clearFocus)
        {
            var focusedView = View?.FindFocus();
            InputMethodManager.FromContext(Context)?.HideSoftInputFromWindow((focusedView ?? View)?.WindowToken, HideSoftInputFlags.None);
            if (clearFocus)
            {
                focusedView?.ClearFocus();
            }
        }
    }

    /// <summary>
    /// A fullscreen dialog fragment of any view model type, as a field finds it among the activity's
    /// fragments.
    /// </summary>
    public interface IFullscreenDialogFragment
    {
        void HideSoftKeyboard(bool clearFocus);
    }
}
