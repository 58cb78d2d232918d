/*
 * Builds the settings screen as one ordered list of row view models and keeps the server rows in
 * step with the server management service. The constructor subscribes to ServerSettingChanged and
 * fills Items, and CloseAsync unsubscribes before closing. Server rows carry their server Id as
 * Tag, which OnServerSettingChanged uses to find, update or remove them. New servers are inserted
 * just above the New Server row, so all server rows stay grouped at the top.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Themes;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Diagnostics;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Language;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Notifications;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Server;
using Pelmerel.Mobile.DeltaMasterLight.Core.Utils;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings
{
    public class SettingsVm : MvxViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IImportPasswordService _importPasswordService;
        private readonly IThemeProvider _themeProvider;
        private readonly IUserDialogs _userDialogs;
        private readonly IServerManagementService _serverManagementService;
        private SelectableLabelItemVm _newServerItem;

        public SettingsVm(IMvxNavigationService navigationService, IImportPasswordService importPasswordService,
            IThemeProvider themeProvider, IUserDialogs userDialogs, IServerManagementService serverManagementService)
        {
            _navigationService = Guard.Against.Null(navigationService, nameof(navigationService));
            _importPasswordService = Guard.Against.Null(importPasswordService, nameof(importPasswordService));
            _themeProvider = Guard.Against.Null(themeProvider, nameof(themeProvider));
            _userDialogs = Guard.Against.Null(userDialogs, nameof(userDialogs));
            _serverManagementService = Guard.Against.Null(serverManagementService, nameof(serverManagementService));

            // The handler is detached again in CloseAsync before the screen closes.
            _serverManagementService.ServerSettingChanged += OnServerSettingChanged;

            CloseCommand = new MvxAsyncCommand(CloseAsync);

            CreateItemViewModels();
        }

        public IMvxCommand CloseCommand { get; }

        private ObservableCollection<SettingsItemVm> _items;

        public ObservableCollection<SettingsItemVm> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// Row order: one row per stored server, New Server, spacing, Language, clear import
        /// passwords, remove theme, Diagnostics, spacing, About, then, outside App Store builds,
        /// spacing and Notifications.
        /// </summary>
        private void CreateItemViewModels()
        {
            var setting = _serverManagementService.GetServerSettings();

            Items = new ObservableCollection<SettingsItemVm>();

            foreach (var s in setting)
            {
                Items.Add(CreateLabelItemFromServerSetting(s));
            }

            // Kept in a field because OnServerSettingChanged inserts created servers at this row's
            // index; Guid.Empty is passed in place of an existing server Id.
            _newServerItem = new SelectableLabelItemVm(Strings.NewServer, true,
                selectFunc: async (vm) => { await _navigationService.Navigate<ServerSettingVm, Guid>(Guid.Empty); });
            Items.Add(_newServerItem);

            Items.Add(new SpacingItemVm());

            Items.Add(new SelectableLabelItemVm(Strings.Language, true,
                selectFunc: async (vm) => { await _navigationService.Navigate<LanguageSettingsVm>(); }));

            Items.Add(new SelectableLabelItemVm(Strings.ClearImportPasswordStore, false,
                selectFunc: async (vm) =>
                {
                    // Passwords are cleared only after the user confirms, and cancelling does
                    // nothing.
                    var confirmed = await _userDialogs.ConfirmAsync(Strings.ClearImportPasswords,
                        Strings.ClearImportPasswordStore, Strings.Clear, Strings.Cancel);

                    if (confirmed)
                    {
                        _importPasswordService.ClearPasswords();
                    }
                }));


            Items.Add(new SelectableLabelItemVm(Strings.RemoveTheme, false, selectFunc: async (vm) =>
            {
                // Once the theme is reset, the settings screen closes itself through CloseAsync.
                await _themeProvider.ResetThemeAsync();
                await CloseAsync();
            }));

            Items.Add(new SelectableLabelItemVm(Strings.Diagnostics, true, selectFunc: async (vm) =>
            {
                await _navigationService.Navigate<DiagnosticsVm>();
            }));

            Items.Add(new SpacingItemVm());

            Items.Add(new SelectableLabelItemVm(Strings.About, false, selectFunc: async (vm) =>
            {
                // The settings screen is closed, including unsubscribing, before About is shown.
                await CloseAsync();
                await _navigationService.Navigate<AboutVm>();
            }));


            
            // App Store distribution builds end the list at About, leaving out the notification
            // settings row.
            if (BuildConfiguration.Profile == Profile.AppStoreDistribution)
            {
                return;
            }

            Items.Add(new SpacingItemVm());

            Items.Add(new SelectableLabelItemVm(Strings.Notification, true, selectFunc: async (vm) =>
            {
                // The notification screen reports back through this callback; only a non-null
                // result with Close true also closes this settings screen, and a null result
                // counts as false.
                var param = new NotificationSettingsParameter(async result =>
                {
                    if (result?.Close ?? false)
                    {
                        await _navigationService.Close(this);
                    }
                });
                await _navigationService.Navigate<NotificationSettingsVm, NotificationSettingsParameter>(param);
            }));
        }

        /// <summary>
        /// Each server row is titled by name, subtitled by host, opens ServerSettingVm with that
        /// server's Id and is tagged with the Id string for later lookup.
        /// </summary>
        private SelectableLabelItemVm CreateLabelItemFromServerSetting(ServerSetting s)
        {
            return new SelectableLabelItemVm(s.Name, true, selectFunc: async (vm) =>
            {
                await _navigationService.Navigate<ServerSettingVm, Guid>(s.Id);
            }, subtitle: s.Host)
            {
                Tag = s.Id.ToString()
            };
        }

        private async Task CloseAsync()
        {
            _serverManagementService.ServerSettingChanged -= OnServerSettingChanged;
            await _navigationService.Close(this);
        }

        /// <summary>
        /// Reacts to service changes by editing Items in place rather than rebuilding the list.
        /// </summary>
        private void OnServerSettingChanged(object sender, ServerSettingChangedEventArgs e)
        {
            switch (e.Change)
            {
                case ServerSettingChange.Create:
                    // For Create, with two servers followed by New Server at index 2, the new row
                    // is inserted at index 2, which pushes New Server to index 3.
                    var created = _serverManagementService.GetServerSetting(e.ServerId);
                    var newItem = CreateLabelItemFromServerSetting(created);
                    Items.Insert(Items.IndexOf(_newServerItem), newItem);
                    break;
                case ServerSettingChange.Update:
                    var updated = _serverManagementService.GetServerSetting(e.ServerId);
                    // Rows are matched by Tag against the Id string, and untagged rows have a null
                    // Tag that never matches; SingleOrDefault throws if two rows share a Tag.
                    var updatedItem = Items.SingleOrDefault(item => item.Tag == e.ServerId.ToString()) as
                        SelectableLabelItemVm;
                    // A change for a server that has no row here is ignored.
                    if (updatedItem is null)
                        return;

                    updatedItem.Title = updated.Name;
                    updatedItem.Subtitle = updated.Host;
                    break;
                case ServerSettingChange.Delete:
                    // Deletion finds the row the same way and ignores unknown Ids; the service is
                    // not queried here.
                    var deletedItem = Items.SingleOrDefault(item => item.Tag == e.ServerId.ToString()) as
                        SelectableLabelItemVm;
                    if (deletedItem is null)
                        return;


                    Items.Remove(deletedItem);
                    break;
            }
        }


    }
}
