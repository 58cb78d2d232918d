/*
 * A settings row showing a single text value that raises a change notification when replaced.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings
{
    public class TextItemVm : SettingsItemVm
    {
        private string _text = string.Empty;

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        public TextItemVm(string text) : base(SettingsItemType.TextItem)
        {
            // This overwrites the empty-string initializer with whatever value is passed,
            // including null.
            Text = text;
        }
    }
}
