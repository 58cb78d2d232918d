/*
 * View model for one stored local application in the management tree, exposing its name, last-open
 * text and selection state. Selecting it records a new access time through the application
 * service, moves its tree node to the top and asks the parent view model to resynchronize and
 * change the selection. It then publishes a message to load the application's offline file.
 * Deleting and renaming also go through the service before the tree item and parent are updated.
 * Renaming refuses a name already used by another local application, ignoring case.
 */
using Acr.UserDialogs;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement
{
    public class LocalApplicationEntryVm : MvxViewModel
    {
        private readonly IUserDialogs _userDialogs;
        private readonly ApplicationManagementVm _applicationManagementVm;
        private readonly TreeItem _containerItem;
        private readonly IMvxMessenger _messenger;
        private readonly IApplicationManagementService _ams;
        private readonly TimeProvider _timeProvider;
        private string _name;
        private DateTime? _lastAccessUtc;
        private string _newName;
        private bool _isEditing;

        public ApplicationId Id { get; }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public DateTime? LastAccessUtc
        {
            get => _lastAccessUtc;
            set
            {
                if (value != _lastAccessUtc)
                {
                    _lastAccessUtc = value;
                    // Setting a different time announces a change of LastAccessInfo, the string
                    // built from it; setting an equal value raises nothing.
                    RaisePropertyChanged(() => LastAccessInfo);
                }
            }
        }

        public string NewName
        {
            get => _newName;
            set => SetProperty(ref _newName, value);
        }

        public bool IsEditing
        {
            get => _isEditing;
            private set => SetProperty(ref _isEditing, value);
        }

        /// <summary>
        /// Compares this Id with the parent's current selection; views learn of a change only when
        /// UpdateSelection is called.
        /// </summary>
        public bool IsSelected => _applicationManagementVm.SelectedApplicationId == Id;

        /// <summary>
        /// The stored UTC time is converted to local time and shown as short date plus short time;
        /// a null time shows the Never text instead.
        /// </summary>
        public string LastAccessInfo => $"{Strings.LastTimeOpened} {(_lastAccessUtc.HasValue ? _lastAccessUtc?.ToLocalTime().ToShortDateString() + " " + _lastAccessUtc?.ToLocalTime().ToShortTimeString() : Strings.Never)}";

        public string DeleteText => Strings.Delete;

        public IMvxCommand SelectCommand { get; }

        public IMvxAsyncCommand DeleteCommand { get; }

        public IMvxCommand EndEditingCommand { get; }

        public LocalApplicationEntryVm(ApplicationManagementVm applicationManagementVm, Application application, TreeItem containerItem, IMvxMessenger messenger, IApplicationManagementService ams, TimeProvider timeProvider)
        {
            _applicationManagementVm = Guard.Against.Null(applicationManagementVm);
            Guard.Against.Null(application);
            _containerItem = Guard.Against.Null(containerItem);
            _messenger = Guard.Against.Null(messenger);
            _ams = Guard.Against.Null(ams);
            _timeProvider = Guard.Against.Null(timeProvider);
            // The dialog service comes from the MvvmCross container rather than from the
            // constructor arguments.
            _userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
            SelectCommand = new MvxCommand(ExecuteSelection);
            DeleteCommand = new MvxAsyncCommand(ExecuteDeleteAsync);
            EndEditingCommand = new MvxCommand(ExecuteEndEditing);
            Id = new ApplicationId(application.ApplicationId);
            Name = application.Name;
            LastAccessUtc = application.LastAccessUtc;
        }

        private void ExecuteSelection()
        {
            // Selecting the entry that is already selected only sets the parent's Hidden flag;
            // nothing is restamped or reloaded.
            if (IsSelected)
            {
                _applicationManagementVm.Hidden = true;
                return;
            }
            var app = _ams.GetLocalApplication(Id.AppId);
            // If the service no longer has this application, the selection does nothing.
            if (app == null)
                return;
            // The access time is stamped before saving, so the displayed and stored values match;
            // the other fields are copied unchanged from the stored record.
            LastAccessUtc = _timeProvider.GetUtcNow().UtcDateTime;
            _ams.CreateOrUpdateLocalApplication(new LocalApplicationUpdate
            {
                ApplicationId = app.ApplicationId,
                Name = app.Name,
                LastUpdateUtc = app.LastUpdateUtc,
                LastAccessUtc = LastAccessUtc
            });
            // Moving to the top matches the newest-first order used when the list is built; the
            // parent resynchronizes before the selection changes.
            _containerItem.MoveToTopOfSiblings();
            _applicationManagementVm.SynchronizeItems();
            _applicationManagementVm.Hidden = true;
            _applicationManagementVm.UpdateSelectedApplication(Id, true);
            // The model load message is published only after the parent has been told the new
            // selection.
            _messenger.Publish(new LoadModelMessage(this, app.OfflineFile));
        }

        private async Task ExecuteDeleteAsync()
        {
            // Only the selected application asks for confirmation; an unselected one is deleted at
            // once, and declining the dialog keeps it.
            if (IsSelected && !await _userDialogs.ConfirmAsync(Strings.DeleteApplicationQuestion, Strings.AppName, Strings.Ok, Strings.Cancel))
                return;
            Delete(true);
        }

        /// <summary>
        /// notify is forwarded to the parent only when the selection is cleared; the entry's delete
        /// command passes true, while LocalApplicationsEntryVm.DeleteApplication passes false.
        /// </summary>
        public void Delete(bool notify)
        {
            // The selection is cleared before the stored record and its tree node are removed, and
            // the parent resynchronizes last.
            if (IsSelected)
                _applicationManagementVm.UpdateSelectedApplication(null, notify);
            _ams.DeleteLocalApplication(Id.AppId);
            _containerItem.Delete();
            _applicationManagementVm.SynchronizeItems();
        }

        public void UpdateSelection()
        {
            RaisePropertyChanged(() => IsSelected);
        }

        /// <summary>
        /// Seeds the edit text with the current name; Name itself changes only in
        /// ExecuteEndEditing.
        /// </summary>
        public void BeginEditing()
        {
            NewName = Name;
            IsEditing = true;
        }

        private void ExecuteEndEditing()
        {
            // Editing ends even when the new name is rejected, so a blank or duplicate name simply
            // discards the edit.
            IsEditing = false;
            var newName = NewName.Trim();
            // Example: "  Sales " becomes "Sales"; a blank result keeps the old name and shows no
            // message.
            if (string.IsNullOrWhiteSpace(newName))
                return;
            var allApps = _ams.GetLocalApplications().ToArray();
            // This entry is skipped, so renaming Sales to SALES is allowed, while SALES clashes
            // with another application named sales and shows a warning.
            if (allApps.Any(a => a.ApplicationId != Id.AppId && string.Equals(a.Name, newName, StringComparison.InvariantCultureIgnoreCase)))
            {
                _userDialogs.Alert(Strings.RenameWarningMessage, Strings.AppName, Strings.Ok);
                return;
            }
            // Single throws unless exactly one stored application has this id.
            var app = allApps.Single(a => a.ApplicationId == Id.AppId);
            var update = new LocalApplicationUpdate
            {
                ApplicationId = app.ApplicationId,
                Name = newName,
                LastAccessUtc = app.LastAccessUtc,
                LastUpdateUtc = app.LastUpdateUtc
            };
            _ams.CreateOrUpdateLocalApplication(update);
            // The displayed name changes only after the service has saved the update.
            Name = newName;
        }
    }
}
