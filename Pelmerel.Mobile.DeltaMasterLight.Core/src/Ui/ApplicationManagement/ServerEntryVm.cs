/*
 * Drives one server node of the application tree. Selecting the node collapses it if it is open.
 * Otherwise expanding first shows the locally stored applications with a busy indicator, then
 * replaces them with the server's applications and URL applications once both requests finish. The
 * entries live as children of the TreeItem passed in, and after each change the parent view
 * model's SynchronizeItems is called. A failed request leaves error text in Info, which drives
 * HasConnectionError and decides whether the local entries stay. Update counts come from a
 * separate service call and can also be adjusted one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ardalis.GuardClauses;

using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Browser;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Extensions;

using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement
{
    public class ServerEntryVm : MvxViewModel
    {
        /// <summary>
        /// Tree node of this server; its Children hold the entries and its Expanded flag is the
        /// backing state of Expanded.
        /// </summary>
        private readonly TreeItem _containerItem;
        private readonly IApplicationManagementService _ams;
        private readonly IServerManagementService _serverManagementService;
        private readonly IMvxMessenger _messenger;
        private readonly ApplicationManagementVm _applicationManagementVm;
        /// <summary>
        /// Set while RefreshUpdateIndicatorAsync runs, so overlapping calls return at once instead
        /// of querying twice.
        /// </summary>
        private bool _isRefreshingUpdateIndicators;
        private string _name;
        private string _info;
        private int _availableUpdatesCounter;

        public ServerEntryVm(
            Guid serverId,
            TreeItem containerItem,
            IApplicationManagementService ams,
            IServerManagementService serverManagementService,
            IMvxMessenger messenger,
            ApplicationManagementVm applicationManagementVm)
        {
            ServerId = serverId;
            _containerItem = Guard.Against.Null(containerItem, nameof(containerItem));
            _ams = Guard.Against.Null(ams, nameof(ams));
            _serverManagementService = Guard.Against.Null(serverManagementService, nameof(serverManagementService));
            _messenger = Guard.Against.Null(messenger, nameof(messenger));
            _applicationManagementVm = Guard.Against.Null(applicationManagementVm, nameof(applicationManagementVm));
            SelectCommand = new MvxCommand(ExecuteSelection);
        }

        public Guid ServerId { get; }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string Info
        {
            get { return _info; }
            set { SetProperty(ref _info, value); }
        }

        /// <summary>
        /// Any non-whitespace Info text counts as a connection error, so collapsing (which empties
        /// Info) clears it.
        /// </summary>
        public bool HasConnectionError => !string.IsNullOrWhiteSpace(Info);

        /// <summary>
        /// While true, Update only renames the node and does not collapse it, so a running
        /// expansion is not torn down midway.
        /// </summary>
        public bool IsServerRequestRunning { get; private set; }

        public Task ExpandTask { get; private set; }

        public bool Expanded
        {
            get { return _containerItem.Expanded; }
            private set
            {
                // Copies the node's state into a local so SetProperty can compare and notify, then
                // writes the result back to the node.
                bool expanded = _containerItem.Expanded;
                SetProperty(ref expanded, value);
                _containerItem.Expanded = expanded;
                // The interaction is raised on every assignment, even when the value did not
                // change.
                _expansionChangedInteraction.Raise(value);

                if (!value)
                {
                    Info = string.Empty;
                }
            }
        }

        public int AvailableUpdatesCounter
        {
            get { return _availableUpdatesCounter; }
            set
            {
                SetProperty(ref _availableUpdatesCounter, value);
                // HasUpdates is derived from the counter, so its change has to be announced here
                // as well.
                RaisePropertyChanged(nameof(HasUpdates));
            }
        }

        public bool HasUpdates => AvailableUpdatesCounter > 0;

        private readonly MvxInteraction<bool> _expansionChangedInteraction = new();
        public IMvxInteraction<bool> ExpansionChangedInteraction => _expansionChangedInteraction;

        public IMvxCommand SelectCommand { get; }

        private void ExecuteSelection()
        {
            if (Expanded)
            {
                Collapse();
            }
            else
            {
                // The command does not await the expansion; the running task is kept in
                // ExpandTask.
                ExpandTask = ExpandAsync();
            }
        }

        private void Collapse()
        {
            // Children are removed before the flag changes, so a collapsed node never keeps stale
            // entries.
            _containerItem.Children.Clear();
            Expanded = false;

            _applicationManagementVm.SynchronizeItems();
        }

        private async Task ExpandAsync()
        {
            IsServerRequestRunning = true;
            Expanded = true;

            AddLocalApplicationsOfServer();
            await SynchronizeApplicationsOfServerAsync();

            IsServerRequestRunning = false;
        }

        /// <summary>
        /// Gives immediate feedback from local data: entries sorted by DisplayOrder, then Name,
        /// followed by a busy indicator that stays until the server answers.
        /// </summary>
        private void AddLocalApplicationsOfServer()
        {
            IEnumerable<Application> offlineDataApps = _ams.GetLocalApplicationsOfServer(ServerId);
            _containerItem.Children.Clear();

            List<TreeItem> items = new List<TreeItem>();
            items.AddRange(CreateItems(offlineDataApps));

            items.Where(item => item.ModelObject is ApplicationEntryVm)
                .OrderBy(item => ((ApplicationEntryVm)item.ModelObject).DisplayOrder)
                .ThenBy(item => ((ApplicationEntryVm)item.ModelObject).Name)
                .ToList()
                .Apply(_containerItem.Add);

            var item = new TreeItem(_containerItem.OwnerTree)
            {
                ModelObject = new ActivityIndicatorVm { IsBusy = true }
            };

            _containerItem.Add(item);

            _applicationManagementVm.SynchronizeItems();
        }

        private async Task SynchronizeApplicationsOfServerAsync()
        {
            (RequestResult result1, IEnumerable<Application> offlineDataApps) = await _ams.GetApplicationsOfServerAsync(ServerId);
            // A LoginExpired answer triggers exactly one login; only if that login returns Ok is
            // the request repeated. The URL request is not retried.
            if (result1 == RequestResult.LoginExpired && await TriggerLogin() == RequestResult.Ok)
            {
                (result1, offlineDataApps) = await _ams.GetApplicationsOfServerAsync(ServerId);
            }

            (RequestResult result2, IEnumerable<UrlApplication> urlApplications) = await _ams.GetUrlApplicationsAsync(ServerId);

            var finalResult = CombineResults(result1, result2);
            UpdateInfoAccordingToRequestResult(finalResult);

            List<TreeItem> items = new List<TreeItem>();
            items.AddRange(CreateItems(offlineDataApps));
            items.AddRange(CreateItems(urlApplications));

            // Both kinds of entries are merged into one order: groups by DisplayOrder ascending,
            // then by Name inside a group. Example: app "C" (order 1), URL "B" (order 1) and app
            // "A" (order 2) become B, C, A.
            List<TreeItem> mixedList = items
                .GroupBy(item => item.ModelObject switch { ApplicationEntryVm app => app.DisplayOrder, UrlApplicationEntryVm urlApp => urlApp.DisplayOrder, _ => throw new InvalidOperationException("List contains unknown item type.") })
                .OrderBy(app => app.Key)
                .SelectMany(grp => grp.OrderBy(item => item.ModelObject switch { ApplicationEntryVm app => app.Name, UrlApplicationEntryVm urlApp => urlApp.Name, _ => throw new InvalidOperationException("List contains unknown item type.") }))
                .ToList();

            // only clear loader tree items
            if (HasConnectionError)
            {
                // On error the local entries shown earlier stay and only the busy indicator is
                // removed; without an error the whole list is replaced by the server's result.
                _containerItem.Children.Where(item => item.ModelObject is ActivityIndicatorVm).ToArray()
                    .Apply(item => _containerItem.Children.Remove(item));
            }
            else
            {
                _containerItem.Children.Clear();
            }

            mixedList.Apply(_containerItem.Add);

            await RefreshUpdateIndicatorAsync();

            _applicationManagementVm.SynchronizeItems();
        }

        /// <summary>
        /// The first result takes precedence. A second result of ApiVersionIncompatible counts as
        /// success. Examples: (Ok, ApiVersionIncompatible) gives Ok, (Ok, LoginExpired) gives
        /// LoginExpired, and (LoginExpired, Ok) gives LoginExpired.
        /// </summary>
        private static RequestResult CombineResults(RequestResult result1, RequestResult result2)
        {
            if (result1 != RequestResult.Ok)
            {
                return result1;
            }

            if (result2 == RequestResult.Ok || result2 == RequestResult.ApiVersionIncompatible)
            {
                return result1;
            }

            return result2;
        }

        private void UpdateInfoAccordingToRequestResult(RequestResult result)
        {
            Info = result.GetDisplayTextForErroneousResult();
        }

        private IEnumerable<TreeItem> CreateItems(IEnumerable<Application> apps)
        {
            // Select is lazy, so new view models are built each time the sequence is enumerated;
            // callers enumerate it once via AddRange.
            return apps.Select(app =>
            {
                var appItem = new TreeItem(_containerItem.OwnerTree);
                var appVm = new ApplicationEntryVm(this, app, _messenger, _ams, _applicationManagementVm);
                appItem.ModelObject = appVm;
                return appItem;
            });
        }

        private IEnumerable<TreeItem> CreateItems(IEnumerable<UrlApplication> apps)
        {
            return apps.Select(app =>
            {
                var appItem = new TreeItem(_containerItem.OwnerTree);
                // The browser service is resolved from the MvvmCross container once per URL entry.
                var appVm = new UrlApplicationEntryVm(ServerId, app, _applicationManagementVm, Mvx.IoCProvider.Resolve<IBrowserService>());
                appItem.ModelObject = appVm;
                return appItem;
            });
        }

        /// <summary>
        /// The name is always taken over. Unless a request is running, the node is also collapsed,
        /// so the next expansion reloads its entries.
        /// </summary>
        public void Update(ServerSetting setting)
        {
            Name = setting.Name;
            if (IsServerRequestRunning)
            {
                return;
            }

            Collapse();
        }

        public async Task<bool> TrySelectApplicationAsync(ApplicationId id, bool isRefreshSelection)
        {
            // Expands and reloads even if the node is already open, so the lookup below works on
            // fresh server data.
            await ExpandAsync();
            // On a connection error the node is left expanded with its local entries, and the
            // method reports failure.
            if (HasConnectionError)
            {
                return false;
            }

            var app = GetApplications().FirstOrDefault(vm => vm.Id == id);
            if (app is null)
            {
                Collapse();
                return false;
            }

            if (await app.TrySelectApplicationAsync(false, isRefreshSelection))
            {
                return true;
            }

            Collapse();
            return false;
        }

        private IEnumerable<ApplicationEntryVm> GetApplications()
        {
            // Only application entries are returned; URL entries and the busy indicator are
            // skipped.
            return _containerItem.Children.Select(i => i.ModelObject).OfType<ApplicationEntryVm>();
        }

        public async Task RefreshUpdateIndicatorAsync()
        {
            if (_isRefreshingUpdateIndicators)
            {
                return;
            }

            _isRefreshingUpdateIndicators = true;

            Guid[] updatableApps = (await _ams.GetUpdatableApplicationsOfServerAsync(ServerId)).ToArray();
            // The counter is the number of updatable application ids the service reports. Each
            // entry then receives the full id array to set its own indicator.
            AvailableUpdatesCounter = updatableApps.Length;
            foreach (ApplicationEntryVm app in GetApplications())
            {
                app.RefreshUpdateIndicator(updatableApps);
            }

            _isRefreshingUpdateIndicators = false;
        }

        /// <summary>
        /// Counter changes go through the property setter, so HasUpdates is re-announced each time.
        /// </summary>
        public void DecreaseUpdateCounter()
        {
            AvailableUpdatesCounter -= 1;
        }

        public void IncreaseUpdateCounter()
        {
            AvailableUpdatesCounter += 1;
        }

        private async Task<RequestResult> TriggerLogin()
        {
            // Logs in again with the stored setting of this server.
            ServerSetting setting = _serverManagementService.GetServerSetting(ServerId);
            return await _serverManagementService.LoginAsync(setting);
        }
    }
}
