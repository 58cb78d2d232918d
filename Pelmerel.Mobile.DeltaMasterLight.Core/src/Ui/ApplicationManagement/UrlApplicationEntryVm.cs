/*
 * Shows one URL application in a server's list with its name and display order, which the server
 * node uses for sorting. Selecting it opens its URL in the external browser.
 */
using System;
using System.Threading.Tasks;

using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Browser;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;

using Microsoft.Maui.ApplicationModel;

using MvvmCross.ViewModels;
using MvvmCross.Commands;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement
{
    public class UrlApplicationEntryVm : MvxViewModel
    {
        private readonly ApplicationManagementVm _applicationManagementVm;
        private readonly IBrowserService _browserService;
        private readonly Uri _url;
        private string _name;

        public UrlApplicationEntryVm(Guid serverId, UrlApplication application, ApplicationManagementVm applicationManagementVm, IBrowserService browserService)
        {
            if (application is null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            _applicationManagementVm = applicationManagementVm ?? throw new ArgumentNullException(nameof(applicationManagementVm));
            _browserService = browserService ?? throw new ArgumentNullException(nameof(browserService));

            SelectCommand = new MvxAsyncCommand(ExecuteSelectionAsync);

            // The identifier combines the server id with the application id, so equal application
            // ids on different servers stay distinct.
            Id = new ApplicationId(serverId, application.Id);
            Name = application.Name;
            _url = application.Url;
            DisplayOrder = application.DisplayOrder;
        }

        public ApplicationId Id { get; }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public IMvxAsyncCommand SelectCommand { get; }

        private async Task ExecuteSelectionAsync()
        {
            // External launch mode hands the URL to the system browser instead of an in-app view.
            await _browserService.OpenAsync(_url, BrowserLaunchMode.External);
        }

        /// <summary>
        /// Fixed at construction; the server node groups and orders entries by this value before
        /// sorting by Name.
        /// </summary>
        public int DisplayOrder { get; }
    }
}
