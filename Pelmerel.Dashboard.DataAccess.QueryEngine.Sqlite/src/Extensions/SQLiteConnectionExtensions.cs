/*
 * Reports whether a table has a column by scanning its table info for a case-insensitive name
 * match. TrimBrackets is applied to both names first, so "[SortID]" can be checked against the
 * stored name.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;
using Pelmerel.Data.SQLitePCL;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Extensions;

internal static class SQLiteConnectionExtensions
{
    internal static bool DoesColumnExist(this SQLiteConnection connection, string tableName, string columnName)
    {
        ArgumentNullException.ThrowIfNull(connection);
        ArgumentException.ThrowIfNullOrEmpty(tableName);
        ArgumentNullException.ThrowIfNull(columnName);

        return connection.GetTableInfo(tableName.TrimBrackets()).Any(c => c.Name.Equals(columnName.TrimBrackets(), StringComparison.OrdinalIgnoreCase));
    }
}
