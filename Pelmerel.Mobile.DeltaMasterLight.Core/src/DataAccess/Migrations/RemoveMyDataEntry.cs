/*
 * Entity Framework Core migration for DeltaAppContext that deletes one fixed server setting row
 * from T_ServerSetting and records the model as it stands afterwards. It changes data only, leaves
 * the schema as is, and cannot be reverted.
 */
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Core.DataAccess;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.Migrations;

[DbContext(typeof(DeltaAppContext))]
[Migration("20241125150200_RemoveMyDataEntry")]
public class RemoveMyDataEntry : Migration
{
    /// <summary>
    /// Identifies the single row that Up deletes; only its lower-case string form is used.
    /// </summary>
    private static readonly Guid MyDataServerSettingId = new Guid("2EF8BC65-E5D6-411C-B86D-2F1EA630924F");

    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Guid.ToString gives the hyphenated form, which is lower-cased to match IDs stored as
        // lower-case TEXT; SQLite compares text case-sensitively by default, so a differently
        // cased key would match no row.
        migrationBuilder.DeleteData(
            table: "T_ServerSetting",
            keyColumn: "ID",
            keyValue: MyDataServerSettingId.ToString().ToLower());
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The deleted row's values are not kept anywhere, so Down cannot restore it; reverting to
        // an earlier migration stops here with NotSupportedException.
        throw new NotSupportedException();
    }

    /// <inheritdoc />
    protected override void BuildTargetModel(ModelBuilder modelBuilder)
    {
        // Describes the model after this migration; deleting a row changes neither entity, so both
        // keep their existing columns and keys.
        modelBuilder
            .HasAnnotation("ProductVersion", "8.0.10");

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

                // Unique pair under an explicit constraint name: a server setting can hold a given
                // application ID at most once.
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

                // The database default of 0 fills the column when an insert leaves it out;
                // ValueGeneratedOnAdd tells Entity Framework Core the value may come from the
                // database on insert.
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
