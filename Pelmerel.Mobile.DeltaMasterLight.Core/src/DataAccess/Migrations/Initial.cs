/*
 * Creates the two local tables T_Application and T_ServerSetting, each keyed by a non-null GUID
 * ID, and Down drops them again. The seed migrations insert into T_ServerSetting, so this one has
 * to run before them, which its earlier migration id ensures. BuildTargetModel records the EF Core
 * model as it stands after these tables exist.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.Migrations
{
    [DbContext(typeof(DeltaAppContext))]
    [Migration("20200115101120_Initial")]
    public class Initial : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ServerSettingID is a nullable GUID with no foreign key constraint, so an application
            // row may have no server setting, and nothing stops it from naming a setting that was
            // deleted.
            migrationBuilder.CreateTable(
                name: "T_Application",
                columns: table => new
                {
                    ID = table.Column<Guid>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    LastUpdateUtc = table.Column<DateTime>(nullable: false),
                    ServerSettingID = table.Column<Guid>(nullable: true),
                    LastAccessUtc = table.Column<DateTime>(nullable: true)
                },
                constraints: table =>
                {
                    // The primary key rejects duplicate IDs, so inserting a row with an ID that is
                    // already present fails.
                    table.PrimaryKey("PK_T_Application", x => x.ID);
                });

            migrationBuilder.CreateTable(
                name: "T_ServerSetting",
                columns: table => new
                {
                    ID = table.Column<Guid>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    Host = table.Column<string>(nullable: true),
                    SecureConnection = table.Column<bool>(nullable: false),
                    CheckServerCertificate = table.Column<bool>(nullable: false),
                    Username = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // The seed migrations insert fixed IDs here; running one again against a table
                    // that already holds its row violates this key.
                    table.PrimaryKey("PK_T_ServerSetting", x => x.ID);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // No constraint links the two tables, so they can be dropped in either order.
            migrationBuilder.DropTable(
                name: "T_Application");

            migrationBuilder.DropTable(
                name: "T_ServerSetting");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062");

            // Entities are named by full type name strings rather than typeof, so this snapshot
            // still compiles if those classes later change or move.
            modelBuilder.Entity("Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model.Application", b =>
                {
                    // ValueGeneratedOnAdd lets EF Core create a GUID when an entity is added
                    // without an ID; the seed rows supply their own.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID");

                    b.Property<DateTime?>("LastAccessUtc");

                    b.Property<DateTime>("LastUpdateUtc");

                    b.Property<string>("Name");

                    // The property name differs from the column name only in the case of "ID", and
                    // HasColumnName is what maps one to the other.
                    b.Property<Guid?>("ServerSettingId")
                        .HasColumnName("ServerSettingID");

                    b.HasKey("Id");

                    b.ToTable("T_Application");
                });

            modelBuilder.Entity("Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model.ServerSetting", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID");

                    // Non-nullable bools match the NOT NULL columns created in Up, while the
                    // string properties stay nullable, as their columns are.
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
