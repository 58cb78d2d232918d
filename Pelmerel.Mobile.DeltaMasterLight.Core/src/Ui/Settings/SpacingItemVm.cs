/*
 * An empty settings row whose only content is its spacing item type.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings
{
    public class SpacingItemVm : SettingsItemVm
    {
        public SpacingItemVm() : base(SettingsItemType.SpacingItem)
        {
        }
    }
}
