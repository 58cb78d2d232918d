/*
 * Shows a settings screen for composing a test notification: a title, a body and a delay in
 * seconds, with a send button and a close button. OnCreateView inflates the layout, then
 * CreateLayout looks up each control and fills its localized text, and CreateBindings connects the
 * controls to the view model. CreateLayout has to run first, because the bindings target the
 * fields it assigns. Sending and closing are handled by view model commands, and the hardware back
 * button is routed to the same close command.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings.Notifications
{
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;
    using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Notifications;
    using Pelmerel.Mobile.DeltaMasterLight.Ui.Common;
    using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
    using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
    using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
    using MvvmCross.Binding.BindingContext;
    using MvvmCross.Platforms.Android.Binding;
    using MvvmCross.Platforms.Android.Binding.BindingContext;
    using MvvmCross.Platforms.Android.Presenters.Attributes;
    using MvvmCross.Platforms.Android.Views.Fragments;
    using static Pelmerel.Mobile.DeltaMasterLight.Core.Localization.Strings;
    using Fragment = Android.Views.View;

    /// <summary>
    /// Shown inside the SettingsVm host in the FragmentSettingsNotifications container, added to
    /// the back stack, with the default MvvmCross enter, exit and pop animations.
    /// </summary>
    [MvxFragmentPresentation(
    typeof(SettingsVm),
    Resource.Id.FragmentSettingsNotifications,
    true,
    Resource.Animation.mvx_framework_default_app_enter_anim,
    Resource.Animation.mvx_framework_default_app_exit_anim,
    Resource.Animation.mvx_framework_default_app_pop_enter_anim,
    Resource.Animation.mvx_framework_default_app_pop_exit_anim)]
    public class NotificationSettingsView : MvxFragment<NotificationSettingsVm>, IOnBackPressedFragment
    {   
        /// <summary>
        /// These controls stay null until CreateLayout assigns them during OnCreateView, so nothing
        /// may touch them earlier.
        /// </summary>
        private TextView _notificationsAppBarText;
        private ImageButton _notificationsAppBarButton;
        private TextView _titleLabel;
        private EnchancedEditText _titleField;
        private TextView _bodyLabel;
        private EnchancedEditText _bodyField;
        private TextView _delayLabel;
        private EnchancedEditText _delayField;
        private Button _sendButton;
        private TextView _hintLabel;

        public override Fragment OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            // The base result is discarded; the returned view comes from BindingInflate, which
            // ties the layout to this fragment's binding context.
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.View_Settings_Notifications, null);

            // The order matters: CreateBindings binds the fields that CreateLayout assigns, so
            // swapping these calls would bind null controls.
            CreateLayout(view);
            CreateBindings();

            return view;
        }

        private void CreateLayout(Fragment inflatedView)
        {
            _notificationsAppBarText = inflatedView.FindViewById<DeltaTextView>(Resource.Id.SettingsNotificationsAppbarTitle);
            // Display texts come from the statically imported localized Strings members.
            _notificationsAppBarText.Text = Notification;
            _notificationsAppBarText.Typeface = Ui.MediumTypeFace;

            _notificationsAppBarButton = inflatedView.FindViewById<ImageButton>(Resource.Id.SettingsNotificationsAppbarCloseButton);
      
            _titleLabel = inflatedView.FindViewById<DeltaTextView>(Resource.Id.SettingsNotificationsTitleLabel);
            _titleLabel.Text = NotificationTitle;

            _titleField = inflatedView.FindViewById<EnchancedEditText>(Resource.Id.SettingsNotificationsTitleEditText);
            // The title and body fields start with the localized label text, while the delay field
            // gets no initial text here.
            _titleField.Text = NotificationTitle;

            _bodyLabel = inflatedView.FindViewById<DeltaTextView>(Resource.Id.SettingsNotificationsBodyLabel);
            _bodyLabel.Text = NotificationBody;

            _bodyField = inflatedView.FindViewById<EnchancedEditText>(Resource.Id.SettingsNotificationsBodyEditText);
            _bodyField.Text = NotificationBody;

            _delayLabel = inflatedView.FindViewById<DeltaTextView>(Resource.Id.SettingsNotificationsDelayLabel);
            _delayLabel.Text = NotificationDelay;

            _delayField = inflatedView.FindViewById<EnchancedEditText>(Resource.Id.SettingsNotificationsDelayEditText);

            _sendButton = inflatedView.FindViewById<Button>(Resource.Id.SettingsNotificationsSendButton);
            _sendButton.Text = NotificationSend;

            _hintLabel = inflatedView.FindViewById<DeltaTextView>(Resource.Id.SettingsNotificationsHintLabel);
            _hintLabel.Text = NotificationHint;
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<NotificationSettingsView, NotificationSettingsVm>();

            set.Bind(_titleField).To(vm => vm.Title);
            set.Bind(_bodyField).To(vm => vm.Body);
            // DelayInSeconds is an integer, so the converter turns it into field text and back.
            set.Bind(_delayField).To(vm => vm.DelayInSeconds).WithConversion<IntegerToStringConverter>();

            set.Bind(_sendButton).For(v => v.BindClick()).To(vm => vm.SendNotificationCommand);
            set.Bind(_notificationsAppBarButton).For(v => v.BindClick()).To(vm => vm.CloseCommand);

            // No binding is active until Apply runs.
            set.Apply();
        }

        public void OnBackPressed()
        {
            // Pressing back runs the same CloseCommand as the app bar close button, so both ways
            // out close the screen identically.
            ViewModel.CloseCommand.Execute();
        }
    }
}
