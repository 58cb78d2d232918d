/*
 * Removes CheckServerCertificate and SecureConnection from T_ServerSetting. Down adds both back as
 * NOT NULL INTEGER booleans defaulting to false, so a downgrade restores the columns but not their
 * values. The snapshot in BuildTargetModel is the ServerSetting shape after removal: Host, Name,
 * ServerAuthType, System, Tenant and Username.
 */
using System;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DeltaAppContext))]
    [Migration("20240628120544_RemoveConnectionSecurityColumns")]
    public class RemoveConnectionSecurityColumns : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards each row's stored flag; no other column keeps a copy,
            // so Up is lossy in this respect.
            migrationBuilder.DropColumn(
                name: "CheckServerCertificate",
                table: "T_ServerSetting");

            migrationBuilder.DropColumn(
                name: "SecureConnection",
                table: "T_ServerSetting");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // After a downgrade, every row has false in both columns, whatever it held before Up
            // ran, because the defaults are the only source of values.
            migrationBuilder.AddColumn<bool>(
                name: "CheckServerCertificate",
                table: "T_ServerSetting",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // Same pattern as the column above: the default false is required because the column
            // is NOT NULL and existing rows need a value.
            migrationBuilder.AddColumn<bool>(
                name: "SecureConnection",
                table: "T_ServerSetting",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <summary>
        /// The snapshot no longer lists the two boolean properties. Any entity code that still maps
        /// them would make EF Core see a model difference against this migration.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.6");

            modelBuilder.Entity("Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model.Application", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasColumnName("ID");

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

                    b.ToTable("T_Application", (string)null);
                });

            modelBuilder.Entity("Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model.ServerSetting", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasColumnName("ID");

                    b.Property<string>("Host")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    // Kept as defined in the migration that added it: 0 is the database default
                    // and is left out of inserts when the property holds 0.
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

                    // Table name is unchanged, and there is no schema name, as SQLite requires.
                    b.ToTable("T_ServerSetting", (string)null);
                });
        }
    }
}
