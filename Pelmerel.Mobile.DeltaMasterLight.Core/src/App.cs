/*
 * Sets up the MvvmCross application. Initialize registers the services and makes DashboardsVm the
 * first view model. Startup runs the file-system migrations before the app continues.
 */
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.FileSystemMigrations;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui;
using Microsoft.Extensions.Logging;
using MvvmCross;

namespace Pelmerel.Mobile.DeltaMasterLight.Core
{
    public class App : MvxApplication
    {
        /// <summary>
        /// This is resolved from the IoC container when the App is constructed, so an
        /// ILoggerFactory must already be registered at that point.
        /// </summary>
        private readonly ILogger _logger = Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<App>();

        public override void Initialize()
        {
            // Register services in the IoC first
            CreatableTypes().EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();

            RegisterAppStart<DashboardsVm>();
        }

        public override Task Startup()
        {
            // A failed migration is logged and swallowed, so startup still completes.
            try
            {
                var fileSystemMigration = Mvx.IoCProvider.Resolve<IFileSystemMigration>();
                fileSystemMigration.Execute();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while executing file system migrations.");
            }
            return Task.CompletedTask;
        }
    }
}
