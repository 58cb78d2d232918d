/*
 * Shows the EULA as a full-screen dialog fragment whose layout comes from FragmentLayoutId.
 * OnCreateView lets the base class inflate that layout, fills in the header, then binds the body
 * text to EulaText and binds both the whole view and the body to CloseCommand, so a tap anywhere
 * closes the dialog. The fragment also listens for touches on the body text. On each finger-down
 * it asks that view for focus, while letting the touch continue on to the click binding.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;

using Google.Android.Material.Button;
using MvvmCross.Binding.BindingContext;

using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;

using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings
{
    [MvvmCross.Platforms.Android.Presenters.Attributes.MvxDialogFragmentPresentation]
    [Register("pelmerel.mobile.deltamasterlight.ui.settings.eulaview")]
    public class EulaView : BaseFullscreenDialogFragment<EulaVm>, View.IOnTouchListener
    {
        protected override int FragmentLayoutId => Resource.Layout.view_settings_eula;

        public EulaView() : base() { }

        protected EulaView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = base.OnCreateView(inflater, container, savedInstanceState);
            var headerTextView = v.FindViewById<DeltaTextView>(Resource.Id.settings_headerTitle);

            headerTextView.Text = Strings.Eula;
            headerTextView.Typeface = CommonViews.Ui.MediumTypeFace;

            var creditsBodyText = v.FindViewById<DeltaTextView>(Resource.Id.about_body_text);
            creditsBodyText.SetOnTouchListener(this);

            // The root view is kept from taking focus, whether by key or by touch; the body text
            // gains focus only through OnTouch.
            v.RootView.Focusable = false;
            v.RootView.FocusableInTouchMode = false;

            var set = this.CreateBindingSet<EulaView, EulaVm>();

            set.Bind(v).For(v => v.BindClick()).To(vm => vm.CloseCommand);
            set.Bind(creditsBodyText).To(vm => vm.EulaText);
            set.Bind(creditsBodyText).For(v => v.BindClick()).To(vm => vm.CloseCommand);

            set.Apply();

            return v;
        }

        /// <summary>
        /// Reacts only to the body text, which is the one view given this listener, and the id
        /// check ignores any other view. Returning false leaves the event unconsumed, so the view's
        /// own handling, including its CloseCommand click binding, still gets the touch.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            var id = v.Id;

            if (id == Resource.Id.about_body_text)
            {
                if (e.Action == MotionEventActions.Down)
                {
                    v.RequestFocus();
                }
            }

            return false;
        }
    }
}
