using Pelmerel.Data.SQLitePCL;

using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Model;

/// <summary>
/// Base of the readers that load one part of the model over the model reader's connection and may
/// cache what they read.
/// </summary>
internal abstract class ModelPartReader
{
    protected ModelPartReader(SQLiteConnection connection, ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(connection);
        ArgumentNullException.ThrowIfNull(logger);

        Connection = connection;
        Logger = logger;
    }

    protected SQLiteConnection Connection { get; }
    protected ILogger Logger { get; }

    /// <summary>
    /// Drops what the reader cached, so the next call reads the database again.
    /// </summary>
    internal abstract void ClearCache();
}
