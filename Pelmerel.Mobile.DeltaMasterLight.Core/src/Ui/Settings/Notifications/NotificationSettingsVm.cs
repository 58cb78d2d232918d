/*
 * Backs a screen for editing a test notification's title, body and delay, and for sending it.
 * Prepare stores the caller's completion callback. Initialize asks the notification service for
 * permission, then loads the stored notification from user settings under a fixed key into the
 * bindable properties. Sending and closing both save the current values back under that key. Both
 * then close the screen through navigation and hand the callback a result whose Close flag is true
 * only after a send.
 */
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Notifications;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Settings;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Notifications 
{ 
    public class NotificationSettingsParameter
    {
        public Func<NotificationSettingsResult, Task> OnFinished { get; }

        public NotificationSettingsParameter(Func<NotificationSettingsResult, Task> onFinished)
        {
            OnFinished = onFinished;
        }
    }

    /// <summary>
    /// Close is true when the screen closed after a send, and false after a plain close.
    /// </summary>
    public class NotificationSettingsResult
    {
        public bool Close { get; }

        public NotificationSettingsResult(bool close)
        {
            Close = close;
        }
    }

    public  class NotificationSettingsVm : MvxViewModel<NotificationSettingsParameter>
    {
        /// <summary>
        /// LoadSettings and SaveSettings both read and write the notification under this key, so
        /// they must keep using the same value.
        /// </summary>
        private const string NotificationSettingsKey = "NotificationSettings";

        private readonly INotificationService _notificationService;
        private readonly IUserSettingsService _settingsService;
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Set in Prepare. It may be null, and in that case Close skips it.
        /// </summary>
        private Func<NotificationSettingsResult, Task> _onFinished;
        private string _title;
        private string _body;
        private int _delayInSeconds;

        public IMvxAsyncCommand SendNotificationCommand { get; }
        public IMvxAsyncCommand CloseCommand { get; }

        public NotificationSettingsVm(
                INotificationService notificationService,
                IUserSettingsService settingsService,
                IMvxNavigationService navigationService)
        {
            _notificationService = notificationService
                ?? throw new ArgumentNullException(nameof(notificationService));

            _settingsService = settingsService
                ?? throw new ArgumentNullException(nameof(settingsService));

            _navigationService = navigationService
                ?? throw new ArgumentNullException(nameof(navigationService));

            SendNotificationCommand = new MvxAsyncCommand(ExecuteSendNotificationAsync);
            CloseCommand = new MvxAsyncCommand(ExecuteClose);
        }

        public string Title { get => _title; set => SetProperty(ref _title, value); }
        public string Body { get => _body; set => SetProperty(ref _body, value); }
        public int DelayInSeconds { get => _delayInSeconds; set => SetProperty(ref _delayInSeconds, value); }


        /// <summary>
        /// The guard throws when the parameter is null, but OnFinished itself is not checked.
        /// </summary>
        public override void Prepare(NotificationSettingsParameter parameter)
        {
            Guard.Against.Null(parameter, nameof(parameter));

            _onFinished = parameter.OnFinished;
        }

        /// <summary>
        /// Permission is requested before the values load. LoadSettings runs whatever the
        /// permission outcome, so the fields are filled even when sending is not allowed.
        /// </summary>
        public override  async Task Initialize()
        {
            await _notificationService.RequestPermissionToSendNotificationsAsync();

            LoadSettings();
        }

        private void LoadSettings()
        {
            var notification = _settingsService.Load<Notification>(NotificationSettingsKey);

            MapNotificationToValues(notification);
        }

        private void SaveSettings()
        {
            var notification = MapValuesToNotification();
            _settingsService.Save(notification, NotificationSettingsKey);
        }

        private Notification MapValuesToNotification()
        {
            // A null title or body is stored as an empty string, so a saved notification never
            // carries nulls from here.
            return new Notification(
                            Title ?? "",
                            Body ?? "",
                            TimeSpan.FromSeconds(DelayInSeconds));
        }

        private void MapNotificationToValues(Notification n)
        {
            // When nothing has been saved yet, n is null and the defaults apply: the localized
            // title and body, and a delay of 5 seconds. The int cast truncates fractional seconds,
            // so a stored delay of 7.9 s shows as 7.
            Title = n?.Title ?? Strings.NotificationDefaultTitle;
            Body = n?.Body ?? Strings.NotificationDefaultBody;
            DelayInSeconds = (int)(n?.Delay.TotalSeconds ?? 5);
        }

        private async Task ExecuteSendNotificationAsync()
        {
            // When permission is missing or the delay is zero or negative (for example
            // DelayInSeconds = 0), nothing is saved or sent and the screen stays open.
            if (!await _notificationService.IsSendingNotificationsAllowedAsync() || DelayInSeconds <= 0)
            {
                return;
            }

            SaveSettings();

            // The notification is mapped again from the same properties, so it matches what
            // SaveSettings just stored.
            await _notificationService.SendNotificationAsync(MapValuesToNotification());

            await Close(new NotificationSettingsResult(true));
        }

        private async Task ExecuteClose()
        {
            // Closing without sending still keeps the edits.
            SaveSettings();
            await Close(new NotificationSettingsResult(false)); 
        }

        private async Task Close(NotificationSettingsResult result)
        {
            // The callback runs after navigation has closed the screen; if no callback is set,
            // nothing is awaited.
            await _navigationService.Close(this);

            if (_onFinished != null) await _onFinished(result);
        }
    }
}
