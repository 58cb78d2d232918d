/*
 * Log screen under settings. It shows the view model's LogText, a Done button bound to
 * CloseCommand and a send-as-mail button bound to SendMailCommand, and mirrors the view model's
 * IsBusy into a modal activity indicator. The layout is built before the bindings are applied, so
 * the indicator dialog already exists when the IsBusy binding first writes the property. The
 * dialog is dismissed when the view is destroyed.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Diagnostics;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Android.Views;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings.Diagnostics
{
    [MvxFragmentPresentation(typeof(SettingsVm), Resource.Id.settingsFragmentFrame, true, Resource.Animation.mvx_framework_default_app_exit_anim, Resource.Animation.mvx_framework_default_app_pop_exit_anim, Resource.Animation.mvx_framework_default_app_enter_anim, Resource.Animation.mvx_framework_default_app_pop_enter_anim)]
    public class LogView : MvxFragment<LogVm>, IOnBackPressedFragment
    {
        private DeltaTextView _logAppBarText;
        private Button _doneButton;
        private Button _sendEmailButton;
        private DeltaTextView _logTextView;
        private ActivityIndicatorDialog _busyIndicator;

        private bool _isBusy;
        /// <summary>
        /// Binding target for the view model's IsBusy: true shows the indicator dialog and false
        /// hides it. The setter does not compare with the old value, so each write calls Show or
        /// Hide again.
        /// </summary>
        public bool IsBusy
        {    
            get => _isBusy;
            set
            {
                _isBusy = value;
                if (value)
                    _busyIndicator.Show();
                else
                    _busyIndicator.Hide();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.view_settings_log, null);
            CreateLayout(view);
            CreateBindings();
            return view;
        }

        void CreateLayout(View inflatedView)
        {

            // The app bar title is a fixed string, not taken from Strings as the button labels
            // are.
            inflatedView.FindViewById<DeltaTextView>(Resource.Id.logAppBarText).Text = "Log";
            
            _logAppBarText = inflatedView.FindViewById<DeltaTextView>(Resource.Id.logAppBarText)!;
            _logAppBarText.Typeface = CommonViews.Ui.MediumTypeFace!;

            _doneButton = inflatedView.FindViewById<Button>(Resource.Id.logDoneButton)!;
            _doneButton.Text = Strings.Done;
            _doneButton.Typeface = CommonViews.Ui.RegularTypeFace!;
            
            _sendEmailButton = inflatedView.FindViewById<Button>(Resource.Id.logSendButton)!;
            _sendEmailButton.Text = Strings.SendAsMail;
            _sendEmailButton.Typeface = CommonViews.Ui.RegularTypeFace!;

            _logTextView = inflatedView.FindViewById<DeltaTextView>(Resource.Id.logText)!;

            // Builds the dialog on the current top activity, resolved from the MvvmCross container
            // rather than taken from this fragment's own activity. That activity is read once,
            // when the layout is created.
            var iMvxAndroidCurrentTopActivity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>();
            _busyIndicator = new ActivityIndicatorDialog(iMvxAndroidCurrentTopActivity.Activity);
        }

        void CreateBindings()
        {
            var bindingSet = this.CreateBindingSet<LogView, LogVm>();
            
            bindingSet.Bind(_logTextView)
                .To(vm => vm.LogText);
            
            // Binds to the fragment itself, so IsBusy changes in the view model reach the setter
            // above.
            bindingSet.Bind(this)
                .For(v => v.IsBusy)
                .To(vm => vm.IsBusy);

            bindingSet.Bind(_doneButton)
                .For(v => v.BindClick())
                .To(vm => vm.CloseCommand);
            
            bindingSet.Bind(_sendEmailButton)
                .For(v => v.BindClick())
                .To(vm => vm.SendMailCommand);

            bindingSet.Apply();
        }

        public void OnBackPressed()
        {
            ViewModel.CloseCommand.Execute();
        }

        public override void OnDestroyView()
        {
            // Dismisses the dialog before the base teardown, so it is not left on screen after the
            // fragment's view is gone.
            _busyIndicator.Dismiss();
            base.OnDestroyView();
        }
    }
}
