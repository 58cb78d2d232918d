/*
 * Maps the ServerSetting and Application entities to the tables T_ServerSetting and T_Application
 * for Entity Framework Core. OnModelCreating sets their keys, column names and string conversions.
 * It also sets the default for the authentication type and keeps some ServerSetting properties out
 * of storage.
 */
using Microsoft.EntityFrameworkCore;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess
{
    using Domain.Services.ApplicationManagement.Model;

    /// <summary>
    /// Our main context to store the DataSet information.
    /// </summary>
    public class DeltaAppContext : DbContext
    {
        /// <summary>
        /// Gets or sets the server settings.
        /// </summary>
        public DbSet<ServerSetting> ServerSettings { get; set; }

        /// <summary>
        /// Gets or sets the applications.
        /// </summary>
        public DbSet<Application> Applications { get; set; }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="options">The options to be used by the database context.</param>
        public DeltaAppContext(DbContextOptions<DeltaAppContext> options)
            : base(options)
        {
        }

        /// <summary>
        /// Performs additional configuration.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder mb)
        {
            mb
                .Entity<ServerSetting>()
                .ToTable("T_ServerSetting");

            mb
                .Entity<ServerSetting>()
                .HasKey(s => s.Id);
            // The key is stored in its string form in the column ID.
            mb
                .Entity<ServerSetting>()
                .Property(i => i.Id)
                .HasColumnName("ID")
                .HasConversion<string>();

            // Password is never written to or read from the table, so an entity loaded from the
            // database has it at its default value.
            mb
                .Entity<ServerSetting>()
                .Ignore(i => i.Password);

            // The database supplies Basic when EF Core leaves this column out of an insert. EF
            // Core does that when the property still holds its type's default value.
            mb
                .Entity<ServerSetting>()
                .Property(i => i.ServerAuthType)
                .HasDefaultValue(ServerAuthType.Basic);

            // OidcData is kept out of the table, so it is not persisted with the setting.
            mb
                .Entity<ServerSetting>()
                .Ignore(i => i.OidcData);

            mb
                .Entity<Application>()
                .ToTable("T_Application");

            mb
                .Entity<Application>()
                .HasKey(s => s.Id);
            mb
                .Entity<Application>()
                .Property(i => i.Id)
                .HasColumnName("ID")
                .HasConversion<string>();
            // The link to a server setting is stored as a string in ServerSettingID.
            mb
                .Entity<Application>()
                .Property(i => i.ServerSettingId)
                .HasColumnName("ServerSettingID")
                .HasConversion<string>();
            mb
                .Entity<Application>()
                .Property(i => i.ApplicationId)
                .HasColumnName("ApplicationID")
                .HasConversion<string>();
            mb
                .Entity<Application>()
                .Property(i => i.DisplayOrder)
                .HasColumnName("DisplayOrder");
            // Together with ServerSettingId, ApplicationId must be unique, so one application
            // cannot be stored twice for the same server setting.
            mb
                .Entity<Application>()
                .HasAlternateKey(i => new {i.ServerSettingId, i.ApplicationId})
                .HasName("UC_ServerSettingID_ApplicationID");
        }
    }
}
