using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Storage;
using MvvmCross;
using MvvmCross.IoC;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.Core.Security;
using Pelmerel.Mobile.Commons.Net;
using Pelmerel.Mobile.Commons.Security;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement.DeltaAppService;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;

// The tests share one data root, as the app has one; FileStoreExtensions keeps the first
// applications folder it sees, so they run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tests;

/// <summary>
/// The app's services joined as the app's setup joins them: a real FileStore on a temporary data
/// root, the key store on the SecureStorage stand-in, and a fresh migrated DeltaAppContext per test.
/// </summary>
internal static class Harness
{
    private static readonly string Base = Directory.CreateTempSubdirectory("core-tests-").FullName;
    public static readonly string Root = Directory.CreateDirectory(Path.Combine(Base, "data")).FullName;
    public static readonly FileStore FileStore = new(Root);
    public static readonly IKeyStore KeyStore = new KeyStore();
    public static readonly ILoggerFactory LoggerFactory = NullLoggerFactory.Instance;

    static Harness()
    {
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(Base, true);
        FileSystem.AppDataDirectory = Root;
        var ioc = MvxIoCProvider.Initialize();
        ioc.RegisterSingleton<IFileStore>(FileStore);
        ioc.RegisterSingleton(KeyStore);
        ioc.RegisterSingleton(LoggerFactory);
    }

    /// <summary>
    /// A new database file under the data root, migrated from empty with all migrations (one of
    /// them resolves the context from the IoC, so it is registered first).
    /// </summary>
    public static DeltaAppContext CreateDatabase()
    {
        var context = OpenDatabase(FileStore.GetFullPath(FolderType.Private, $"DeltaApp-{Guid.NewGuid():N}.sqlite"));
        Mvx.IoCProvider.RegisterSingleton(context);
        context.Database.Migrate();
        return context;
    }

    public static DeltaAppContext OpenDatabase(string path) =>
        new(new DbContextOptionsBuilder<DeltaAppContext>().UseSqlite($"Data Source={path}").Options);

    public static string PathOf(DeltaAppContext context) => context.Database.GetDbConnection().DataSource;

    public static ServerManagementService ServerManagement(DeltaAppContext context) =>
        new(new ServerSettingsRepository(context, KeyStore), DeltaAppServiceFactory(), FileStore,
            new ApplicationManagementRepository(context));

    public static ApplicationManagementService ApplicationManagement(DeltaAppContext context) =>
        new(new ApplicationManagementRepository(context), new ServerSettingsRepository(context, KeyStore),
            DeltaAppServiceFactory(), FileStore, TimeProvider.System, NullLogger<ApplicationManagementService>.Instance);

    private static DeltaAppServiceFactoryBase DeltaAppServiceFactory() =>
        new(LoggerFactory, new ConnectivityService(), FileStore, TimeProvider.System);

    /// <summary>
    /// A fresh folder outside the app's folders, standing for the files a user opens.
    /// </summary>
    public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Base, $"in-{Guid.NewGuid():N}")).FullName;

    /// <summary>
    /// A small SQLite file (its content does not matter to the file jobs).
    /// </summary>
    public static string MakeDatabase(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "CREATE TABLE T_Test (Id INTEGER); INSERT INTO T_Test VALUES (1);";
        command.ExecuteNonQuery();
        return path;
    }

    /// <summary>
    /// A zip archive with one entry, encrypted with the password.
    /// </summary>
    public static string Zip(string path, string password, string entryName, byte[] content)
    {
        using var zip = new ZipOutputStream(File.Create(path)) { Password = password };
        zip.PutNextEntry(new ZipEntry(entryName));
        zip.Write(content);
        zip.CloseEntry();
        return path;
    }

    public static byte[] Utf8(string text) => Encoding.UTF8.GetBytes(text);
}
