/*
 * Shows a settings row for a SelectableValuesItemVm, where one value is picked from a list. Unlike
 * the other rows, it looks up its views directly on ItemView. Its constructor calls CreateBindings
 * at once, but the bindings inside are still deferred with DelayBind until the data context is
 * set. The spinner takes its items from Items, its selected position from SelectedIndex, and its
 * enabled state, like the title's, from IsEnabled.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.View.Menu;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using Google.Android.Material.Tabs;
using Google.Android.Material.TextField;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings
{
    public class SettingsListValueSelect : TypedMvxRecyclerViewHolder<SelectableValuesItemVm>
    {
        private DeltaTextView _title;
        private MvxAppCompatSpinner _spinner;

        public SettingsListValueSelect(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            CreateLayout();
            CreateBindings();
        }

        private void CreateLayout()
        {
            _title = ItemView.FindViewById<DeltaTextView>(Resource.Id.settingsList_valueSelect_title);
            _title.Typeface = CommonViews.Ui.RegularTypeFace;

            _spinner = ItemView.FindViewById<MvxAppCompatSpinner>(Resource.Id.settingsList_valueSelect_spinner);
            // Drop-down entries use Android's built-in single-line list item layout, not one of
            // this app's layouts.
            _spinner.DropDownItemTemplateId = Android.Resource.Layout.SimpleListItem1;
        }

        private void CreateBindings()
        {
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<SettingsListValueSelect, SelectableValuesItemVm>();
                set.Bind(_title).To(vm => vm.Title);
                set.Bind(_title).For(v => v.Enabled).To(vm => vm.IsEnabled);
                set.Bind(_spinner).For(v => v.ItemsSource).To(vm => vm.Items);
                // SelectedIndex is a position in Items, so it has to fall within the range of the
                // bound list.
                set.Bind(_spinner).For(v => v.SelectedItemPosition).To(vm => vm.SelectedIndex);
                set.Bind(_spinner).For(v => v.Enabled).To(vm => vm.IsEnabled);
                set.Apply();
            });
        } 
    }
}
