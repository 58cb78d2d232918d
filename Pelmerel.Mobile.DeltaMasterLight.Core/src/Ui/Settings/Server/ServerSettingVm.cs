/*
 * Backs the editor for one server connection. It shows settings rows filled from the stored
 * setting, or left empty for a new server when the id is Guid.Empty, and lets the user save,
 * delete, test, log in or log out. Each host edit restarts a one-shot 500 ms timer; when it fires,
 * the server is asked for its auth type. The answer decides which credential rows are shown:
 * username and password for Basic; tenant, system, login info and a login button for
 * IdentityServer; none when the type is unknown. Initialize reads the login state after Prepare
 * has built the rows, and while logged in the host, tenant and system fields are locked.
 */
using Ardalis.GuardClauses;
using Acr.UserDialogs;
using Pelmerel.Mobile.Commons.Core.Net;
using ITimer = Pelmerel.Mobile.Commons.Core.Net.ITimer;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Extensions;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Server
{
    public partial class ServerSettingVm : MvxViewModel<Guid>
    {
        /// <summary>
        /// Debounce delay: the auth type is queried only after the host text has stayed unchanged
        /// for this long.
        /// </summary>
        private const double AuthModeQueryDelayInMilliseconds = 500;

        private readonly IMvxNavigationService _navigationService;
        private readonly IServerManagementService _serverManagementService;
        private readonly IUserDialogs _dialogService;
        private readonly ITimer _timer;
        private readonly IMvxMainThreadAsyncDispatcher _mainThreadDispatcher;

        /// <summary>
        /// Null for a new server. After a successful login or logout it is replaced by the setting
        /// used, so later login-state reads and the title use that setting.
        /// </summary>
        private ServerSetting? _originalSetting;

        private TextFieldItemVm _nameItem;
        private TextFieldItemVm _hostItem;
        private TextFieldItemVm _usernameItem;
        private TextFieldItemVm _passwordItem;
        private SelectableLabelItemVm _deleteItem;
        private SelectableLabelItemVm _testSettingItem;
        private TextFieldItemVm _tenantItem;
        private TextFieldItemVm _systemItem;
        private TextItemVm _loginInfoItem;
        private SelectableLabelItemVm _changeLoginStateItem;
        /// <summary>
        /// Set only by UpdateLoginState. It decides whether the login button logs out or logs in.
        /// </summary>
        private bool _isLoggedIn;
        private OidcData? _oidcData;

        /// <summary>
        /// Null until a valid host has been checked, and null hides every credential row.
        /// </summary>
        private ServerAuthType? _serverAuthType;
        private ObservableCollection<SettingsItemVm> _items;

        private bool _isBusy;

        public string Title => _originalSetting?.Name ?? Strings.NewServer;

        public IMvxAsyncCommand CloseCommand { get; }

        public IMvxAsyncCommand SaveCommand { get; }

        public ObservableCollection<SettingsItemVm> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => SetProperty(ref _isBusy, value);
        }

        public ServerSettingVm(IMvxNavigationService navigationService,
            IServerManagementService serverManagementService,
            IUserDialogs dialogService,
            ITimer timer,
            IMvxMainThreadAsyncDispatcher mainThreadDispatcher)
        {
            _navigationService = Guard.Against.Null(navigationService, nameof(navigationService));
            _serverManagementService = Guard.Against.Null(serverManagementService, nameof(serverManagementService));
            _dialogService = Guard.Against.Null(dialogService, nameof(dialogService));

            _timer = Guard.Against.Null(timer, nameof(timer));
            // With AutoReset false the timer fires only once per start, so a burst of host edits
            // leads to a single auth query after the delay.
            _timer.Enabled = false;
            _timer.AutoReset = false;
            _timer.Interval = AuthModeQueryDelayInMilliseconds;

            _mainThreadDispatcher = Guard.Against.Null(mainThreadDispatcher, nameof(mainThreadDispatcher));

            CloseCommand = new MvxAsyncCommand(CancelAndClose);
            // Save's enabled state is re-evaluated through UpdateSaveEnabled whenever the host
            // text or the auth type changes.
            SaveCommand = new MvxAsyncCommand(SaveAndClose, CanSave);
        }

        public override void Prepare(Guid settingId)
        {
            // Guid.Empty marks a new server: there is no original setting, the delete row is left
            // out, and the title falls back to NewServer.
            _originalSetting = settingId == Guid.Empty ? null : _serverManagementService.GetServerSetting(settingId);
            // Auth type and OIDC data start from the stored setting, so an existing server shows
            // its credential rows at once without waiting for the timer.
            _oidcData = _originalSetting?.OidcData;
            _serverAuthType = _originalSetting?.ServerAuthType;

            CreateItems();
        }

        public override async Task Initialize()
        {
            await UpdateLoginState(_originalSetting);
        }

        private async Task CancelAndClose()
        {
            await _navigationService.Close(this);
        }

        private async Task SaveAndClose()
        {
            var setting = MapValuesToServerSetting();

            _serverManagementService.CreateOrUpdateServerSetting(setting);

            await _navigationService.Close(this);
        }

        /// <summary>
        /// Only existing servers get the delete row, and this check also makes the handler do
        /// nothing for a new one.
        /// </summary>
        private async Task DeleteAndClose(SelectableLabelItemVm vm)
        {
            if (_originalSetting == null)
            {
                return;
            }

            _serverManagementService.DeleteServerSetting(_originalSetting.Id);

            await _navigationService.Close(this);
        }

        /// <summary>
        /// ServerAuthType is read through the null-forgiving Value, which throws
        /// InvalidOperationException while the auth type is still unknown.
        /// </summary>
        private ServerSetting MapValuesToServerSetting()
        {
            return new ServerSetting
            {
                Id = _originalSetting?.Id ?? Guid.Empty,
                Name = _nameItem.Text,
                Host = _hostItem.Text,
                Username = _usernameItem.Text,
                Password = _passwordItem.Text,
                ServerAuthType = _serverAuthType!.Value,
                Tenant = _tenantItem.Text,
                System = _systemItem.Text,
                OidcData = _oidcData
            };
        }

        private void CreateItems()
        {
            _nameItem = new TextFieldItemVm(
                Strings.Name,
                false,
                false,
                _originalSetting?.Name ?? "");

            _hostItem = new TextFieldItemVm(Strings.Server,
                false,
                true,
                _originalSetting?.Host ?? "");

            _usernameItem = new TextFieldItemVm(Strings.Username,
                false,
                false,
                _originalSetting?.Username ?? "");

            _passwordItem = new TextFieldItemVm(Strings.Password,
                true,
                false,
                _originalSetting?.Password ?? "");

            _deleteItem = new SelectableLabelItemVm(Strings.Delete,
                false,
                DeleteAndClose);

            _testSettingItem = new SelectableLabelItemVm(Strings.TestConnection,
                false,
                async vm => await TestConnectionAsync(),
                CanTestConnection);

            _tenantItem = new TextFieldItemVm(Strings.Tenant,
                false,
                true,
                _originalSetting?.Tenant ?? string.Empty);

            _systemItem = new TextFieldItemVm(Strings.SystemText,
                false,
                true,
                _originalSetting?.System ?? string.Empty);

            _loginInfoItem = new TextItemVm(string.Empty);

            // The title starts empty; UpdateLoginState sets it to Login or Logout.
            _changeLoginStateItem = new SelectableLabelItemVm(string.Empty, 
                false,
                async vm => await ChangeLoginState(),
                vm => CanChangeLoginState());

            // The handlers attached here are the ones ViewDestroy detaches when the view finishes.
            RegisterEvents();

            // The initial list is name, host, the delete row only when editing, a spacer, and the
            // test row. UpdateCredentialsVisibility later inserts the credential rows directly
            // after host.
            Items = new ObservableCollection<SettingsItemVm>
            {
                _nameItem,
                _hostItem,
            };

            if (_originalSetting != null)
            {
                Items.Add(_deleteItem);
            }

            Items.Add(new SpacingItemVm());
            Items.Add(_testSettingItem);

            // With a stored auth type this inserts the matching rows right away. With a null type
            // it only calls Remove, which leaves the list as it is when those rows are absent.
            UpdateCredentialsVisibility();
            UpdateTestConnectionEnabled();
            UpdateChangeLoginStateEnabled();
        }

        /// <summary>
        /// Register events to check if server supports identity server after the url was entered
        /// or trigger update of enabled state
        /// </summary>
        private void RegisterEvents()
        {
            // delayed check of server auth type via timer, see CheckServerAuthType()
            _timer.Elapsed += CheckServerAuthType;

            // trigger (re)start of ms timer when text has changed
            _hostItem.PropertyChanged += HostItemPropertyChanged;

            // update login state enabled when specific settings have changed
            _tenantItem.PropertyChanged += IdsSettingsPropertyChanged;
            _systemItem.PropertyChanged += IdsSettingsPropertyChanged;
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // When the view is finishing, every handler attached in RegisterEvents is detached, so a
            // pending timer tick or a field change cannot reach a view model that is closing. A view
            // that is only recreated keeps this view model and its handlers.
            if (viewFinishing)
            {
                _timer.Elapsed -= CheckServerAuthType;
                _hostItem.PropertyChanged -= HostItemPropertyChanged;

                _tenantItem.PropertyChanged -= IdsSettingsPropertyChanged;
                _systemItem.PropertyChanged -= IdsSettingsPropertyChanged;
            }

            base.ViewDestroy(viewFinishing);
        }

        private void HostItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Text changes count, so other property changes such as IsEnabled neither restart
            // the timer nor refresh command states.
            if (e.PropertyName == "Text")
            {
                UpdateSaveEnabled();
                UpdateTestConnectionEnabled();
                UpdateChangeLoginStateEnabled();
                TriggerServerAuthTimer();
            }
        }

        /// <summary>
        /// (Re)start timer to delay next call to CheckServerAuthType()
        /// so we don't launch a heavy webrequest for every entered character
        /// </summary>
        private void TriggerServerAuthTimer()
        {
            // sometimes when the timer is started and it is already
            // enabled it may be stopped with a short delay after Stop() has been called even if Stop() was called after Start()
            // so we have to call Stop() beforehand
            _timer.Stop();
            _timer.Start();
        }

        private async void CheckServerAuthType(object sender, ElapsedEventArgs args)
        {
            // An invalid host clears the auth type so every credential row is removed. The list
            // change is dispatched to the main thread because this handler is invoked from the
            // timer.
            if (!_hostItem.Text.IsValidHost())
            {
                _serverAuthType = null;
                await _mainThreadDispatcher.ExecuteOnMainThreadAsync(UpdateCredentialsVisibility);
                return;
            }

            // IsBusy covers the network query, and the finally block clears it even if the query
            // throws.
            IsBusy = true;
            try
            {
                _serverAuthType = await _serverManagementService.GetServerAuthTypeAsync(new ServerSetting { Host = _hostItem.Text });
                await _mainThreadDispatcher.ExecuteOnMainThreadAsync(UpdateCredentialsVisibility);

                UpdateSaveEnabled();
                UpdateTestConnectionEnabled();
                UpdateChangeLoginStateEnabled();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void IdsSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Text")
            {
                UpdateChangeLoginStateEnabled();
            }
        }

        private void UpdateSaveEnabled()
        {
            SaveCommand.RaiseCanExecuteChanged();
        }

        private void UpdateTestConnectionEnabled()
        {
            _testSettingItem.SelectCommand.RaiseCanExecuteChanged();
        }

        private void UpdateChangeLoginStateEnabled()
        {
            _changeLoginStateItem.SelectCommand.RaiseCanExecuteChanged();
        }

        private void UpdateCredentialsVisibility()
        {
            int insertPosition;

            // Every Insert uses the same index just after host, so rows are inserted in reverse of
            // their final order. With host at index 1, Basic inserts password and then username,
            // giving username at 2 and password at 3. IdentityServer gives tenant 2, system 3,
            // login info 4 and the button 5.
            switch (_serverAuthType)
            {
                case null:

                    Items.Remove(_usernameItem);
                    Items.Remove(_passwordItem);
                    Items.Remove(_tenantItem);
                    Items.Remove(_systemItem);
                    Items.Remove(_loginInfoItem);
                    Items.Remove(_changeLoginStateItem);
                    break;

                default:

                    insertPosition = Items.IndexOf(_hostItem);
                    insertPosition++;
                    switch (_serverAuthType)
                    {
                        // The when guards make repeated calls with the same type change nothing:
                        // rows are added or removed only when they are not already in that state.
                        case ServerAuthType.Basic when !Items.Contains(_usernameItem):

                            Items.Insert(insertPosition, _passwordItem);
                            Items.Insert(insertPosition, _usernameItem);
                            break;

                        case ServerAuthType.IdentityServer when Items.Contains(_usernameItem):

                            Items.Remove(_usernameItem);
                            Items.Remove(_passwordItem);
                            break;
                    }

                    // When switching from Basic, username and password have already been removed
                    // above, so the tenant group lands directly after host.
                    if (_serverAuthType == ServerAuthType.IdentityServer && !Items.Contains(_tenantItem))
                    {
                        Items.Insert(insertPosition, _changeLoginStateItem);
                        Items.Insert(insertPosition, _loginInfoItem);
                        Items.Insert(insertPosition, _systemItem);
                        Items.Insert(insertPosition, _tenantItem);
                    }
                    else if (_serverAuthType == ServerAuthType.Basic && Items.Contains(_tenantItem))
                    {
                        Items.Remove(_tenantItem);
                        Items.Remove(_systemItem);
                        Items.Remove(_loginInfoItem);
                        Items.Remove(_changeLoginStateItem);
                    }

                    break;
            }
        }

        private async Task ChangeLoginState()
        {
            IsBusy = true;

            var serverSetting = MapValuesToServerSetting();

            RequestResult requestResult;
            try
            {
                // Whether this logs in or out depends on the state last read by UpdateLoginState.
                if (_isLoggedIn)
                {
                    requestResult = await _serverManagementService.LogoutAsync(serverSetting);
                }
                else
                {
                    requestResult = await _serverManagementService.LoginAsync(serverSetting);
                }
            }
            finally
            {
                IsBusy = false;
            }

            // On success the mapped setting becomes the original setting and its OidcData is kept.
            // The login state is then read again, which also locks or unlocks the fields. A
            // canceled request shows nothing, and any other result shows its localized error text.
            if (requestResult == RequestResult.Ok)
            {
                _oidcData = serverSetting.OidcData;
                _originalSetting = serverSetting;

                await UpdateLoginState(serverSetting);
            }
            else if (requestResult != RequestResult.Canceled)
            {
                var text = requestResult.GetDisplayTextForErroneousResult();
                _dialogService.Alert(text, Strings.AppName, Strings.Ok);
            }
        }

        /// <summary>
        /// Enabled only with a valid host, a known auth type, and non-blank tenant and system; for
        /// example, a tenant of only spaces disables it.
        /// </summary>
        private bool CanChangeLoginState()
        {
            return _hostItem.Text.IsValidHost()
                && _serverAuthType != null
                && !string.IsNullOrWhiteSpace(_tenantItem.Text)
                && !string.IsNullOrWhiteSpace(_systemItem.Text)
            ;
        }

        private async Task TestConnectionAsync()
        {
            try
            {
                IsBusy = true;

                var result = await _serverManagementService.TestServerSettingAsync(MapValuesToServerSetting());

                // Ok shows a fixed success text. Any other result has its error text formatted
                // into the failure message.
                var text = result == RequestResult.Ok
                    ? Strings.ConnectionTestOK
                    : string.Format(Strings.ConnectionTestNotOK, result.GetDisplayTextForErroneousResult());

                _dialogService.Alert(text, Strings.AppName, Strings.Ok);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task UpdateLoginState(ServerSetting? setting)
        {
            IsBusy = true;
            try
            {
                // With no setting (a new server) no service call is made and the state counts as
                // logged out. A null user info is treated the same way.
                var userInfo = setting != null ? await _serverManagementService.GetUserInfoAsync(setting) : null;
                if (userInfo == null)
                {
                    _isLoggedIn = false;
                    _loginInfoItem.Text = Strings.Loggedout;
                    _changeLoginStateItem.Title = Strings.Login;
                }
                else
                {
                    _isLoggedIn = true;
                    _loginInfoItem.Text = string.Format(
                        Strings.LoggedinAs,
                        userInfo.Name);

                    _changeLoginStateItem.Title = Strings.Logout;
                }

                // While logged in, host, tenant and system are read-only, so the session stays
                // tied to the values it was opened with.
                ChangeEditableState(!_isLoggedIn);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Name, username and password are not touched here and stay editable.
        /// </summary>
        private void ChangeEditableState(bool isEnabled)
        {
            _hostItem.IsEnabled = isEnabled;
            _tenantItem.IsEnabled = isEnabled;
            _systemItem.IsEnabled = isEnabled;
        }
    }
}
