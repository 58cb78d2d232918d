/*
 * Shows a read-only line of text for a TextItemVm. The constructor finds the row container,
 * CreateLayout finds the text view inside it and gives it the light typeface, and the deferred
 * binding fills it from the item's Text once MvvmCross sets the data context.
 */
using Android.Runtime;
using Android.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Android.Views;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings
{
    [Register("pelmerel.mobile.deltamasterlight.ui.settings.settingslisttext")]
    public class SettingsListText : TypedMvxRecyclerViewHolder<TextItemVm>
    {
        private LinearLayout _settingsButton;
        private DeltaTextView _settingsButtonsButton;

        public SettingsListText(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            _settingsButton = itemView.FindViewById<LinearLayout>(Resource.Id.settingsList_button);
            CreateLayout();
            this.DelayBind(CreateBindings);

        }

        private void CreateLayout()
        {
            _settingsButtonsButton = _settingsButton.FindViewById<DeltaTextView>(Resource.Id.settingsList_button_button);
            _settingsButtonsButton.Typeface = CommonViews.Ui.LightTypeFace;
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<SettingsListText, TextItemVm>();
            // Only Text is bound, with no click or enabled binding, so this row does not react to
            // taps through the view model.
            set.Bind(_settingsButtonsButton).To(vm => vm.Text);
            set.Apply();
        }
    }
}
