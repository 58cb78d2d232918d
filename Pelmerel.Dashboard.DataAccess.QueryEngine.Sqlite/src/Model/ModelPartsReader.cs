/*
 * Builds three sub-readers that share one connection and logger, so a single ClearCache call
 * clears the caches of all three together.
 */
using Pelmerel.Data.SQLitePCL;

using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Model;

internal sealed class ModelPartsReader : ModelPartReader
{
    internal ModelPartsReader(SQLiteConnection connection, ILogger logger) : base(connection, logger)
    {
        AppInfoReader = new(connection, logger);
        StructureElementReader = new(connection, logger);
        TimeStructureReader = new(connection, logger);
    }

    internal AppInfoReader AppInfoReader { get; }
    internal StructureElementReader StructureElementReader { get; }
    internal TimeStructureReader TimeStructureReader { get; }

    /// <summary>
    /// Extend this list when adding a sub-reader, or its cache will survive a clear.
    /// </summary>
    internal override void ClearCache()
    {
        AppInfoReader.ClearCache();
        StructureElementReader.ClearCache();
        TimeStructureReader.ClearCache();
    }
}
