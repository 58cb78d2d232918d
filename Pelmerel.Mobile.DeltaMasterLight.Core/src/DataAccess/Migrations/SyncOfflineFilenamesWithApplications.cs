/*
 * Renames each application's offline database file in the personal "Applications" folder from its
 * ApplicationID-based name to its ID-based name. It reads ID/ApplicationID pairs straight from
 * T_Application over the SQLite connection of a DeltaAppContext. Up makes no schema change. The
 * file store, the logger factory and the context come from the MvvmCross IoC container, so all
 * three must be registered before migrations run. Any exception is logged and swallowed, so the
 * migration is recorded as applied even if renaming stopped partway. Down throws, so the database
 * cannot be migrated back past this point.
 */
#nullable disable

using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using MvvmCross;
using System;
using System.Data;
using System.Data.Common;
using System.IO;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.Migrations
{
    [DbContext(typeof(DeltaAppContext))]
    [Migration("20201012072919_SyncOfflineFilenamesWithApplications")]
    public class SyncOfflineFilenamesWithApplications : Migration
    {        
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // These resolves sit outside the try block, so a missing registration here makes the
            // migration itself fail rather than being logged.
            var fileStore = Mvx.IoCProvider.Resolve<IFileStore>();
            var logger = Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<SyncOfflineFilenamesWithApplications>();
            var applicationsFolder = fileStore.GetFullPath(FolderType.PersonalFolder, "Applications");

            try
            {
                // The context is resolved from the container rather than taken from
                // migrationBuilder, and its connection is used directly for the query.
                DeltaAppContext dbContext = Mvx.IoCProvider.Resolve<DeltaAppContext>();

                // If the provider is not SQLite, the cast yields null and the command below has no
                // connection; the exception that follows ends in the catch block.
                var dbConnection = dbContext.Database.GetDbConnection() as SqliteConnection;
                if (dbConnection != null) dbConnection.Open();

                // When the connection already carries a transaction, Microsoft.Data.Sqlite
                // requires each command on it to be enlisted in that transaction, so the command
                // is assigned to it.
                DbTransaction dbTransaction = dbContext.Database.CurrentTransaction?.GetDbTransaction();
                using (var cmd = new SqliteCommand("SELECT ID, ApplicationID FROM T_Application", dbConnection))
                {
                    if(dbTransaction != null) cmd.Transaction = (SqliteTransaction)dbTransaction;
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The IDs are stored as text, and GetGuid parses that text back into a
                            // Guid for each of the two columns.
                            Guid id = reader.GetGuid(0);
                            Guid applicationId = reader.GetGuid(1);

                            // Both names are built as the hyphenated GUID plus ".db", lowercased,
                            // so the old name uses ApplicationID and the new name uses the row's
                            // own ID in the same folder.
                            string filenameBeforeChange = Path.Combine(applicationsFolder, ($"{applicationId}.db").ToLowerInvariant());
                            string filenameAfterChange = Path.Combine(applicationsFolder, ($"{id}.db").ToLowerInvariant());

                            // A row with no matching file is logged and skipped, so one missing
                            // file does not stop the renaming of the remaining rows.
                            if (!fileStore.ExistsFile(filenameBeforeChange))
                            {
                                logger.LogWarning("Cannot rename offline file {AppId}.db to {Id}.db because it does not exist. This may be caused by an inconsistent application entry in the database.", applicationId, id);
                                continue;
                            }

                            // Runs for each row whose source file exists; the final argument is
                            // passed as true.
                            fileStore.TryMoveFile(filenameBeforeChange, filenameAfterChange, true);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Because the exception is only logged, files not yet reached keep their old names
                // and the migration still completes.
                logger.LogError(e, "Error during execution of database migration '{MigrationName}'", nameof(SyncOfflineFilenamesWithApplications));
            }
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The old file names are not recorded anywhere, so there is nothing to rename back.
            throw new NotSupportedException();
        }

        /// <summary>
        /// This snapshot has no DisplayOrder property on Application, and ServerSetting still has
        /// both boolean connection columns.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062");

            modelBuilder.Entity("Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model.Application", b =>
            {
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnName("ID")
                    .HasConversion<string>();


                b.Property<Guid>("ApplicationId")
                    .HasColumnName("ApplicationID")
                    .HasConversion<string>();

                b.Property<DateTime?>("LastAccessUtc");

                b.Property<DateTime>("LastUpdateUtc");

                b.Property<string>("Name");

                b.Property<Guid>("ServerSettingId")
                    .HasColumnName("ServerSettingID")
                    .HasConversion<string>();

                b.HasKey("Id");

                b.HasAlternateKey("ServerSettingId", "ApplicationId")
                    .HasName("UC_ServerSettingID_ApplicationID");

                b.ToTable("T_Application");
            });

            modelBuilder.Entity("Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model.ServerSetting", b =>
            {
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnName("ID")
                    .HasConversion<string>();

                b.Property<bool>("CheckServerCertificate");

                b.Property<string>("Host");

                b.Property<string>("Name");

                b.Property<bool>("SecureConnection");

                b.Property<string>("Username");

                b.HasKey("Id");

                b.ToTable("T_ServerSetting");
            });
#pragma warning restore 612, 618
        }
    }
}
