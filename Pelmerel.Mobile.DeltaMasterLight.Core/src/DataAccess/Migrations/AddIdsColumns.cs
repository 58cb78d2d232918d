/*
 * Adds three columns to T_ServerSetting and removes the same three on downgrade. ServerAuthType is
 * a required integer that defaults to 0, while System and Tenant are nullable text. The snapshot
 * in BuildTargetModel uses SQLite column types: keys and IDs are strings in TEXT columns, booleans
 * are INTEGER and DateTime values are TEXT.
 */
using System;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.Migrations
{
    [DbContext(typeof(DeltaAppContext))]
    [Migration("20230426072021_AddIdsColumns")]
    public class AddIdsColumns : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows need a value for this NOT NULL column, so each one gets 0 when the
            // column is added.
            migrationBuilder.AddColumn<int>(
                name: "ServerAuthType",
                table: "T_ServerSetting",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // Nullable with no default, so every row that existed before the upgrade has NULL
            // here, and likewise in Tenant below.
            migrationBuilder.AddColumn<string>(
                name: "System",
                table: "T_ServerSetting",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Tenant",
                table: "T_ServerSetting",
                type: "TEXT",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The three drops undo Up column by column; any values written to these columns after
            // the upgrade are discarded.
            migrationBuilder.DropColumn(
                name: "ServerAuthType",
                table: "T_ServerSetting");

            migrationBuilder.DropColumn(
                name: "System",
                table: "T_ServerSetting");

            migrationBuilder.DropColumn(
                name: "Tenant",
                table: "T_ServerSetting");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "7.0.0");

            modelBuilder.Entity("Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model.Application", b =>
                {
                    // ValueGeneratedOnAdd on a string key lets EF Core create the value when a new
                    // entity is added without one.
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasColumnName("ID");

                    // IsRequired maps to NOT NULL, as it does for ServerSettingID below; both are
                    // needed because they make up the alternate key.
                    b.Property<string>("ApplicationId")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("ApplicationID");

                    b.Property<int>("DisplayOrder")
                        .HasColumnType("INTEGER")
                        .HasColumnName("DisplayOrder");

                    b.Property<DateTime?>("LastAccessUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("LastUpdateUtc")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("ServerSettingId")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("ServerSettingID");

                    b.HasKey("Id");

                    b.HasAlternateKey("ServerSettingId", "ApplicationId")
                        .HasName("UC_ServerSettingID_ApplicationID");

                    // The null schema argument leaves the table without a schema name, since
                    // SQLite tables have no schemas.
                    b.ToTable("T_Application", (string)null);
                });

            modelBuilder.Entity("Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model.ServerSetting", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasColumnName("ID");

                    b.Property<bool>("CheckServerCertificate")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Host")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<bool>("SecureConnection")
                        .HasColumnType("INTEGER");

                    // HasDefaultValue(0) together with ValueGeneratedOnAdd makes EF Core treat a
                    // CLR value of 0 as unset and leave it out of inserts, so the database default
                    // fills the column.
                    b.Property<int>("ServerAuthType")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    b.Property<string>("System")
                        .HasColumnType("TEXT");

                    b.Property<string>("Tenant")
                        .HasColumnType("TEXT");

                    b.Property<string>("Username")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("T_ServerSetting", (string)null);
                });
        }
    }
}
