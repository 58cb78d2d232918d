/*
 * Shows a settings row with a title and an on/off switch for a SwitchItemVm. The constructor finds
 * the row container and, inside it, the title and the switch, then defers the bindings with
 * DelayBind until the holder has its data context. IsEnabled drives both the title and the switch,
 * so the two always share the item's enabled state.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings
{
    [Register("pelmerel.mobile.deltamasterlight.ui.settings.settingslistswitch")]
    public class SettingsListSwitch : TypedMvxRecyclerViewHolder<SwitchItemVm>
    {
        private LinearLayout _settingsButton;
        private DeltaTextView _settingsButtonsButton;
        private SwitchCompat _switch;

        public SettingsListSwitch(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            _settingsButton = itemView.FindViewById<LinearLayout>(Resource.Id.settingsList_button);
            CreateLayout();
            this.DelayBind(CreateBindings);

        }

        private void CreateLayout()
        {
            _settingsButtonsButton = _settingsButton.FindViewById<DeltaTextView>(Resource.Id.settingsList_button_button);
            _settingsButtonsButton.Typeface = CommonViews.Ui.RegularTypeFace;

            _switch = _settingsButton.FindViewById<SwitchCompat>(Resource.Id.settingsList_switch);
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<SettingsListSwitch, SwitchItemVm>();
            set.Bind(_settingsButtonsButton).To(vm => vm.Title);
            set.Bind(_settingsButtonsButton).For(v => v.Enabled).To(vm => vm.IsEnabled);
            // WithFallback(false) leaves the switch unchecked whenever IsActivated can't be read,
            // for example before a data context is set.
            set.Bind(_switch).For(view => view.Checked).To(vm => vm.IsActivated).WithFallback(false);
            set.Bind(_switch).For(view => view.Enabled).To(vm => vm.IsEnabled);
            set.Apply();
        }
    }
}
