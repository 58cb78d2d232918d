/*
 * Drives a tree of application sources, with one local-applications entry followed by one entry
 * per server setting, and flattens its visible items into the bindable Items collection. The
 * constructor builds the tree from the server management service and subscribes to its change
 * event; ViewDestroy removes that subscription. Each create, update or delete event reshapes the
 * tree, and SynchronizeItems then reconciles Items with the tree. ProcessAsync runs the startup
 * work in a fixed order: a pending local import ends processing, otherwise a link is dispatched,
 * pending settings are imported, update indicators are refreshed, and a promotion application is
 * selected once.
 */
using Acr.UserDialogs;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.Commons.Core.Security;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.ServerSettingImport;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.UniversalLinks;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Common.Dialogs;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Common.Dialogs.Password;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement
{
	public class ApplicationManagementVm : MvxViewModel
	{
		/// <summary>
		/// Tried during local import after the stored passwords and before a final attempt with a
		/// null password.
		/// </summary>
		private const string DefaultArchivePassword = "<archive-password>";

		/// <summary>
		/// The tree holds every entry; Items mirrors only its visible items, in the same order.
		/// </summary>
		private readonly Tree _tree = new Tree();

		private readonly IUserDialogs _userDialogs;
		private readonly IApplicationManagementService _applicationManagementService;
		private readonly IServerManagementService _serverManagementService;
		private readonly IDialogService _dialogService;
		private readonly IImportPasswordService _importPasswordService;
		private readonly IUniversalLinkDispatcher _linkDispatcher;
		private readonly IServerSettingImporter _serverSettingImporter;
		private readonly IMvxMessenger _messenger;
		private readonly IKeyStore _keyStore;
		private readonly TimeProvider _timeProvider;

		private ObservableCollection<TreeItem> _items = new ObservableCollection<TreeItem>();
		private TreeItem _localApplicationsItem;
		private LocalApplicationsEntryVm _localApplicationsVm;

		private bool _hidden = true;
		/// <summary>
		/// Key-store entry marking that promotion selection was attempted. Any stored value counts,
		/// including "False", so an unmatched attempt also blocks later ones.
		/// </summary>
		private const string PromotionApplicationLoadedKeyName = "PromotionApplicationLoaded";

		private static readonly Guid PromotionServerId = new Guid("3AA51EF4-DFBF-4CE0-A286-DADBF6F385DF");
		private static readonly Guid GermanPromotionApplicationId = new Guid("B83bAA8A-372F-4F79-B1AE-A4F8E74905F7");

		private static readonly Guid EnglishPromotionApplicationId = new Guid("A5B6C810-DE0E-4EF0-97AA-27BBA5598594");

		/// <summary>
		/// Raised by UpdateSelectedApplication when the selection is cleared to null, unless the
		/// caller suppresses it.
		/// </summary>
		public event EventHandler RemovingSelectedApplication;

		/// <summary>
		/// Set from outside and handed to every BusyIndicatorScope that ProcessAsync creates.
		/// </summary>
		public Action<bool> SetBusyIndicator { get; set; }

		public ObservableCollection<TreeItem> Items
		{
			get => _items;
			private set => SetProperty(ref _items, value);
		}

		public bool Hidden
		{
			get => _hidden;
			set => SetProperty(ref _hidden, value);
		}

		public ApplicationId SelectedApplicationId { get; private set; }

		public ApplicationManagementVm(IApplicationManagementService applicationManagementService,
			IServerManagementService serverManagementService,
			IDialogService dialogService,
			IImportPasswordService importPasswordService,
			IUniversalLinkDispatcher linkDispatcher,
			IServerSettingImporter serverSettingImporter,
			IMvxMessenger messenger,
			IKeyStore keyStore,
			TimeProvider timeProvider)
		{
			_applicationManagementService = Guard.Against.Null(applicationManagementService);
			_serverManagementService = Guard.Against.Null(serverManagementService);
			_dialogService = Guard.Against.Null(dialogService);
			_importPasswordService = Guard.Against.Null(importPasswordService);
			_linkDispatcher = Guard.Against.Null(linkDispatcher);
			_serverSettingImporter = Guard.Against.Null(serverSettingImporter);
			_messenger = Guard.Against.Null(messenger);
			_keyStore = Guard.Against.Null(keyStore);

			// Resolved from the MvvmCross container rather than injected, so IUserDialogs must be
			// registered before this view model is constructed.
			_userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();

			_timeProvider = Guard.Against.Null(timeProvider);

			// The initial server list comes from GetServerSettings here; later changes arrive only
			// through the event subscribed below.
			InitializeItems();

			_serverManagementService.ServerSettingChanged += OnServerSettingChanged;
		}

		public override void ViewDestroy(bool viewFinishing = true)
		{
			// Without this, the service would keep a reference to this instance and keep reshaping
			// Items after the view is gone.
			_serverManagementService.ServerSettingChanged -= OnServerSettingChanged;

			base.ViewDestroy(viewFinishing);
		}

		private void InitializeItems()
		{
			// The local entry is added first, so it is the first child of the root.
			AddLocalApplicationsItem();
			AddServerItems(_serverManagementService.GetServerSettings());
			SynchronizeItems();
		}

		private void AddLocalApplicationsItem()
		{
			_localApplicationsItem = new TreeItem(_tree);
			_tree.Add(_localApplicationsItem);

			_localApplicationsVm = new LocalApplicationsEntryVm(this, _localApplicationsItem,
				_applicationManagementService, _dialogService, _messenger, _timeProvider);

			_localApplicationsItem.ModelObject = _localApplicationsVm;
		}

		private void AddServerItems(in System.Collections.Generic.IEnumerable<ServerSetting> servers)
		{
			// Each setting gets a TreeItem whose ModelObject is a ServerEntryVm named after the
			// setting. ToList forces the lazy Select before the items are added to the tree.
			servers.Select(s =>
			{
				var si = new TreeItem(_tree);

				var vm = new ServerEntryVm(s.Id, si, _applicationManagementService, _serverManagementService, _messenger, this)
				{
					Name = s.Name
				};

				si.ModelObject = vm;

				return si;
			}).ToList().Apply(si => _tree.Add(si));
		}

		/// <summary>
		/// Removes Items entries that are no longer visible, then inserts missing ones. The call
		/// returns after any insert or removal. Otherwise it performs at most one Move. Example:
		/// Items [A,B,C] and visible [A,C,B] give no adds or removes; index 1 differs, IndexOf(C)
		/// is 2, and Move(2,1) yields [A,C,B].
		/// </summary>
		public void SynchronizeItems()
		{
			_tree.UpdateVisibleItems();

			var visibleItems = _tree.VisibleItems;

			var itemsToRemove = Items.Except(visibleItems).ToArray();

			if (itemsToRemove.Length > 0)
			{
				Items.Except(visibleItems).ToArray().Apply(i => Items.Remove(i));
			}

			var itemsToAdd = visibleItems.Except(Items).ToArray();

			if (itemsToAdd.Length > 0)
			{
				// Inserts wherever the positions disagree. Example: Items [A,C] and visible
				// [A,B,C]: at i=1, B differs from C, so B is inserted, giving [A,B,C]; at i=2 the
				// items match.
				for (int i = 0; i < visibleItems.Count; i++)
				{
					if (Items.Count <= i || !ReferenceEquals(visibleItems[i], Items[i]))
					{
						Items.Insert(i, visibleItems[i]);
					}
				}
			}

			if (itemsToAdd.Length > 0 || itemsToRemove.Length > 0)
			{
				//we can return right after item is added or removed;
				return;
			}

			//iterate all items to find item to move:
			for (int i = 0; i < visibleItems.Count; i++)
			{
				// When nothing was added or removed, both lists hold the same items, so indexing
				// Items[i] stays in range.
				if (!ReferenceEquals(visibleItems[i], Items[i]))
				{
					var itemToMove = Items.IndexOf(visibleItems[i]);
					Items.Move(itemToMove, i);
					return;
				}
			}
		}

		public void ToggleVisibility()
		{
			Hidden = !Hidden;
		}

		private void OnServerSettingChanged(object sender, ServerSettingChangedEventArgs e)
		{
			switch (e.Change)
			{
				case ServerSettingChange.Create:
					AddServerItem(e.ServerId);
					break;
				case ServerSettingChange.Update:
					UpdateServerItem(e.ServerId);
					break;
				case ServerSettingChange.Delete:
					DeleteServerItem(e.ServerId);
					break;
				default:
					// Any other change value throws inside the service's event raise.
					throw new InvalidEnumArgumentException(nameof(e.Change));
			}
		}

		private void AddServerItem(Guid serverId)
		{
			var serverSetting = _serverManagementService.GetServerSetting(serverId);

			// The fetched setting is passed on without a null check.
			AddServerItems(new[] { serverSetting });

			SynchronizeItems();
		}

		private void UpdateServerItem(Guid serverId)
		{
			// Only the root's children are searched. SingleOrDefault throws if two server entries
			// share the same id.
			var serverTreeItem = _tree.RootItem.Children.SingleOrDefault(i => i.ModelObject is ServerEntryVm vm
							&& vm.ServerId == serverId);

			// An unknown server id is ignored. No SynchronizeItems call follows, because the set
			// of tree items does not change.
			if (serverTreeItem?.ModelObject is not ServerEntryVm serverVm)
			{
				return;
			}

			var serverSetting = _serverManagementService.GetServerSetting(serverId);

			serverVm.Update(serverSetting);
		}

		private void DeleteServerItem(Guid serverId)
		{
			var serverTreeItem = _tree.RootItem.Children.SingleOrDefault(i => i.ModelObject is ServerEntryVm vm
				&& vm.ServerId == serverId);

			if (serverTreeItem == null)
			{
				return;
			}

			// After removal from the tree, SynchronizeItems drops the item from Items through its
			// Except step.
			_tree.RootItem.Children.Remove(serverTreeItem);

			SynchronizeItems();
		}

		/// <summary>
		/// Stores the id, then asks each local and server application entry currently in Items to
		/// recompute its selection; entries not in Items are not updated. A null id raises
		/// RemovingSelectedApplication unless the flag is false.
		/// </summary>
		public void UpdateSelectedApplication(ApplicationId appId, bool raiseRemovingSelectedApplicationEventOnNoId = true)
		{
			SelectedApplicationId = appId;

			Items.Select(i => i.ModelObject).OfType<LocalApplicationEntryVm>().Apply(a => a.UpdateSelection());

			Items.Select(i => i.ModelObject).OfType<ApplicationEntryVm>().Apply(a => a.UpdateSelection());

			if (appId == null && raiseRemovingSelectedApplicationEventOnNoId)
			{
				RaiseRemovingSelectedApplicationEvent();
			}
		}

		private void RaiseRemovingSelectedApplicationEvent()
		{
			RemovingSelectedApplication?.Invoke(this, System.EventArgs.Empty);
		}

		public async Task ImportAndSelectLocalApplicationAsync()
		{
			var id = await ImportLocalApplicationAsync();

			if (id == null)
			{
				return;
			}

			_localApplicationsVm.SelectApplication(new ApplicationId((Guid)id));
		}

		/// <summary>
		/// Tries each stored password, then DefaultArchivePassword, then null. InvalidFile at any
		/// attempt shows an alert and stops. The first Ok result with an id is added and returned,
		/// and any other result moves on to the next candidate. Example: with stored [p1], p1
		/// returns InvalidPassword and the default returns Ok with an id, so the application is
		/// added without a prompt and nothing is remembered.
		/// </summary>
		private async Task<Guid?> ImportLocalApplicationAsync()
		{
			if (!_applicationManagementService.HasLocalApplicationToImport)
			{
				return null;
			}

			var passwords = _importPasswordService.GetPasswords();

			foreach (var password in passwords.Concat([DefaultArchivePassword, null]))
			{
				(ImportResult result, var id) = await _applicationManagementService.ImportLocalApplicationAsync(password);

				if (result == ImportResult.InvalidFile)
				{
					await _userDialogs.AlertAsync(Strings.CannotImportDataModel,
						Strings.AppName,
						Strings.Ok);

					return null;
				}

				if (result == ImportResult.Ok && id.HasValue)
				{
					_localApplicationsVm.AddApplication(new ApplicationId((Guid)id));

					return id;
				}
			}

			PasswordDialogResult passwordResult;
			ImportResult localResult;
			Guid? localId;
			// Prompts repeatedly until an import returns Ok with an id. Cancelling discards the
			// pending import through ClearLocalApplicationImportQueue and returns null.
			do
			{
				passwordResult = await _dialogService
					.ShowPasswordDialogAsync(Strings.ApplicationImport, Strings.ApplicationProtected, true,
						Strings.RememberPassword);

				if (!passwordResult.IsOk)
				{
					_applicationManagementService.ClearLocalApplicationImportQueue();

					return null;
				}

				(localResult, localId) = await _applicationManagementService.ImportLocalApplicationAsync(passwordResult.Password);

				if (localResult == ImportResult.InvalidFile)
				{
					await _userDialogs.AlertAsync(Strings.CannotImportDataModel,
						Strings.AppName,
						Strings.Ok);

					return null;
				}
			}
			while (localResult != ImportResult.Ok || !localId.HasValue);

			_localApplicationsVm.AddApplication(new ApplicationId((Guid)localId));

			// The entered password is remembered only after it led to a successful import and the
			// checkbox was ticked.
			if (passwordResult.IsCheckboxChecked)
			{
				_importPasswordService.AddPassword(passwordResult.Password);
			}

			return localId;
		}

		public void DeleteSelectedLocalApplication()
		{
			// Does nothing when there is no selection or the service finds no local application
			// for the selected id.
			if (SelectedApplicationId == null
				|| _applicationManagementService.GetLocalApplication(SelectedApplicationId.AppId) == null)
			{
				return;
			}

			_localApplicationsVm.DeleteApplication(SelectedApplicationId);
		}

		public async Task ProcessAsync()
		{
			if (_applicationManagementService.HasLocalApplicationToImport)
			{
				// A pending local import ends processing, so links, settings and the promotion
				// application are left untouched in this call.
				using var _ = CreateBusyIndicatorScope();

				await ImportAndSelectLocalApplicationAsync();

				//Never import other things or select promotion application if app is opened due to local application import
				return;
			}

			// Link dispatch and settings import are independent; both can run in one call, each
			// inside its own busy scope.
			if (_linkDispatcher.HasLinkToDispatch)
			{
				using var _ = CreateBusyIndicatorScope();
				_linkDispatcher.DispatchLink();
			}

			if (_serverSettingImporter.HasSettingToImport)
			{
				using var _ = CreateBusyIndicatorScope();
				await ImportSettingsAsync();
			}

			// Runs after the imports so that servers added by them are included, and runs without
			// a busy scope.
			await RefreshServerApplicationsUpdateIndicatorsAsync();

			// Checked after links and imports, which may have set a selection and so suppress the
			// promotion application.
			if (CanSelectPromotionApplication())
			{
				using var _ = CreateBusyIndicatorScope();
				await SelectPromotionApplicationOnceAsync();
			}
		}

		private IDisposable CreateBusyIndicatorScope()
		{
			return new BusyIndicatorScope(SetBusyIndicator);
		}

		public async Task TryRefreshSelectedApplication()
		{
			if (!CanUpdateSelectedApplication())
			{
				return;
			}

			// Refreshes only server selections, with isRefreshSelection set to true.
			await TrySelectServerApplicationAsync(SelectedApplicationId, true);
		}

		/// <summary>
		/// Starts with a null password. InvalidPassword prompts for a password and retries with it;
		/// every other known result shows at most one alert and ends the loop. Ok with no ids, or
		/// only Guid.Empty ids, reports that nothing was imported. Exactly one id triggers a login
		/// when its setting is found. Example: two valid ids show the success alert without a
		/// login.
		/// </summary>
		private async Task ImportSettingsAsync()
		{
			string password = null;
			while (true)
			{
				(ImportResult result, var settingsIds) = await _serverSettingImporter.ImportSettingAsync(password);

				switch (result)
				{
					case ImportResult.Ok:
						if (settingsIds.Count == 0 || settingsIds.All(id => id == Guid.Empty))
						{
							await _userDialogs.AlertAsync(Strings.NoSettingsImported,
								Strings.AppName, Strings.Ok);
						}
						else
						{
							await _userDialogs.AlertAsync(Strings.SettingsImportSuccessful,
								Strings.AppName, Strings.Ok);

							if (settingsIds.Count == 1)
							{
								//Automatic login after successful import
								var setting = _serverManagementService.GetServerSetting(settingsIds[0]);
								if (setting != null)
								{
									await _serverManagementService.LoginAsync(setting);
								}
							}
						}
						return;
					case ImportResult.InvalidFile:
						await _userDialogs.AlertAsync(Strings.SettingsFileInvalid,
							Strings.AppName, Strings.Ok);
						return;
					case ImportResult.NotDownloadable:
						await _userDialogs.AlertAsync(Strings.SettingsNotDownloadable,
							Strings.AppName, Strings.Ok);
						return;
					case ImportResult.NothingToImport:
						return;
					case ImportResult.InvalidPassword:
						var passwordResult = await _dialogService
							.ShowPasswordDialogAsync(Strings.SettingsImport, Strings.SettingsProtected, false, null);

						if (!passwordResult.IsOk)
						{
							_serverSettingImporter.ClearImportQueue();
							return;
						}

						password = passwordResult.Password;

						break;
					default:
						throw new InvalidEnumArgumentException(nameof(result), (int)result, typeof(ImportResult));
				}
			}
		}

		private bool CanSelectPromotionApplication()
		{
			// An existing selection always takes precedence over the promotion application.
			if (SelectedApplicationId != null)
			{
				return false;
			}

			string value = _keyStore.GetValue(PromotionApplicationLoadedKeyName);
			return value == null;
		}

		private async Task SelectPromotionApplicationOnceAsync()
		{
			// A "de" culture, compared case-insensitively, picks the German promotion id; every
			// other language picks the English one.
			string language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
			bool hadMatch = await TrySelectServerApplicationAsync(
				new ApplicationId(
					PromotionServerId,
					string.Equals(language, "de", StringComparison.InvariantCultureIgnoreCase)
						? GermanPromotionApplicationId
						: EnglishPromotionApplicationId)
					, false);

			// The outcome is stored even when no match was found, so selection is attempted only
			// once.
			_keyStore.AddKey(PromotionApplicationLoadedKeyName, hadMatch.ToString());
		}

		private async Task<bool> TrySelectServerApplicationAsync(ApplicationId id, bool isRefreshSelection)
		{
			// When no server entry has the id's server, the method returns false without calling
			// any entry.
			var serverVm = GetServerVms().FirstOrDefault(vm => vm.ServerId == id.ServerId);
			if (serverVm == null)
			{
				return false;
			}

			return await serverVm.TrySelectApplicationAsync(id, isRefreshSelection);
		}

		private System.Collections.Generic.IEnumerable<ServerEntryVm> GetServerVms()
		{
			// Only top-level entries are scanned, keeping those whose model is a ServerEntryVm.
			return _tree.RootItem.Children.Where(i => i.ModelObject is ServerEntryVm)
				.Select(i => i.ModelObject as ServerEntryVm);
		}

		private bool CanUpdateSelectedApplication()
		{
			// Local application selections are never refreshed.
			return SelectedApplicationId != null && SelectedApplicationId.IsServerApplication;
		}

		private async Task RefreshServerApplicationsUpdateIndicatorsAsync()
		{
			// Every server's indicator is refreshed concurrently; WhenAll waits for all of them
			// and faults if any refresh fails.
			await Task.WhenAll(GetServerVms().Select(vm => vm.RefreshUpdateIndicatorAsync()).ToArray());
		}
	}
}
