/*
 * A settings row with a fixed title and an on/off switch whose state and enabled flag raise change
 * notifications when set.
 */
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings
{
    public class SwitchItemVm : SettingsItemVm
    {
        private bool _isActivated;
        private bool _isEnabled;

        public string Title { get; }

        public bool IsActivated
        {
            get => _isActivated;
            set => SetProperty(ref _isActivated, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        /// <summary>
        /// The title must not be null; by default the switch is enabled and off.
        /// </summary>
        public SwitchItemVm(string title, bool isEnabled = true, bool isActivated = false) : base(SettingsItemType.SwitchItem)
        {
            Title = title ?? throw new ArgumentNullException(nameof(title));
            IsEnabled = isEnabled;
            IsActivated = isActivated;
        }
    }
}
