using Acr.UserDialogs;
using Android.Widget;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Plugin.Messenger;
using Pelmerel.Mobile.Commons.Core.Device;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.Core.Net;
using Pelmerel.Mobile.Commons.Core.Security;
using Pelmerel.Mobile.Commons.Net;
using Pelmerel.Mobile.Commons.Security;
using Pelmerel.Mobile.DeltaMasterLight.Core;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.Dashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.ServerSettingImport;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Diagnostic;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.FileSystemMigrations;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Language;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Notifications;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Themes;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.UniversalLinks;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.NavigationBar;
using Pelmerel.Mobile.DeltaMasterLight.Core.Utils;
using Pelmerel.Mobile.DeltaMasterLight.DataAccess.ApplicationManagement.DeltaAppService;
using Pelmerel.Mobile.DeltaMasterLight.Diagnostics;
using Pelmerel.Mobile.DeltaMasterLight.Domain.Services.Language;
using Pelmerel.Mobile.DeltaMasterLight.Domain.Services.Notifications;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Mvx;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Sparklines;
using Xamarin.Android.Net;
using ITimer = Pelmerel.Mobile.Commons.Core.Net.ITimer;
using Timer = Pelmerel.Mobile.Commons.Net.Timer;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui
{
    /// <summary>
    /// Registers what the Core project's App does not (App registers only its classes ending in "Service"): the
    /// platform classes, the EF database (created and migrated under the data folder), the classes
    /// named otherwise and the view models DashboardsVm is made of.
    /// </summary>
    public class Setup : MvxAndroidSetup<App>
    {
        private const string DatabaseFileName = "DeltaApp.sqlite";

        protected override ILoggerFactory CreateLogFactory() =>
            LoggerFactory.Create(builder => builder
                .AddSimpleConsole(options => options.SingleLine = true)
                .AddProvider(new FileLoggerProvider(new DiagnosticService(new FileStore(FileSystem.AppDataDirectory)).GetLogFilePath()))
                .SetMinimumLevel(LogLevel.Information));

        protected override void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
#if DEBUG
            // A Debug build is a development build; a Release build keeps the defaults.
            BuildConfiguration.Debug = true;
            BuildConfiguration.Profile = Profile.Development;
#endif

            base.InitializeFirstChance(iocProvider);

            iocProvider.LazyConstructAndRegisterSingleton<IMvxMessenger, AndroidMessengerHub>();
            iocProvider.RegisterSingleton(new DeviceInfo(DeviceIdiom.Phone));
            iocProvider.RegisterSingleton<IFileStore>(new FileStore(FileSystem.AppDataDirectory));
            iocProvider.RegisterSingleton<IConnectivityService>(new ConnectivityService());
            iocProvider.RegisterSingleton<IKeyStore>(new KeyStore());
            iocProvider.RegisterSingleton(TimeProvider.System);
            iocProvider.RegisterSingleton<IUserDialogs>(UserDialogs.Instance);
            iocProvider.RegisterType<ITimer, Timer>();

            iocProvider.LazyConstructAndRegisterSingleton<ISparklineDimensions, SparklineDimensions>();
            iocProvider.LazyConstructAndRegisterSingleton<LanguageService, LanguageServiceDroid>();
            iocProvider.RegisterSingleton<ILanguageSettingsService>(() => iocProvider.Resolve<LanguageService>());
            iocProvider.RegisterSingleton<IDataCultureService>(() => iocProvider.Resolve<LanguageService>());
            iocProvider.LazyConstructAndRegisterSingleton<IDeltaAppServiceFactory, DeltaAppServiceFactory>();
            iocProvider.LazyConstructAndRegisterSingleton<INotificationService, NotificationServiceDroid>();
            iocProvider.LazyConstructAndRegisterSingleton<IThemeProvider, ThemeProvider>();
            iocProvider.LazyConstructAndRegisterSingleton<IAnimationManager, AnimationManager>();
            iocProvider.LazyConstructAndRegisterSingleton<IFileSystemMigration, FileSystemMigrator>();
            iocProvider.LazyConstructAndRegisterSingleton<IDashboardServiceFactory, DashboardServiceFactory>();
            iocProvider.LazyConstructAndRegisterSingleton<IApplicationManagementRepository, ApplicationManagementRepository>();
            iocProvider.LazyConstructAndRegisterSingleton<IServerSettingsRepository, ServerSettingsRepository>();
            // Settings files are imported by ServerSettingImporter; a settings URL is downloaded first.
            iocProvider.RegisterSingleton<IServerSettingImporter>(() => new ServerSettingDownloader(
                new AndroidMessageHandler(),
                iocProvider.Resolve<IFileStore>(),
                iocProvider.Resolve<IConnectivityService>(),
                iocProvider.IoCConstruct<ServerSettingImporter>(),
                iocProvider.Resolve<ILogger<ServerSettingDownloader>>()));
            iocProvider.LazyConstructAndRegisterSingleton<IUniversalLinkDispatcher, UniversalLinkDispatcher>();

            iocProvider.RegisterType<NavigationBarVm, NavigationBarVm>();
            iocProvider.RegisterType<KpisDashboardVm, KpisDashboardVm>();
            iocProvider.RegisterType<StatusBarVm, StatusBarVm>();
            iocProvider.RegisterType<BackgroundVm, BackgroundVm>();
            iocProvider.RegisterType<ApplicationManagementVm, ApplicationManagementVm>();

            CreateDatabase(iocProvider);
        }

        /// <summary>
        /// The migrations take the context, the key store and the file store from the IoC, so the
        /// context is registered before it is migrated.
        /// </summary>
        private static void CreateDatabase(IMvxIoCProvider iocProvider)
        {
            var path = iocProvider.Resolve<IFileStore>().GetFullPath(FolderType.Private, DatabaseFileName);
            var context = new DeltaAppContext(new DbContextOptionsBuilder<DeltaAppContext>()
                .UseSqlite($"Data Source={path}").Options);
            iocProvider.RegisterSingleton(context);
            context.Database.Migrate();
        }

        protected override void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
            base.InitializeLastChance(iocProvider);
            CommonViews.Ui.Initialize();
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            base.FillTargetFactories(registry);
            registry.RegisterPropertyInfoBindingFactory(typeof(TextViewTextSizeBinding), typeof(TextView), nameof(TextView.TextSize));
        }
    }
}
