/*
 * Builds one settings row for a SelectableLabelItemVm. The constructor finds the row container,
 * CreateLayout finds and styles the title, subtitle and arrow inside it, and CreateBindings is
 * handed to DelayBind so it runs only once MvvmCross gives the holder its data context. Tapping
 * the row or its title runs the item's SelectCommand, and the arrow's visibility follows
 * IsNextIndicatorVisible.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings
{
    [Register("pelmerel.mobile.deltamasterlight.ui.settings.settingslistbutton")]
    public class SettingsListButton : TypedMvxRecyclerViewHolder<SelectableLabelItemVm>
    {
        /// <summary>
        /// Static, so it is computed once for all rows. Java's Math.Round turns the float result
        /// into a whole pixel count and rounds halves up, so 37.5 becomes 38.
        /// </summary>
        private static int ArrowSize = Java.Lang.Math.Round(Commons.Util.GetPxFromDp(15));
        private LinearLayout _settingsButton;
        private ImageView _arrowImage;
        private DeltaTextView _settingsButtonsButton;
        private DeltaTextView _settingsButtonsSubtitle;

        public SettingsListButton(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            _settingsButton = itemView.FindViewById<LinearLayout>(Resource.Id.settingsList_button);
            CreateLayout();
            this.DelayBind(CreateBindings);

        }

        private void CreateLayout()
        {
            _settingsButtonsButton = _settingsButton.FindViewById<DeltaTextView>(Resource.Id.settingsList_button_button);
            _settingsButtonsButton.Typeface = CommonViews.Ui.RegularTypeFace;
            _settingsButtonsSubtitle = _settingsButton.FindViewById<DeltaTextView>(Resource.Id.settingsList_button_subtitle);
            _settingsButtonsSubtitle.Typeface = CommonViews.Ui.LightTypeFace;

            _arrowImage = _settingsButton.FindViewById<ImageView>(Resource.Id.settingsList_arrow);
            // The existing layout params are changed in place. This runs in the constructor,
            // before the row is laid out, so the square size applies from the first layout.
            _arrowImage.LayoutParameters.Height = ArrowSize;
            _arrowImage.LayoutParameters.Width = ArrowSize;
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<SettingsListButton, SelectableLabelItemVm>();
            set.Bind(_settingsButton).For(view => view.BindClick()).To(vm => vm.SelectCommand);
            // The title gets its own click binding in addition to the row's, so a tap on either
            // one runs SelectCommand.
            set.Bind(_settingsButtonsButton).For(view => view.BindClick()).To(vm => vm.SelectCommand);
            set.Bind(_settingsButtonsButton).To(vm => vm.Title);
            set.Bind(_settingsButtonsSubtitle).To(vm => vm.Subtitle);
            set.Bind(_arrowImage).For(view => view.Visibility).To(vm => vm.IsNextIndicatorVisible).WithConversion<Common.Converters.BoolToVisibilityConverter>();
            set.Apply();
        }
    }
}
