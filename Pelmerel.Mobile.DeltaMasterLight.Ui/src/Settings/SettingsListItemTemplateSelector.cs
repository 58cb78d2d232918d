/*
 * Maps each settings item view model to a row layout. GetItemViewType looks up the item's exact
 * runtime type and returns its layout id as the view type, and GetItemLayoutId hands that id
 * straight back as the layout to inflate.
 */
using Android.Runtime;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;

using MvvmCross.DroidX.RecyclerView.ItemTemplates;

using System;
using System.Collections.Generic;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings
{
    [Register("pelmerel.mobile.deltamasterlight.ui.settings.settingslistitemtemplateselector")]
    public class SettingsListItemTemplateSelector : IMvxTemplateSelector
    {
        private readonly IDictionary<Type, int> _mapping;

        public SettingsListItemTemplateSelector()
        {
            _mapping = new Dictionary<Type, int>()
            {
                { typeof(SelectableLabelItemVm), Resource.Layout.view_settings_button },
                { typeof(SpacingItemVm), Resource.Layout.view_settings_space },
                { typeof(TextItemVm), Resource.Layout.view_settings_text},
                { typeof(TextFieldItemVm), Resource.Layout.view_settings_textField},
                { typeof(SwitchItemVm), Resource.Layout.view_settings_switch},
                { typeof(SelectableValuesItemVm), Resource.Layout.view_settings_valueSelect},
            };
        }

        public int GetItemViewType(object forItemObject)
        {
            var type = forItemObject.GetType();
            // The lookup is by exact type. A subclass of a mapped type, or any unmapped type,
            // throws KeyNotFoundException, and a null item throws before the lookup is reached.
            return _mapping[type];
        }

        public int GetItemLayoutId(int fromViewType)
        {
            return fromViewType;
        }

        public int ItemTemplateId { get; set; }
    }
}
