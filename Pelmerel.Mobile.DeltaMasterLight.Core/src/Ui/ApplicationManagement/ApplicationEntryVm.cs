using Acr.UserDialogs;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Extensions;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement;

/// <summary>
/// One application of a server in the application list; it loads the app into the dashboard and
/// tracks offline data and pending updates.
/// </summary>
public class ApplicationEntryVm : MvxViewModel
{
    /// <summary>
    /// Tells the view when a load starts (true) and when it ends (false).
    /// </summary>
    private readonly MvxInteraction<bool> _busyChangedInteraction = new();

    private readonly ServerEntryVm _server;
    private readonly IUserDialogs _userDialogs;
    private readonly IMvxMessenger _messenger;
    private readonly IApplicationManagementService _ams;
    private readonly ApplicationManagementVm _applicationManagementVm;

    private string _name;
    private DateTime _lastUpdateUtc;
    private bool _isOfflineAvailable;
    private bool _isObsolete;
    private bool _isUpdateAvailable;

    public ApplicationEntryVm(ServerEntryVm server, Application application, IMvxMessenger messenger,
        IApplicationManagementService ams, ApplicationManagementVm applicationManagementVm)
    {
        _server = server ?? throw new ArgumentNullException(nameof(server));
        if (application == null) throw new ArgumentNullException(nameof(application));
        _messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
        _ams = ams ?? throw new ArgumentNullException(nameof(ams));
        _applicationManagementVm = applicationManagementVm ?? throw new ArgumentNullException(nameof(applicationManagementVm));

        SelectCommand = new MvxAsyncCommand(ExecuteSelectionAsync);
        DeleteOfflineDataCommand = new MvxAsyncCommand(ExecuteDeleteOfflineDataAsync);

        _userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();

        // Combines server and application ids, so the same app id on two servers gives two
        // different entries.
        Id = new ApplicationId(server.ServerId, application.ApplicationId);
        Name = application.Name;
        IsOfflineAvailable = application.IsOfflineAvailable;
        IsObsolete = application.IsObsolete;
        LastUpdateUtc = application.LastUpdateUtc;

        DisplayOrder = application.DisplayOrder;
    }

    public ApplicationId Id { get; }

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public DateTime LastUpdateUtc
    {
        get => _lastUpdateUtc;
        set
        {
            if (value == _lastUpdateUtc)
                return;

            _lastUpdateUtc = value;
            // LastUpdateInfo is derived from this value, so the text binding has to be refreshed
            // too.
            RaisePropertyChanged(() => LastUpdateInfo);
        }
    }

    /// <summary>
    /// Shown in local time, e.g. "&lt;ProvidedOn&gt; 3/4/2024 2:05 PM" in an en-US culture.
    /// </summary>
    public string LastUpdateInfo => $"{Strings.ProvidedOn} {_lastUpdateUtc.ToLocalTime().ToShortDateString()} {_lastUpdateUtc.ToLocalTime().ToShortTimeString()}";

    public bool IsOfflineAvailable
    {
        get => _isOfflineAvailable;
        set
        {
            SetProperty(ref _isOfflineAvailable, value);
            // The offline indicator depends on this flag, so it is refreshed on every set.
            RaisePropertyChanged(() => IsOfflineIndicatorVisible);
        }
    }

    // indicates whether offline data of the application is available on the device
    public bool IsOfflineIndicatorVisible => IsOfflineAvailable && !IsUpdateAvailable;

    /// <summary>
    /// Not bound directly; the UI sees it only through Info.
    /// </summary>
    private bool IsObsolete
    {
        get => _isObsolete;
        set
        {
            if (value == _isObsolete)
                return;

            _isObsolete = value;
            RaisePropertyChanged(() => Info);
        }
    }

    public bool IsUpdateAvailable
    {
        get => _isUpdateAvailable;
        set
        {
            SetProperty(ref _isUpdateAvailable, value);
            // A pending update hides the offline indicator, so it is refreshed with this flag.
            RaisePropertyChanged(() => IsOfflineIndicatorVisible);
        }
    }
    public string Info => IsObsolete ? Strings.Obsolete : string.Empty;

    /// <summary>
    /// Indicates whether this application is selected and therefor loaded in <see cref="DashboardView"/>.
    /// </summary>
    public bool IsSelected => _applicationManagementVm.SelectedApplicationId == Id;

    /// <summary>
    /// Command that selects this application and loads it in the <see cref="DashboardView"/>.
    /// </summary>
    public IMvxAsyncCommand SelectCommand { get; }

    /// <summary>
    /// Command that deletes the offline data that is stored for this application.
    /// </summary>
    public IMvxAsyncCommand DeleteOfflineDataCommand { get; }

    public IMvxInteraction<bool> BusyChangedInteraction => _busyChangedInteraction;

    public string DeleteText => Strings.Delete;

    /// <summary>
    /// Defines the order the applications should be displayed on the UI.
    /// </summary>
    public int DisplayOrder { get; }

    private async Task ExecuteSelectionAsync()
    {
        await TrySelectApplicationAsync(true, false);
    }

    /// <summary>
    /// Returns false only when nothing could be loaded; a fallback to a stored offline copy still
    /// counts as success.
    /// </summary>
    public async Task<bool> TrySelectApplicationAsync(bool showDialogOnError, bool isRefreshSelection)
    {
        // Busy is always switched back off before any dialog is shown.
        _busyChangedInteraction.Raise(true);

        OfflineApplicationResult offlineApplication;

        // Uses the stored copy without asking the server while the server is being refreshed
        // (unless this call is itself the refresh) or when the server cannot be reached and a copy
        // exists.
        if ((_server.IsServerRequestRunning && !isRefreshSelection) || (_server.HasConnectionError && IsOfflineAvailable))
            offlineApplication = _ams.GetLocalOfflineApplication(Id.ServerId, Id.AppId); // server being refreshed
        else
            offlineApplication = await _ams.GetOfflineApplicationAsync(Id.ServerId, Id.AppId);

        _busyChangedInteraction.Raise(false);

        // map successfully loaded
        if (offlineApplication.Result == RequestResult.Ok)
        {
            // A successful load leaves an offline copy on the device.
            IsOfflineAvailable = true;
            // Path is taken as set whenever the result is Ok.
            LoadInDashboard(Name, offlineApplication.Path!, offlineApplication.IsUpdated, showDialogOnError);
            // The newest version is now loaded, so the pending update no longer applies.
            RemoveUpdateIndicator();
        }
        else
        {
            // map could not be loaded and there is does not exist a local version
            if (offlineApplication.Path == null)
            {
                // The error dialog is shown only for user-driven selections; refreshes fail
                // without a prompt.
                if (showDialogOnError)
                    await _userDialogs.AlertAsync(Strings.AppDownloadError, offlineApplication.Result.GetDisplayTextForErroneousResult(), Strings.Ok);

                return false;
            }

            // map could not be loaded - use the last local version instead
            LoadInDashboard(Name, offlineApplication.Path, offlineApplication.IsUpdated, showDialogOnError);
        }

        return true;
    }

    /// <summary>
    /// Loads the provided model file (path) in the <see cref="DashboardView"/>.
    /// </summary>
    /// <param name="name">The displayed name of the app to load.</param>
    /// <param name="path">The path to the app's model file. It is either online or offline.</param>
    /// <param name="isUpdated">Is used to determine whether changes were applied to the app
    /// in the backend and if they shall be shown in the UI. This param is only used when an app is loaded that has been
    /// already selected and thus loaded previously. In this case, if the app was updated in the backend it must be
    /// reloaded.</param>
    /// <param name="hideMenu">Indicates whether or not the app menu shall be hidden after loading the app in the 
    /// <see cref="DashboardView"/>.</param>
    private void LoadInDashboard(string name, string path, bool isUpdated, bool hideMenu)
    {
        // An app that is already loaded and unchanged is not loaded again; only the menu is
        // hidden.
        if (IsSelected && !isUpdated)
        {
            // selected app can simply be loaded by flipping to the dashboard view

            if (hideMenu)
                _applicationManagementVm.Hidden = true;

            return;
        }

        // load app in dashboard
        _messenger.Publish(new LoadModelMessage(this, path));

        if (hideMenu)
            _applicationManagementVm.Hidden = true;

        // Records this app as the loaded one so the list selection follows.
        _applicationManagementVm.UpdateSelectedApplication(Id, true);
    }

    /// <summary>
    /// Guarded so the server's update counter goes down once per indicator and never twice.
    /// </summary>
    private void RemoveUpdateIndicator()
    {
        if (!IsUpdateAvailable)
            return;

        IsUpdateAvailable = false;
        _server.DecreaseUpdateCounter();
    }

    /// <summary>
    /// Deleting data of the loaded app needs confirmation and unloads it first; other apps are
    /// deleted without asking.
    /// </summary>
    private async Task ExecuteDeleteOfflineDataAsync()
    {
        if (IsSelected)
        {
            if (!await _userDialogs.ConfirmAsync(
                    Strings.DeleteApplicationQuestion, Strings.AppName, Strings.Ok,
                    Strings.Cancel))
                return;

            // Clears the selection so no entry is marked as loaded once its data is gone.
            _applicationManagementVm.UpdateSelectedApplication(null, true);
        }

        _ams.DeleteApplicationOfflineData(Id.ServerId, Id.AppId);
        IsOfflineAvailable = false;

        // An obsolete app, or one whose server cannot be reached, gets no update indicator after
        // its data is deleted.
        if (IsObsolete || _server.HasConnectionError) return;

        // With its data gone the app has to be downloaded again, so it is marked as updatable.
        AddUpdateIndicator();
    }

    /// <summary>
    /// Guarded so the server's update counter goes up once per indicator.
    /// </summary>
    private void AddUpdateIndicator()
    {
        if (IsUpdateAvailable)
            return;

        IsUpdateAvailable = true;
        _server.IncreaseUpdateCounter();
    }

    /// <summary>
    /// (De-)Selects this app on the UI depending on whether it is currently loaded in the <see cref="DashboardView"/>.
    /// </summary>
    public void UpdateSelection()
    {
        RaisePropertyChanged(() => IsSelected);
    }

    /// <summary>
    /// Sets the flag directly, without changing the server's update counter.
    /// </summary>
    public void RefreshUpdateIndicator(IEnumerable<Guid> updatableApps)
    {
        IsUpdateAvailable = updatableApps.Contains(Id.AppId);
    }
}
