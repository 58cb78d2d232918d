/*
 * Moves the SQLite application table to text GUID keys and lets one application ID appear once per
 * server. Up first rewrites blob GUIDs as text, then gives each application a new random primary
 * key while keeping its old ID as ApplicationID. It then rebuilds T_Application with a unique
 * (ServerSettingID, ApplicationID) pair, copying rows across. BuildTargetModel describes the model
 * this produces.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.Migrations
{
    /// <summary>
    /// Binds the migration to DeltaAppContext so EF Core applies it to that context's database, in
    /// the order its migration ID sets.
    /// </summary>
    [DbContext(typeof(DeltaAppContext))]
    [Migration("20201009154320_AllowSameApplicationFromDifferentServers")]
    public class AllowSameApplicationFromDifferentServers : Migration
    {
        /// <summary>
        /// The steps run in order: blob GUIDs must be text before the swap and the copy, and every
        /// row needs a non-null ServerSettingID before the copy into the NOT NULL column.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // To be safe
            migrationBuilder.AddColumn<Guid>(
                name: "ApplicationID",
                table: "T_Application",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // Convert binary to hex-string, see https://stackoverflow.com/a/56421395
            const string convertBlobToGuid = "UPDATE {0} SET {1} = lower(hex(substr({1}, 4, 1))) ||" +
                                             " lower(hex(substr({1}, 3, 1))) ||" +
                                             " lower(hex(substr({1}, 2, 1))) ||" +
                                             " lower(hex(substr({1}, 1, 1))) || '-' ||" +
                                             " lower(hex(substr({1}, 6, 1))) ||" +
                                             " lower(hex(substr({1}, 5, 1))) || '-' ||" +
                                             " lower(hex(substr({1}, 8, 1))) ||" +
                                             " lower(hex(substr({1}, 7, 1))) || '-' ||" +
                                             " lower(hex(substr({1}, 9, 2))) || '-' ||" +
                                             " lower(hex(substr({1}, 11, 6)))" +
                                             " WHERE typeof({1}) == 'blob'";
            // The template reads bytes 4..1, 6..5 and 8..7 reversed and bytes 9 to 16 in order,
            // matching .NET's byte layout for a Guid. For example, blob bytes 01 02 03 04 05 06 07
            // 08 … give text starting "04030201-0605-0807-". Only blob values are changed, so text
            // values stay as they are.
            migrationBuilder.Sql(String.Format(convertBlobToGuid, "T_Application", "ID"));
            migrationBuilder.Sql(String.Format(convertBlobToGuid, "T_Application", "ServerSettingID"));
            migrationBuilder.Sql(String.Format(convertBlobToGuid, "T_ServerSetting", "ID"));
                
            // Swap columns with this hideous thing :')
            // Alter columns is impossible with SQLite where we would consider dropping primary key first
            migrationBuilder.Sql("UPDATE T_Application SET ApplicationID=(lower(hex(randomblob(4))) || \"-\" || lower(hex(randomblob(2))) || \"-\" || lower(hex(randomblob(2))) ||  \"-\" || lower(hex(randomblob(2))) || \"-\" || lower(hex(randomblob(6))))"); // Set ApplicationID to random guid
            // SQLite reads every right-hand side from the row before the update. ID therefore
            // takes the random value just generated, and ApplicationID takes the previous ID.
            migrationBuilder.Sql("UPDATE T_Application SET ID=ApplicationID, ApplicationID=ID"); // Set new ID to old ApplicationID
            // Rows whose ServerSettingID is null get one fixed GUID-shaped text value, so the copy
            // into the NOT NULL column succeeds.
            migrationBuilder.Sql("UPDATE T_Application SET ServerSettingID=(hex(zeroblob(4)) || \"-\" || hex(zeroblob(2)) || \"-\" || hex(zeroblob(2)) ||  \"-\" || hex(zeroblob(2)) || \"-\" || hex(zeroblob(6))) WHERE ServerSettingID IS NULL"); // To not violate ForeignKey
                
            // Since we currently have an integer as PK on the T_ServerSetting and Guid on T_Application we can't make the tables alternate PK on ServerSettingID.
            // Alter column for T_Application-ServerSettingID is also impossible (see comment above), so let us just recreate the table.
            migrationBuilder.CreateTable(
                "T_Application_New",
                column => new
                {
                    ID = column.Column<Guid>(nullable: false),
                    ServerSettingID = column.Column<Guid>(nullable: false),
                    ApplicationID = column.Column<Guid>(nullable: false),
                    Name = column.Column<string>(nullable: true),
                    LastUpdateUtc = column.Column<DateTime>(nullable: false),
                    LastAccessUtc = column.Column<DateTime>(nullable: true),
                },
                constraints: table =>
                {
                    // The unique pair lets the same ApplicationID exist under different servers
                    // but only once per server. A duplicate pair makes the INSERT below fail.
                    table.PrimaryKey("PK_T_Application", x => x.ID);
                    table.UniqueConstraint(
                        "UC_ServerSettingID_ApplicationID",
                        x => new { x.ServerSettingID, x.ApplicationID }
                    );
                });
            // Columns are named on both sides, so the copy does not depend on the column order of
            // the old table.
            migrationBuilder.Sql(
                "INSERT INTO " +
                    "T_Application_New (ID, ServerSettingID, ApplicationID, Name, LastUpdateUtc, LastAccessUtc) " + 
                "SELECT ID, ServerSettingID, ApplicationID, Name, LastUpdateUtc, LastAccessUtc " + 
                "FROM T_Application"
            );
            // The old table is dropped before the rename so the name T_Application is free for the
            // rebuilt table.
            migrationBuilder.DropTable("T_Application");
            migrationBuilder.RenameTable("T_Application_New", newName: "T_Application");
        }

        /// <summary>
        /// Snapshot of the model after this migration. Every Guid key is stored through a string
        /// conversion, matching the text values written in Up.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Warnings 612 and 618 are the compiler's obsolete-member warnings, silenced for the
            // generated model code.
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
                
                // The alternate key uses the same name as the unique constraint created in Up, so
                // the model and the schema agree.
                b.HasAlternateKey("ServerSettingId", "ApplicationId").HasName("UC_ServerSettingID_ApplicationID");
                b.ToTable("T_Application");
                
            });

            // ServerSetting also has a Guid Id stored as a string, which matches the text
            // conversion of T_ServerSetting.ID in Up.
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
