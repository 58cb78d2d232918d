using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Runtime;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Platforms.Android.Views;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.Commons.File;
using Pelmerel.Mobile.DeltaMasterLight.Core;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.ServerSettingImport;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.UniversalLinks;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui
{
    /// <summary>
    /// The app's process: names Setup and the Core project's App for MvvmCross, and hands the intents SplashActivity
    /// received to the core services, which import them when DashboardsVm becomes active.
    /// </summary>
    [Application]
    public class MainApplication : MvxAndroidApplication<Setup, App>
    {
        private const string DbFileExtension = ".DB";
        private const string DbcFileExtension = ".DBC";
        private const string SettingsFileExtension = ".DBSETTINGS";

        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// An app link (…/settingsimport?url=…) kept by SplashActivity until the IoC can take it.
        /// </summary>
        public Android.Net.Uri AppLink { get; set; }

        private static ILogger Logger => Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<MainApplication>();

        /// <summary>
        /// Queues a kept app link with the link dispatcher; a link it cannot handle is dropped.
        /// </summary>
        public void HandleAppLink()
        {
            if (AppLink == null)
            {
                return;
            }

            var link = new Uri(AppLink.ToString());
            AppLink = null;
            if (!Mvx.IoCProvider.Resolve<IUniversalLinkDispatcher>().TryQueueLink(link))
            {
                Logger.LogWarning("App link not handled");
            }
        }

        /// <summary>
        /// Copies the file of SplashActivity.FileIntent into the document cache (a file written by
        /// BackdoorPassIntent is there already, under the "path" extra) and queues it by its
        /// extension: a model (.DB, .DBC) as local application, a .dbsettings file as server settings.
        /// </summary>
        public async Task HandleIntent()
        {
            var intent = SplashActivity.FileIntent;
            var path = intent.GetStringExtra("path")
                       ?? await Task.Run(() => FilesHelper.CacheFileData(intent.Data, this));
            if (path == null)
            {
                Logger.LogWarning("File of the intent could not be read");
                return;
            }

            var extension = Path.GetExtension(path);
            if (string.Equals(extension, SettingsFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                Mvx.IoCProvider.Resolve<IServerSettingImporter>().QueueSettingForImport(path.ToFileUri());
            }
            else if (string.Equals(extension, DbFileExtension, StringComparison.OrdinalIgnoreCase)
                     || string.Equals(extension, DbcFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                Mvx.IoCProvider.Resolve<IApplicationManagementService>().QueueLocalApplicationForImport(path);
            }
            else
            {
                Logger.LogWarning("File type {Extension} cannot be imported", extension);
            }
        }

        /// <summary>
        /// The imports copy what they keep, so the cached copy of the intent's file is deleted.
        /// </summary>
        public void CleanUpAfterIntent()
        {
            FilesHelper.DeleteLastCached();
        }
    }
}
