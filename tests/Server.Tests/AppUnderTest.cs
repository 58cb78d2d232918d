using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Storage;
using MvvmCross.IoC;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.Core.Security;
using Pelmerel.Mobile.Commons.Net;
using Pelmerel.Mobile.Commons.Security;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement.DeltaAppService;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;

namespace Server.Tests;

/// <summary>
/// The app's server and application management joined as the app's setup joins them: a migrated
/// database, the key store, the file store and the server client factory. All instances share one
/// data folder per test run (the offline file folder is resolved once per process).
/// </summary>
public sealed class AppUnderTest : IDisposable
{
    private static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "server-tests-" + Guid.NewGuid().ToString("N"));

    private readonly DeltaAppContext _context;

    static AppUnderTest() => AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(DataFolder, true);

    public AppUnderTest()
    {
        Directory.CreateDirectory(DataFolder);
        FileSystem.AppDataDirectory = DataFolder;
        _context = new DeltaAppContext(new DbContextOptionsBuilder<DeltaAppContext>()
            .UseSqlite($"Data Source={Path.Combine(DataFolder, Guid.NewGuid() + ".db")}").Options);
        FileStore = new FileStore(DataFolder);
        var keyStore = new KeyStore();

        // The migrations take these from the IoC container, as in the app's setup.
        var ioc = MvxIoCProvider.Initialize();
        ioc.RegisterSingleton(LoggerFactory);
        ioc.RegisterSingleton<IFileStore>(FileStore);
        ioc.RegisterSingleton<IKeyStore>(keyStore);
        ioc.RegisterSingleton(_context);
        _context.Database.Migrate();

        Connectivity = new ConnectivityService();
        var factory = new DeltaAppServiceFactoryBase(LoggerFactory, Connectivity, FileStore, TimeProvider.System);
        var applicationRepository = new ApplicationManagementRepository(_context);
        var serverRepository = new ServerSettingsRepository(_context, keyStore);
        Servers = new ServerManagementService(serverRepository, factory, FileStore, applicationRepository);
        Applications = new ApplicationManagementService(applicationRepository, serverRepository, factory, FileStore,
            TimeProvider.System, LoggerFactory.CreateLogger<ApplicationManagementService>());
    }

    public ILoggerFactory LoggerFactory { get; } = NullLoggerFactory.Instance;

    public FileStore FileStore { get; }

    public ConnectivityService Connectivity { get; }

    public ServerManagementService Servers { get; }

    public ApplicationManagementService Applications { get; }

    /// <summary>A server setting with the stand-in server's first user.</summary>
    public static ServerSetting BasicSetting(string host, string password = "alice-pw") =>
        new() { Name = "Stand-in", Host = host, Username = "alice", Password = password, ServerAuthType = ServerAuthType.Basic };

    /// <summary>Adds a server, as the server settings screen does.</summary>
    public ServerSetting AddServer(string host)
    {
        var setting = BasicSetting(host);
        Servers.CreateOrUpdateServerSetting(setting);
        return setting;
    }

    public void Dispose() => _context.Dispose();
}
