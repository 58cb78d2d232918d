/*
 * Shows an editable settings row for a TextFieldItemVm: a title plus an ExtraButtonBarEditText.
 * Its bindings are deferred with DelayBind until the data context is set. They tie the title to
 * Title, the editor to Text, both Enabled states to IsEnabled, and the holder's own
 * EditTextInputType to IsPassword through BoolToInputTypeConverter. That last binding targets this
 * class rather than a view, so every change of input type goes through the property setter.
 */
using Android.Runtime;
using Android.Text;
using Android.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings
{
    [Register("pelmerel.mobile.deltamasterlight.ui.settings.settingslisttextfield")]
    public class SettingsListTextField : TypedMvxRecyclerViewHolder<TextFieldItemVm>
    {
        private LinearLayout _settingsButton;
        private DeltaTextView _settingsButtonsButton;

        private ExtraButtonBarEditText _settingsButtonsEditor;

        /// <summary>
        /// Carries the binding through to the editor's input type. The getter reads the editor's
        /// current value, so it also reflects changes made on the editor directly.
        /// </summary>
        public InputTypes EditTextInputType 
        { 
            get
            {
                return _settingsButtonsEditor.InputType;
            }
            set
            {
                // On Android, setting a password input type on a text field switches its typeface
                // to monospace, so the light typeface is set again after each change. The editor
                // gets no typeface anywhere else in this class.
                _settingsButtonsEditor.InputType = value;
                _settingsButtonsEditor.Typeface = CommonViews.Ui.LightTypeFace;
            }
        }
        
        public SettingsListTextField(Android.Views.View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            _settingsButton = itemView.FindViewById<LinearLayout>(Resource.Id.settingsList_button);
            CreateLayout();
            this.DelayBind(CreateBindings);

        }

        private void CreateLayout()
        {
            _settingsButtonsButton = _settingsButton.FindViewById<DeltaTextView>(Resource.Id.settingsList_button_button);
            _settingsButtonsButton.Typeface = CommonViews.Ui.RegularTypeFace;
            _settingsButtonsEditor = _settingsButton.FindViewById<ExtraButtonBarEditText>(Resource.Id.settingsList_button_editor);

        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<SettingsListTextField, TextFieldItemVm>();
            set.Bind(_settingsButtonsButton).To(vm => vm.Title);
            set.Bind(_settingsButtonsButton).For(v => v.Enabled).To(vm => vm.IsEnabled);
            set.Bind(_settingsButtonsEditor).To(vm => vm.Text);
            set.Bind(_settingsButtonsEditor).For(v => v.Enabled).To(vm => vm.IsEnabled);
            set.Bind(this).For(view => view.EditTextInputType).To(vm => vm.IsPassword).WithConversion<BoolToInputTypeConverter>();
            set.Apply();
        }
    }
}
