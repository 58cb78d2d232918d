/*
 * Each test starts its own server process and its own app setup, both disposed by using at the
 * end. It then drives the app's services against that server: testing a connection, OIDC sign-in
 * and sign-out, listing and downloading applications, deleting offline data and importing a
 * settings file. Extra arguments to the server process switch its mode, as the OIDC test does.
 * Outcomes are checked through the app's result values and the data it stores.
 */
using Microsoft.Extensions.Logging;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.Dashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.ServerSettingImport;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;

namespace Server.Tests;

/// <summary>
/// The app's jobs against its server, each against the server stand-in on a free
/// localhost port.
/// </summary>
public class ServerJobsTests
{
    /// <summary>
    /// The id the tests expect for the server's only application.
    /// </summary>
    private static readonly Guid KpiApplicationId = Guid.Parse("4f3e2d1c-0b9a-4877-a6b5-c4d3e2f1a0b9");

    [Fact]
    public async Task Test_connection_tells_right_password_wrong_password_and_server_down_apart()
    {
        using var server = new DeltaAppServerProcess();
        using var app = new AppUnderTest();
        var setting = app.AddServer(server.Host);

        // Read back by Id, so the stored setting with its stored password is what gets tested.
        Assert.Equal(RequestResult.Ok, await app.Servers.TestServerSettingAsync(app.Servers.GetServerSetting(setting.Id)!));
        Assert.Equal(RequestResult.Unauthenticated, await app.Servers.TestServerSettingAsync(AppUnderTest.BasicSetting(server.Host, "wrong")));
        // A freshly freed port has nothing listening, so the request itself fails.
        Assert.Equal(RequestResult.ServiceRequestFailed,
            await app.Servers.TestServerSettingAsync(AppUnderTest.BasicSetting($"localhost:{DeltaAppServerProcess.FreePort()}")));
    }

    [Fact]
    public async Task Oidc_sign_in_is_stored_by_Save_and_gives_user_info_until_sign_out_and_an_unknown_tenant_is_told()
    {
        using var server = new DeltaAppServerProcess("--ApiSettings:AuthenticationMode=IdentityServer");
        using var app = new AppUnderTest();
        var setting = new ServerSetting { Name = "OIDC", Host = server.Host, ServerAuthType = ServerAuthType.IdentityServer, Tenant = "acme", System = "production" };

        Assert.Equal(ServerAuthType.IdentityServer, await app.Servers.GetServerAuthTypeAsync(setting));
        // A new setting keeps its tokens but is stored only by Save.
        Assert.Equal(RequestResult.Ok, await app.Servers.LoginAsync(setting));
        Assert.DoesNotContain(app.Servers.GetServerSettings(), s => s.Name == "OIDC");
        app.Servers.CreateOrUpdateServerSetting(setting);
        // User info is requested for the stored copy, so the tokens from login must have been
        // saved with it.
        Assert.Equal("alice", (await app.Servers.GetUserInfoAsync(app.Servers.GetServerSetting(setting.Id)!))?.Name);
        Assert.Equal(RequestResult.Ok, await app.Servers.LogoutAsync(setting));
        Assert.Null(await app.Servers.GetUserInfoAsync(app.Servers.GetServerSetting(setting.Id)!));

        // The same setting object with only the tenant changed now gets TenantNotFound.
        setting.Tenant = "unknown";
        Assert.Equal(RequestResult.TenantNotFound, await app.Servers.LoginAsync(setting));
    }

    [Fact]
    public async Task Server_lists_applications_and_url_applications_and_a_newer_server_copy_is_updatable()
    {
        using var server = new DeltaAppServerProcess();
        using var app = new AppUnderTest();
        var serverId = app.AddServer(server.Host).Id;

        var (result, applications) = await app.Applications.GetApplicationsOfServerAsync(serverId);
        Assert.Equal(RequestResult.Ok, result);
        Assert.Equal(KpiApplicationId, Assert.Single(applications).ApplicationId);
        var (urlResult, urlApplications) = await app.Applications.GetUrlApplicationsAsync(serverId);
        Assert.Equal(RequestResult.Ok, urlResult);
        Assert.Equal("Reporting portal", Assert.Single(urlApplications).Name);

        // Downloading the offline copy makes the application local, and right after that nothing
        // is updatable.
        Assert.Equal(RequestResult.Ok, (await app.Applications.GetOfflineApplicationAsync(serverId, KpiApplicationId)).Result);
        Assert.Empty(await app.Applications.GetUpdatableApplicationsOfServerAsync(serverId));
        // The server's application is republished.
        var sql = Path.Combine(server.DataFolder, "My KPI Dashboard.sql");
        // The only change is moving the file's write time a minute later. The test expects that
        // alone to make the server's copy count as newer.
        File.SetLastWriteTimeUtc(sql, File.GetLastWriteTimeUtc(sql).AddMinutes(1));
        Assert.Equal(KpiApplicationId, Assert.Single(await app.Applications.GetUpdatableApplicationsOfServerAsync(serverId)));
    }

    [Fact]
    public async Task Downloaded_offline_data_is_a_model_the_query_engine_reads()
    {
        using var server = new DeltaAppServerProcess();
        using var app = new AppUnderTest();
        var serverId = app.AddServer(server.Host).Id;

        var offline = await app.Applications.GetOfflineApplicationAsync(serverId, KpiApplicationId);

        Assert.Equal(RequestResult.Ok, offline.Result);
        // IsUpdated is true on this first download into an empty data folder.
        Assert.True(offline.IsUpdated);
        // The downloaded file is opened as a dashboard model, and Ok means the query engine
        // accepted it.
        var (initResult, service) = await new DashboardServiceFactory(app.LoggerFactory).CreateServiceAsync(offline.Path, false, "test");
        Assert.Equal(DashboardInitResult.Ok, initResult);
        Assert.NotNull(service);
    }

    [Fact]
    public async Task Deleting_offline_data_removes_file_and_local_copy()
    {
        using var server = new DeltaAppServerProcess();
        using var app = new AppUnderTest();
        var serverId = app.AddServer(server.Host).Id;
        var offline = await app.Applications.GetOfflineApplicationAsync(serverId, KpiApplicationId);
        Assert.True(File.Exists(offline.Path));

        app.Applications.DeleteApplicationOfflineData(serverId, KpiApplicationId);

        // Both the file and the app's record of the local copy must be gone.
        Assert.False(File.Exists(offline.Path));
        Assert.Empty(app.Applications.GetLocalApplicationsOfServer(serverId));
    }

    [Fact]
    public async Task Settings_file_is_downloaded_from_the_server_and_imported()
    {
        using var server = new DeltaAppServerProcess();
        using var app = new AppUnderTest();
        // The importer gets the app's server service, so imported settings land where
        // GetServerSetting reads them.
        var importer = new ServerSettingImporter(app.LoggerFactory.CreateLogger<ServerSettingImporter>(), app.Servers, app.FileStore);
        var downloader = new ServerSettingDownloader(new HttpClientHandler(), app.FileStore, app.Connectivity, importer,
            app.LoggerFactory.CreateLogger<ServerSettingDownloader>());

        // The queued URL is fetched and imported only when ImportSettingAsync runs, which returns
        // the ids of the servers it created.
        downloader.QueueSettingForImport(new Uri($"https://{server.Host}/servers.dbsettings"));
        var (result, serverIds) = await downloader.ImportSettingAsync();

        Assert.Equal(ImportResult.Ok, result);
        Assert.Equal("Local stand-in server", app.Servers.GetServerSetting(Assert.Single(serverIds))!.Name);
    }
}
