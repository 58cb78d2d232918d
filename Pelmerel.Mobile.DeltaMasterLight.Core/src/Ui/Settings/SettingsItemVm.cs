/*
 * Base for the settings row view models: each subclass fixes its ItemType at construction, and a
 * settable Tag can identify a row.
 */
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings
{
    public abstract class SettingsItemVm : MvxViewModel
    {
        public SettingsItemType ItemType { get; }
        public string Tag { get; set; }

        protected SettingsItemVm(SettingsItemType itemType)
        {
            ItemType = itemType;
        }
    }
}
