/*
 * Creates the view holder for each settings row. It inflates the view for the given view type with
 * a fresh binding context, then picks the holder class by that type. The cases are layout resource
 * ids, which matches the selector that uses each item's layout id as its view type.
 */
using AndroidX.RecyclerView.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using Android.Runtime;
using Android.Views;
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings
{
    [Register("pelmerel.mobile.deltamasterlight.ui.settings.settingslistitemadapter")]
    public class SettingsListItemAdapter : MvxRecyclerAdapter
    {
        public SettingsListItemAdapter(IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each holder gets its own binding context, built on the parent's Context and the
            // adapter's inflater, so every row binds separately.
            var context = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            var itemView = InflateViewForHolder(parent, viewType, context);
            switch (viewType)
            {
                case Resource.Layout.view_settings_button:
                    return new SettingsListButton(itemView, context);
                case Resource.Layout.view_settings_space:
                    return new SettingsListSpace(itemView, context);
                case Resource.Layout.view_settings_switch:
                    return new SettingsListSwitch(itemView, context);
                case Resource.Layout.view_settings_text:
                    return new SettingsListText(itemView, context);
                case Resource.Layout.view_settings_textField:
                    return new SettingsListTextField(itemView, context);
                case Resource.Layout.view_settings_valueSelect:
                    return new SettingsListValueSelect(itemView, context);
                // A view type with no case here throws, so any new row layout has to be added both
                // here and in the template selector's mapping.
                default:
                    throw new Exception($"Not registered type: {viewType}");
            }
        }
    }
}
