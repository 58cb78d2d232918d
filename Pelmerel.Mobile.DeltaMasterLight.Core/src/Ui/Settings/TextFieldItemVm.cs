/*
 * A settings row holding an editable text value, with a fixed title and fixed flags for password
 * entry and hiding the space bar; Text and IsEnabled raise change notifications.
 */
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings
{
    public class TextFieldItemVm : SettingsItemVm
    {
        private string _text;
        public string Title { get; }
        public bool IsPassword { get; }
        public bool HideSpaceBar { get; }
        
        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        private bool _isEnabled = true;

        /// <summary>
        /// Title and text must be non-null; text defaults to empty, and the row starts enabled from
        /// the field initializer.
        /// </summary>
        public TextFieldItemVm(string title, bool isPassword, bool hideSpaceBar, string text = "") : base(SettingsItemType.TextFieldItem)
        {
            Title = title ?? throw new ArgumentNullException(nameof(title));
            IsPassword = isPassword;
            HideSpaceBar = hideSpaceBar;
            Text = text ?? throw new ArgumentNullException(nameof(text));
        }
    }
}
