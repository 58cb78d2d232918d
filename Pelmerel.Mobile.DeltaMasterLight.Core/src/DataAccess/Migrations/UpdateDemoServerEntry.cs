/*
 * Rewrites two known T_ServerSetting rows so that their IDs are lowercase text and both point at
 * the same Host. Text comparison in SQLite is case-sensitive by default, so each ID is matched
 * twice: once in its uppercase form and once in lowercase. Each update sets the lowercase ID and
 * the host together. No schema changes, and Down is unsupported.
 */
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.Migrations
{
    [DbContext(typeof(DeltaAppContext))]
    [Migration("20220228103618_UpdateDemoServerEntry")]
    public class UpdateDemoServerEntry : Migration
    {
        /// <summary>
        /// The two fixed IDs identify the rows to update; they are formatted in both cases when
        /// building the WHERE clauses.
        /// </summary>
        private static readonly Guid DemoServerSettingId = new Guid("3AA51EF4-DFBF-4CE0-A286-DADBF6F385DF");
        private static readonly Guid MyDataServerSettingId = new Guid("2EF8BC65-E5D6-411C-B86D-2F1EA630924F");
        /// <summary>
        /// Interpolated directly into SQL as a quoted literal, so the value must not contain a
        /// single quote.
        /// </summary>
        private static readonly string Host = "cloud.demo-server.example/public";

        /// <summary>
        /// The uppercase pass runs first; a row stored as 3AA51EF4-DFBF-… is rewritten to
        /// 3aa51ef4-dfbf-…, and the lowercase pass then matches it again.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Upper case GUID
            migrationBuilder.Sql($"UPDATE T_ServerSetting SET ID='{DemoServerSettingId.ToString().ToLower()}', Host='{Host}' WHERE ID='{DemoServerSettingId.ToString().ToUpper()}'");
            // Same rewrite for the second ID; rows whose ID is already lowercase are not touched
            // by this WHERE clause.
            migrationBuilder.Sql($"UPDATE T_ServerSetting SET ID='{MyDataServerSettingId.ToString().ToLower()}', Host='{Host}' WHERE ID='{MyDataServerSettingId.ToString().ToUpper()}'");

            // Lower case GUID
            migrationBuilder.Sql($"UPDATE T_ServerSetting SET ID='{DemoServerSettingId.ToString().ToLower()}', Host='{Host}' WHERE ID='{DemoServerSettingId.ToString().ToLower()}'");
            // The lowercase pass sets Host on rows that were already lowercase before the
            // migration. For rows converted above, it only repeats the same values.
            migrationBuilder.Sql($"UPDATE T_ServerSetting SET ID='{MyDataServerSettingId.ToString().ToLower()}', Host='{Host}' WHERE ID='{MyDataServerSettingId.ToString().ToLower()}'");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The earlier IDs and hosts are not kept, so the update cannot be reversed.
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Snapshot with string IDs in TEXT columns and DisplayOrder present; ServerSetting still
        /// has both boolean columns and none of the authentication columns.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.21");

            modelBuilder.Entity("Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model.Application", b =>
            {
                b.Property<string>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnName("ID")
                    .HasColumnType("TEXT");

                b.Property<string>("ApplicationId")
                    .IsRequired()
                    .HasColumnName("ApplicationID")
                    .HasColumnType("TEXT");

                b.Property<int>("DisplayOrder")
                    .HasColumnName("DisplayOrder")
                    .HasColumnType("INTEGER");

                b.Property<DateTime?>("LastAccessUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("LastUpdateUtc")
                    .HasColumnType("TEXT");

                b.Property<string>("Name")
                    .HasColumnType("TEXT");

                b.Property<string>("ServerSettingId")
                    .IsRequired()
                    .HasColumnName("ServerSettingID")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.HasAlternateKey("ServerSettingId", "ApplicationId")
                    .HasName("UC_ServerSettingID_ApplicationID");

                b.ToTable("T_Application");
            });

            modelBuilder.Entity("Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model.ServerSetting", b =>
            {
                b.Property<string>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnName("ID")
                    .HasColumnType("TEXT");

                b.Property<bool>("CheckServerCertificate")
                    .HasColumnType("INTEGER");

                b.Property<string>("Host")
                    .HasColumnType("TEXT");

                b.Property<string>("Name")
                    .HasColumnType("TEXT");

                b.Property<bool>("SecureConnection")
                    .HasColumnType("INTEGER");

                b.Property<string>("Username")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.ToTable("T_ServerSetting");
            });
#pragma warning restore 612, 618
        }
    }
}
