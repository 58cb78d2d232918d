using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using MvvmCross;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Diagnostics;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Android.Content.Res;
using AndroidX.Core.Content;
using Android.App;
using Pelmerel.Mobile.Commons.Core.Device;
using Pelmerel.Mobile.Commons.Core.Extensions;
using static Pelmerel.Mobile.Commons.Util;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings
{
    [Activity(Label = "About", Theme = "@style/Theme.About")]
    [Register("pelmerel.mobile.deltamasterlight.ui.settings.aboutview")]
    public class AboutView : BaseFragmentActivity<AboutVm>
    {
        /// <summary>
        /// Resolved once, when the activity object is constructed, so DeviceInfo must already be
        /// registered in the MvvmCross IoC container; GetStatusBarColor and Finish both branch on
        /// it.
        /// </summary>
        readonly DeviceIdiom _deviceIdiom = Mvx.IoCProvider.Resolve<DeviceInfo>().Idiom;

        private FrameLayout _aboutViewFrame;
        private DeltaTextView _aboutVersion;
        private DeltaTextView _aboutVersionDetails;
        private DeltaTextView _aboutCopyrightLabel;
        private Button _showEulaButton;
        private Button _showPrivacyPolicyButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The layout must be inflated before CreateLayout, or every FindViewById there returns
            // null. CreateLayout must also run before CreateBindings, because the bindings target
            // the fields it fills.
            SetContentView(Resource.Layout.view_settings_about);
            CreateLayout();
            CreateBindings();
        }

        private void CreateLayout()
        {
            _aboutViewFrame = FindViewById<FrameLayout>(Resource.Id.AboutViewFrame);
            
            _aboutVersion = FindViewById<DeltaTextView>(Resource.Id.view_settings_about_version);
            _aboutVersion.Text = $"{Strings.Version} {BundleShortVersion}";
            _aboutVersion.Typeface = CommonViews.Ui.MediumTypeFace;
            
            _aboutVersionDetails = FindViewById<DeltaTextView>(Resource.Id.AboutVersionDetails);
            // The "d" format is the current culture's short date pattern, so the date shown
            // follows the device locale.
            _aboutVersionDetails.Text = $"{DeltaMasterLight.Diagnostics.Version.LongVersionDescription} ({SourceControlInfo.DateTimeValue.ToString("d")})";
            _aboutVersionDetails.Typeface = CommonViews.Ui.MediumTypeFace;
            
            _aboutCopyrightLabel = FindViewById<DeltaTextView>(Resource.Id.view_settings_about_copyright);
            _aboutCopyrightLabel.Text = string.Format(Strings.Copyright, typeof(AboutView).Assembly.GetBuildTime().Year.ToString());
            _aboutCopyrightLabel.Typeface = CommonViews.Ui.MediumTypeFace;
            
            _showEulaButton = this.FindViewById<Button>(Resource.Id.ShowEulaButton);
            _showEulaButton.Text = Strings.Eula;
            // Android uses the first state set that matches, and the empty set matches every
            // state, so it must come last. Pressed text gets the first colour and all other states
            // get the second.
            _showEulaButton.SetTextColor(new ColorStateList(
                                            [
                                                [Android.Resource.Attribute.StatePressed],
                                                []
                                            ],
                                            [
                                                ContextCompat.GetColor(this, Resource.Color.pelmerel_blue),
                                                ContextCompat.GetColor(this, Resource.Color.quartzgrau)
                                            ])
                                        );
            
            _showPrivacyPolicyButton = this.FindViewById<Button>(Resource.Id.ShowPrivacyPolicyButton);
            _showPrivacyPolicyButton.Text = Strings.PrivacyPolicy;
            // Same pressed/default colour pair as the EULA button.
            _showPrivacyPolicyButton.SetTextColor(new ColorStateList(
                                                [
                                                    [Android.Resource.Attribute.StatePressed],
                                                    []
                                                ],
                                                [
                                                    ContextCompat.GetColor(this, Resource.Color.pelmerel_blue),
                                                    ContextCompat.GetColor(this, Resource.Color.quartzgrau)
                                                ])
                                            );
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<AboutView, AboutVm>();
            // The whole frame is clickable, so a tap on the frame that no child button handles
            // closes the screen through the view model.
            set.Bind(_aboutViewFrame).For(v => v.BindClick())
                                     .To(vm => vm.CloseCommand);
            set.Bind(_showEulaButton).For(v => v.BindClick()).To(vm => vm.ShowEulaCommand);
            set.Bind(_showPrivacyPolicyButton).For(v => v.BindClick()).To(vm => vm.ShowPrivacyPolicyCommand);
            set.Apply();
        }

        protected override Android.Graphics.Color GetStatusBarColor()
        {
            // Desktop keeps the status bar transparent; all other idioms get white.
            if (_deviceIdiom == DeviceIdiom.Desktop)
                return Android.Graphics.Color.Transparent;

            return Android.Graphics.Color.White;
        }

        public override void Finish()
        {
            // base.Finish runs first, and the override that follows replaces the closing
            // animation: 0 means no enter animation for the activity being revealed, and this one
            // leaves with the long left slide-out.
            base.Finish();
            if (_deviceIdiom == DeviceIdiom.Desktop)
            {
                // API 34 and later use the per-activity transition override. Older versions fall
                // back to OverridePendingTransition, and the CA1422 platform warning is silenced
                // only around that call.
                if (OperatingSystem.IsAndroidVersionAtLeast((int)BuildVersionCodes.UpsideDownCake))
                    OverrideActivityTransition(OverrideTransition.Close, 0, Resource.Animation.slide_out_left_long);
                else
#pragma warning disable CA1422
                    OverridePendingTransition(0, Resource.Animation.slide_out_left_long);
#pragma warning restore CA1422
            }
        }

        //necessary to also call close on close button press.
        public override void OnBackPressed()
        {
            // The view model's close logic runs before the dispatcher handles the back press; the
            // dispatcher then runs any enabled back callbacks or otherwise finishes the activity.
            ViewModel.CloseCommand.Execute();
            base.OnBackPressedDispatcher.OnBackPressed();
        }
    }
}
