using System.IO;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess
{
    /// <summary>
    /// Used to create a context at design-time.
    /// </summary>      
    public class
        DesignTimeDeltaAppContextFactory : IDesignTimeDbContextFactory<DeltaAppContext>
    {
        /// <summary>
        /// Creates a new database context.
        /// </summary>
        /// <returns>The database context.</returns>
        public DeltaAppContext CreateDbContext(string[] args)
        {
            // The backslash separator gives a proper path only on Windows. This file is used only
            // by design-time migration tooling and not at app runtime.
            var dbFileName = Directory.GetCurrentDirectory() + "\\" + "Migrations.db";
            var optionsBuilder = new DbContextOptionsBuilder<DeltaAppContext>();
            // SQLite creates this file if it is missing, so migrations can be generated against an
            // empty database.
            optionsBuilder.UseSqlite("Data Source=" + dbFileName);

            return new DeltaAppContext(optionsBuilder.Options);
        }
    }
}
