/*
 * Runs the app's file and settings jobs end to end, each on a fresh migrated database from
 * Harness. Server settings are created, updated, read back and deleted, with their passwords kept
 * in the key store. Local applications are made from the bundled template, imported from a plain
 * database or a password-protected zip, renamed and deleted. Server settings are imported from
 * plain and zipped JSON files. The file system migrator turns the old folder layout into local
 * applications. All tests share Harness's data root, file store and key store, so state left in
 * them by one test can reach the next.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.ServerSettingImport;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.FileSystemMigrations;

namespace Core.Tests;

public class ApplicationJobsTests
{
    /// <summary>
    /// The id the test expects on the single server setting the migrations leave behind.
    /// </summary>
    private static readonly Guid DemoServerId = new("3aa51ef4-dfbf-4ce0-a286-dadbf6f385df");

    [Fact]
    public void Server_settings_are_created_updated_read_back_and_deleted()
    {
        var database = Harness.CreateDatabase();
        var servers = Harness.ServerManagement(database);
        var changes = new List<ServerSettingChange>();
        // Records each change in order, so the final assertion can check that the two saves of one
        // object count as one Create and then one Update.
        servers.ServerSettingChanged += (_, e) => changes.Add(e.Change);

        // The migrations leave only the demo server, its password in the key store.
        var demo = Assert.Single(servers.GetServerSettings());
        // Id and password are checked together, so the password really comes back from the key
        // store for that id.
        Assert.Equal((DemoServerId, "DEMO_PASSWORD_PLACEHOLDER"), (demo.Id, demo.Password));

        var setting = new ServerSetting { Name = "Local", Host = "localhost:5001", Username = "anna", Password = "first" };
        servers.CreateOrUpdateServerSetting(setting);
        setting.Name = "Local server";
        setting.Password = "second";
        servers.CreateOrUpdateServerSetting(setting);

        // Reads through a second context on the same file, so the values come from the file and
        // not from entities the first context still tracks. A setting saved without an auth type
        // reads back as Basic.
        var stored = Harness.ServerManagement(Harness.OpenDatabase(Harness.PathOf(database))).GetServerSetting(setting.Id);
        Assert.Equal(("Local server", "localhost:5001", "anna", "second", ServerAuthType.Basic),
            (stored.Name, stored.Host, stored.Username, stored.Password, stored.ServerAuthType));

        servers.DeleteServerSetting(setting.Id);
        // Deleting removes both the row and the key store entry, which is keyed by the id as a
        // string.
        Assert.Null(servers.GetServerSetting(setting.Id));
        Assert.Null(Harness.KeyStore.GetValue(setting.Id.ToString()));
        Assert.Equal([ServerSettingChange.Create, ServerSettingChange.Update, ServerSettingChange.Delete], changes);
    }

    [Fact]
    public void Local_application_is_created_from_the_template_renamed_listed_and_deleted()
    {
        var applications = Harness.ApplicationManagement(Harness.CreateDatabase());
        // Assert.Single with a predicate fails unless exactly one template has this name.
        var template = Assert.Single(applications.GetTemplates(), t => t.Name == "My KPI Dashboard");

        // The id is nullable. Value throws if creation returned null.
        var id = applications.CreateLocalApplicationFromTemplate(template.Id, "Sales")!.Value;
        // "SALES" is refused after "Sales", so names are compared without regard to case.
        Assert.Null(applications.CreateLocalApplicationFromTemplate(template.Id, "SALES"));

        var created = applications.GetLocalApplication(id)!;
        // Read-only and without pooling, so disposing the connection releases the file. The later
        // check that deletion removed the file depends on that.
        using (var connection = new SqliteConnection($"Data Source={created.OfflineFile};Mode=ReadOnly;Pooling=False"))
        {
            connection.Open();
            using var command = new SqliteCommand("SELECT count(*) FROM sqlite_master WHERE type = 'table'", connection);
            // At least one table shows the template's content was copied, not an empty file made.
            Assert.True((long)command.ExecuteScalar()! > 0);
        }

        // The update carries the application's current LastUpdateUtc along with the new name.
        applications.CreateOrUpdateLocalApplication(new LocalApplicationUpdate { ApplicationId = id, Name = "Sales 2026", LastUpdateUtc = created.LastUpdateUtc });
        Assert.Equal("Sales 2026", Assert.Single(applications.GetLocalApplications()).Name);

        applications.DeleteLocalApplication(id);
        Assert.Empty(applications.GetLocalApplications());
        // Deleting the application also deletes its offline file.
        Assert.False(File.Exists(created.OfflineFile));
    }

    [Fact]
    public async Task Database_and_protected_archive_are_imported_and_the_remembered_password_serves_next_time()
    {
        var applications = Harness.ApplicationManagement(Harness.CreateDatabase());
        var passwords = new ImportPasswordService(Harness.KeyStore);
        // The key store is shared by all tests. Clearing it here lets GetPasswords further down
        // return exactly the one password this test adds.
        passwords.ClearPasswords();
        var folder = Harness.NewFolder();

        // The name becomes "Plain": the ".DB" extension is dropped even in upper case.
        applications.QueueLocalApplicationForImport(Harness.MakeDatabase(Path.Combine(folder, "Plain.DB")));
        var (result, id) = await applications.ImportLocalApplicationAsync(null);
        Assert.Equal(ImportResult.Ok, result);
        Assert.Equal("Plain", applications.GetLocalApplication(id!.Value)!.Name);
        Assert.True(File.Exists(applications.GetLocalApplication(id.Value)!.OfflineFile));

        var model = File.ReadAllBytes(Harness.MakeDatabase(Path.Combine(folder, "model.db")));
        applications.QueueLocalApplicationForImport(Harness.Zip(Path.Combine(folder, "Secret.DBC"), "secret", "Secret.DB", model));
        // Neither a null nor a wrong password consumes the queued archive: the third call, with
        // the right password, imports that same file without queuing it again.
        Assert.Equal(ImportResult.InvalidPassword, (await applications.ImportLocalApplicationAsync(null)).result);
        Assert.Equal(ImportResult.InvalidPassword, (await applications.ImportLocalApplicationAsync("wrong")).result);
        Assert.Equal(ImportResult.Ok, (await applications.ImportLocalApplicationAsync("secret")).result);
        passwords.AddPassword("secret");

        // The password is read through a new ImportPasswordService on the shared key store, so it
        // must have been stored there and not only in the first instance.
        applications.QueueLocalApplicationForImport(Harness.Zip(Path.Combine(folder, "Secret.DBC"), "secret", "Secret.DB", model));
        (result, id) = await applications.ImportLocalApplicationAsync(new ImportPasswordService(Harness.KeyStore).GetPasswords().Single());
        Assert.Equal(ImportResult.Ok, result);
        // "Secret" is taken by the earlier import, so the second one gets the suffix "-1".
        Assert.Equal("Secret-1", applications.GetLocalApplication(id!.Value)!.Name);
    }

    [Fact]
    public async Task Server_settings_are_imported_from_a_plain_and_from_a_protected_settings_file()
    {
        var servers = Harness.ServerManagement(Harness.CreateDatabase());
        var importer = new ServerSettingImporter(NullLogger<ServerSettingImporter>.Instance, servers, Harness.FileStore);
        var folder = Harness.NewFolder();

        var plain = Path.Combine(folder, "Plain.dbsettings");
        // No AuthType is given, and the assertions below expect Basic.
        File.WriteAllText(plain, """{"Servers":[{"Name":"Local","Host":"localhost:5001","Username":"anna","Password":"pw"}]}""");
        importer.QueueSettingForImport(new Uri(plain));
        // Gives the result and the ids of the server settings it created.
        var (result, ids) = await importer.ImportSettingAsync();
        Assert.Equal(ImportResult.Ok, result);
        var basic = servers.GetServerSetting(Assert.Single(ids))!;
        Assert.Equal(("Local", "localhost:5001", "anna", "pw", ServerAuthType.Basic), (basic.Name, basic.Host, basic.Username, basic.Password, basic.ServerAuthType));

        // Same extension as the plain file, but a zip protected with the password "team" whose
        // single entry holds the JSON.
        var zipped = Harness.Zip(Path.Combine(folder, "Team.dbsettings"), "team", "servers.dbsettings",
            Harness.Utf8("""{"Servers":[{"Host":"localhost:5001/sso","AuthType":"IdentityServer","Tenant":"t1","System":"s1"}]}"""));
        importer.QueueSettingForImport(new Uri(zipped));
        // With no password and with a wrong one the result is InvalidPassword, and the queued file
        // stays queued for the retry below.
        Assert.Equal(ImportResult.InvalidPassword, (await importer.ImportSettingAsync()).result);
        Assert.Equal(ImportResult.InvalidPassword, (await importer.ImportSettingAsync("wrong")).result);
        (result, ids) = await importer.ImportSettingAsync("team");
        Assert.Equal(ImportResult.Ok, result);
        var oidc = servers.GetServerSetting(Assert.Single(ids))!;
        // The JSON has no Name, and the setting's Name is expected to equal its Host.
        Assert.Equal(("localhost:5001/sso", ServerAuthType.IdentityServer, "t1", "s1"), (oidc.Name, oidc.ServerAuthType, oidc.Tenant, oidc.System));
    }

    [Fact]
    public void File_system_migrations_turn_the_old_folder_layout_into_local_applications()
    {
        var applications = Harness.ApplicationManagement(Harness.CreateDatabase());
        // Maps a name into the app's private folder of the shared file store.
        string Private(string name) => Harness.FileStore.GetFullPath(FolderType.Private, name);
        // Removes any Temp folder left by an earlier run, since Temp marks the move as done and
        // would otherwise stop the migrator.
        if (Directory.Exists(Private("Temp"))) Directory.Delete(Private("Temp"), true);
        // Workspace, Templates and Applications are the old layout the migrator turns into local
        // applications.
        Directory.CreateDirectory(Private("Workspace"));
        Harness.MakeDatabase(Path.Combine(Private("Templates"), "Budget.db"));
        Harness.MakeDatabase(Path.Combine(Private("Applications"), "Forecast.db"));

        new FileSystemMigrator(Harness.FileStore, applications, TimeProvider.System, Harness.LoggerFactory).Execute();

        var local = applications.GetLocalApplications().ToArray();
        // Each of the two names must match exactly one local application, and its offline file
        // must exist.
        Assert.All(new[] { "Budget", "Forecast" }, name => Assert.True(File.Exists(Assert.Single(local, a => a.Name == name).OfflineFile)));
        Assert.False(Directory.Exists(Private("Workspace")));
        Assert.False(Directory.Exists(Private("Templates")));
        // The migration also creates a Themes folder under Documents.
        Assert.True(Directory.Exists(Harness.FileStore.GetFullPath(FolderType.Documents, "Themes")));

        // The Temp folder marks the move as done: a second start registers nothing more.
        new FileSystemMigrator(Harness.FileStore, applications, TimeProvider.System, Harness.LoggerFactory).Execute();
        // The second run leaves the count unchanged.
        Assert.Equal(local.Length, applications.GetLocalApplications().Count());
    }
}
