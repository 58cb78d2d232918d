/*
 * An Android edit text that hides the soft keyboard and gives up focus after an editor action, or
 * when focus leaves every instance of this control. Each instance adds itself to a shared static
 * list when constructed and removes itself on dispose, so a focus loss hides the keyboard only if
 * no other live instance holds focus. The keyboard-hiding action is chosen when the view attaches,
 * and base attachment is skipped until that action exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;

using MvvmCross;
using MvvmCross.Platforms.Android;
using MvvmCross.ViewModels;

using static Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews.Ui;

using IMvxAndroidCurrentTopActivity = MvvmCross.Platforms.Android.IMvxAndroidCurrentTopActivity;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls
{
    [Android.Runtime.RegisterAttribute("pelmerel.mobile.deltamasterlight.ui.common.controls.enchancededittext")]
    public class EnchancedEditText : AppCompatEditText
    {
        /// <summary>
        /// Shared by all instances so that a focus change can tell whether focus moved to another
        /// instance of this control.
        /// </summary>
        protected static List<EnchancedEditText> AllLiving = new List<EnchancedEditText>();
        public bool FullyInitialized { get; set; }

        public Action HideSoftKeyboard { get; set; }

        /// <summary>
        /// Every constructor runs Init, including the one that wraps an existing Java object
        /// through a JNI handle.
        /// </summary>
        protected EnchancedEditText(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) => Init();

        public EnchancedEditText(Context context) : base(context) => Init();

        public EnchancedEditText(Context context, IAttributeSet attrs) : base(context, attrs) => Init();

        public EnchancedEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Init();



        protected virtual void Init()
        {
            EditorAction += EnchancedEditText_EditorAction;
            FocusChange += EditText_FocusChange;
            ViewDetachedFromWindow += EnchancedEditText_ViewDetachedFromWindow;
            Typeface = DefaultTypeface;
            AllLiving.Add(this);
        }

        /// <summary>
        /// Clearing focus raises FocusChange, which may hide the keyboard as the view leaves the
        /// window.
        /// </summary>
        private void EnchancedEditText_ViewDetachedFromWindow(object sender, View.ViewDetachedFromWindowEventArgs e) => ClearFocus();

        private void GetHideSoftKeyboard()
        {
            DashboardsView activity = null;
            try
            {
                // If the top activity is not a DashboardsView, activity is null and the next line
                // throws; the catch then installs a fallback that does nothing because of the
                // null-conditional call.
                activity = MvvmCross.Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity as DashboardsView;
                // The fragment whose view holds focus decides who hides the keyboard: a fullscreen
                // dialog fragment, or otherwise the activity.
                var fragment = activity.SupportFragmentManager.Fragments.FirstOrDefault(w => w.View.HasFocus);
                if (fragment is IFullscreenDialogFragment fullscreenFragment)
                {
                    HideSoftKeyboard = () => fullscreenFragment.HideSoftKeyboard(true);
                }
                else
                {
                    HideSoftKeyboard = () => activity?.HideSoftKeyboard(WindowToken);
                }
            }
            catch (Exception)
            {
                HideSoftKeyboard = () => activity?.HideSoftKeyboard(WindowToken);
            }
        }

        private void EnchancedEditText_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            (MvvmCross.Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity as DashboardsView)?.HideSoftKeyboard(WindowToken);
            ClearFocus();
        }


        protected override void OnAttachedToWindow()
        {
            // With no valid Java peer, attaching is skipped entirely.
            if (!PeerReference.IsValid)
            {
                return;
            }
            if (!FullyInitialized)
            {
                // The result is kept, so the keyboard action is resolved at most once while it
                // succeeds.
                FullyInitialized = CheckIfFullyInitialized();
                if (!FullyInitialized)
                {
                    return;
                }
            }
            base.OnAttachedToWindow();
        }

        /// <summary>
        /// Instances whose Java peer is no longer valid are ignored.
        /// </summary>
        protected bool AnyOfThisKindOnViewHasFocus() => AllLiving.Any(a => a.PeerReference.IsValid && a.HasFocus);

        protected virtual bool CheckIfFullyInitialized()
        {
            if (HideSoftKeyboard == null)
            {
                GetHideSoftKeyboard();
            }
            return HideSoftKeyboard != null;
        }

        protected virtual void EditText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // The keyboard stays up when focus passes from one of these fields to another;
            // otherwise the root view scrolls to the sender's vertical offset.
            if (!e.HasFocus && !AnyOfThisKindOnViewHasFocus())
            {
                HideSoftKeyboard();
            }
            else
            {
                RootView.ScrollTo(0, (sender as View).ScrollY);
            }
        }

        public void SetFontface(string typeFace) => Typeface = GetTypefaceByFontName(typeFace);

        protected override void Dispose(bool disposing)
        {
            if (PeerReference.IsValid)
            {
                EditorAction -= EnchancedEditText_EditorAction;
                FocusChange -= EditText_FocusChange;
                HideSoftKeyboard = null;
            }
            // Removal runs even when the peer is invalid, so the static list does not keep
            // disposed instances alive.
            AllLiving.RemoveAll(r => r == this);
            base.Dispose(disposing);
        }
    }
}
