/*
 * Item kinds for settings entries, from labels and switches to text fields.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings
{
    public enum SettingsItemType
    {
        SelectableLabelItem, SpacingItem, SwitchItem, TextFieldItem, TextItem, SelectableValuesItem
    }
}
