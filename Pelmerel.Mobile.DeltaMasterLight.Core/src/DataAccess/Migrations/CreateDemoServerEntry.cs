/*
 * Seeds one demo server setting row under a fixed GUID and, when an IKeyStore can be resolved from
 * the MvvmCross container, stores that server's password in the keystore under the GUID's string
 * form. Down reverses both steps: it deletes the row by ID and removes the key. The row goes into
 * T_ServerSetting, which the Initial migration creates; Initial's migration id sorts earlier, so
 * EF Core applies it first. BuildTargetModel repeats the unchanged two-table model because this
 * migration adds data only.
 */
using System;
using Pelmerel.Mobile.Commons.Core.Security;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Acr.UserDialogs;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using MvvmCross;
using Newtonsoft.Json;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.Migrations
{
    [DbContext(typeof(DeltaAppContext))]
    [Migration("20200206123934_CreateDemoUser")]
    public class CreateDemoServerEntry : Migration
    {
        /// <summary>
        /// The same value is the row's primary key and, through ToString(), the keystore key, for
        /// example "3aa51ef4-dfbf-4ce0-a286-dadbf6f385df" in lowercase D format; Up and Down must
        /// use this one value so they touch the same row and entry.
        /// </summary>
        private static readonly Guid Id = new Guid("3AA51EF4-DFBF-4CE0-A286-DADBF6F385DF");

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // InsertData pairs columns with values by position, so these two arrays must keep the
            // same length and order.
            string[] insertKeys = new[] { "ID", "Name", "Host", "SecureConnection", "CheckServerCertificate", "Username" };
            // The name is read from Strings when Up runs, so the stored text is whatever that
            // resource returns at that moment.
            object[] insertValues = new object[] { Id, Strings.DemoServerEntryName, "demo-server.example", true, true, "Demo" };

            migrationBuilder.InsertData(
                                        table: "T_ServerSetting",
                                        columns: insertKeys,
                                        values: insertValues);

            // If no IoC provider exists, the null-conditional gives null instead of a call; the
            // migration then still inserts the row but stores no password.
            var keystore = Mvx.IoCProvider?.Resolve<IKeyStore>();

            if(keystore == null)
            {
                return;
            }

            // InsertData only records an operation that EF Core runs after Up returns, so this key
            // is written before the row exists and outside the migration's database transaction.
            keystore.AddKey(Id.ToString(), "DEMO_PASSWORD_PLACEHOLDER");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Only the row whose ID equals this migration's Id is removed; other server settings
            // stay.
            migrationBuilder.DeleteData(table: "T_ServerSetting", keyColumn: "ID", keyValue: Id);

            var keystore = Mvx.IoCProvider?.Resolve<IKeyStore>();

            // With no keystore the row is still deleted, but any password stored earlier stays in
            // the keystore.
            if (keystore == null)
            {
                return;
            }

            keystore.RemoveKey(Id.ToString());
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // This snapshot matches Initial's because no schema changed; warnings 612 and 618
            // concern obsolete members and are suppressed only around this block.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062");

            modelBuilder.Entity("Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model.Application", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID");

                    b.Property<DateTime?>("LastAccessUtc");

                    b.Property<DateTime>("LastUpdateUtc");

                    b.Property<string>("Name");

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
