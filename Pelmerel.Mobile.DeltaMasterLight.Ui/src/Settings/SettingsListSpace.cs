/*
 * Holds a spacing row for a SpacingItemVm; it finds no views and sets no bindings, so the row
 * shows only its inflated layout.
 */
using Android.Runtime;
using Android.Views;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings
{
    [Register("pelmerel.mobile.deltamasterlight.ui.settings.settingslistspace")]
    public class SettingsListSpace : TypedMvxRecyclerViewHolder<SpacingItemVm>
    {
        public SettingsListSpace(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {

        }
    }
}
