/*
 * Adds a required integer DisplayOrder column to T_Application and drops it again on downgrade.
 * The snapshot in BuildTargetModel is the model EF Core compares against once this migration is
 * applied. It has two entities, Application and ServerSetting, whose Guid keys are stored as
 * strings.
 */
using System;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.Migrations
{
    [DbContext(typeof(DeltaAppContext))]
    [Migration("20201021094849_AddDisplayOrderToApplication")]
    public class AddDisplayOrderToApplication : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is NOT NULL, so the default of 0 is what fills existing rows; every
            // application present at upgrade time starts with DisplayOrder 0.
            migrationBuilder.AddColumn<int>(
                name: "DisplayOrder",
                table: "T_Application",
                nullable: false,
                defaultValue: 0);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Downgrading drops the column with its values, so any order set after the upgrade is
            // lost.
            migrationBuilder.DropColumn("DisplayOrder", "T_Application");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062");

            modelBuilder.Entity("Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model.Application", b =>
            {
                // HasConversion<string> stores each Guid in a text column, which is why later raw
                // SQL and readers compare and parse these IDs as strings.
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnName("ID")
                    .HasConversion<string>();

                b.Property<Guid>("ApplicationId")
                    .HasColumnName("ApplicationID")
                    .HasConversion<string>();

                b.Property<int>("DisplayOrder")
                    .HasColumnName("DisplayOrder");

                b.Property<DateTime?>("LastAccessUtc");

                b.Property<DateTime>("LastUpdateUtc");

                b.Property<string>("Name");

                b.Property<Guid>("ServerSettingId")
                    .HasColumnName("ServerSettingID")
                    .HasConversion<string>();

                b.HasKey("Id");

                // The alternate key makes the pair (ServerSettingId, ApplicationId) unique, so one
                // ApplicationId may appear once under each server setting but never twice under
                // the same one.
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
