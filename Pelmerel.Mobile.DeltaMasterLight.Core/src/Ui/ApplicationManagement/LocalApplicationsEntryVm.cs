/*
 * View model for the local applications group node in the management tree, which builds one
 * LocalApplicationEntryVm child per stored local application. The children are created from the
 * application service at construction, newest access first, each wrapped in a TreeItem of the same
 * owner tree that carries the child view model as its ModelObject. Tapping the group toggles
 * expansion, and each expand, collapse or addition is followed by a call asking the parent
 * ApplicationManagementVm to synchronize its items. New applications are created from a template
 * through a dialog, then added and selected by id.
 */
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using Ardalis.GuardClauses;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Common.Dialogs;
using System;
using System.Collections.Generic;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using MvvmCross.Plugin.Messenger;
using Pelmerel.Mobile.Commons.Core.Extensions;
using System.Linq;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement
{
    public class LocalApplicationsEntryVm : MvxViewModel
    {
        private readonly ApplicationManagementVm _applicationManagementVm;
        private readonly TreeItem _containerItem;
        private readonly IApplicationManagementService _ams;
        private readonly IMvxMessenger _messenger;
        private readonly IDialogService _dialogService;
        private readonly TimeProvider _timeProvider;

        public string Name => Strings.LocalApplications;
        public string NewButtonText => Strings.New;

        /// <summary>
        /// Expansion state lives on the tree item; SetProperty on a local copy raises the Expanded
        /// change only when the value differs, the result is written back, and the interaction
        /// fires on every set, even an unchanged one.
        /// </summary>
        private bool Expanded
        {
            get => _containerItem.Expanded;
            set
            {
                var expanded = _containerItem.Expanded;
                SetProperty(ref expanded, value);
                _containerItem.Expanded = expanded;
                _expansionChangedInteraction.Raise(value);
            }
        }

        /// <summary>
        /// Lets the view react to expanding or collapsing, receiving the new state.
        /// </summary>
        private readonly MvxInteraction<bool> _expansionChangedInteraction = new MvxInteraction<bool>();
        public IMvxInteraction<bool> ExpansionChangedInteraction => _expansionChangedInteraction;

        public IMvxCommand SelectCommand { get; }
        public IMvxAsyncCommand CreateApplicationCommand { get; }

        public LocalApplicationsEntryVm(ApplicationManagementVm applicationManagementVm, TreeItem containerItem, IApplicationManagementService ams, IDialogService dialogService, IMvxMessenger messenger, TimeProvider timeProvider)
        {
            _applicationManagementVm = Guard.Against.Null(applicationManagementVm);
            _containerItem = Guard.Against.Null(containerItem);
            _ams = Guard.Against.Null(ams);
            _messenger = Guard.Against.Null(messenger);
            _dialogService = Guard.Against.Null(dialogService);
            _timeProvider = Guard.Against.Null(timeProvider);
            SelectCommand = new MvxCommand(ExecuteSelection);
            CreateApplicationCommand = new MvxAsyncCommand(CreateApplicationAsync);
            InitializeItems();
        }

        private void InitializeItems()
        {
            var apps = _ams.GetLocalApplications().ToArray();
            // Each created item is passed to the container through Apply, in the sorted order.
            CreateItems(apps).Apply(ai => _containerItem.Add(ai));
        }

        private IEnumerable<TreeItem> CreateItems(IEnumerable<Application> apps)
        {
            // Newest access first; never-opened applications have a null time, which sorts below
            // any date, so they come last.
            return apps.OrderByDescending(app => app.LastAccessUtc).Select(CreateItem);
        }

        private TreeItem CreateItem(Application app)
        {
            // The child node belongs to the same owner tree as the group; the caller adds it to
            // the group.
            var childTree = new TreeItem(_containerItem.OwnerTree);
            var childAppVm = new LocalApplicationEntryVm(_applicationManagementVm, app, childTree, _messenger, _ams, _timeProvider);
            // Storing the view model as ModelObject is what lets SelectApplication and
            // DeleteApplication find an entry again by id.
            childTree.ModelObject = childAppVm;
            return childTree;
        }

        private void ExecuteSelection()
        {
            if (Expanded)
                Collapse();
            else
                Expand();
        }

        private void Collapse()
        {
            Expanded = false;
            _applicationManagementVm.SynchronizeItems();
        }

        private void Expand()
        {
            Expanded = true;
            _applicationManagementVm.SynchronizeItems();
        }

        /// <summary>
        /// An id the service cannot find is ignored; otherwise the new node is added to the group
        /// and the parent resynchronizes.
        /// </summary>
        public void AddApplication(ApplicationId id)
        {
            var app = _ams.GetLocalApplication(id.AppId);
            if (app == null)
                return;
            var item = CreateItem(app);
            _containerItem.Add(item);
            _applicationManagementVm.SynchronizeItems();
        }

        public void SelectApplication(ApplicationId id)
        {
            // Only this group's direct children are searched; an unknown id does nothing, and a
            // match runs the entry's own selection with its access stamp, reordering and model
            // load.
            var vms = _containerItem.Children.Select(i => i.ModelObject).OfType<LocalApplicationEntryVm>();
            var vm = vms.FirstOrDefault(vm => vm.Id == id);
            vm?.SelectCommand.Execute();
        }

        public void DeleteApplication(ApplicationId id)
        {
            var vms = _containerItem.Children.Select(i => i.ModelObject).OfType<LocalApplicationEntryVm>();
            var vm = vms.FirstOrDefault(vm => vm.Id == id);
            // Passes notify as false, unlike the entry's own delete command, which passes true.
            vm?.Delete(false);
        }

        private async Task CreateApplicationAsync()
        {
            var result = await _dialogService.ShowLocalApplicationCreationDialogAsync();
            // A cancelled dialog creates nothing.
            if (!result.IsOk)
                return;
            // The entered name is trimmed before it is sent; a null id means nothing was created
            // and the list stays as it is.
            var id = _ams.CreateLocalApplicationFromTemplate(result.SelectedTemplate.Id, result.ApplicationName.Trim());
            if (!id.HasValue)
                return;
            // Adding must come first, because SelectApplication only finds entries already among
            // the group's children.
            AddApplication(new ApplicationId(id.Value));
            SelectApplication(new ApplicationId(id.Value));
        }
    }
}
