/*
 * Declares a check for whether a column exists and a scalar SQL execution that takes an optional
 * cancellation token.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Data.SQLitePCL;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;

public interface ISqlScalarExecutor
{
    bool DoesColumnExist(string tableName, string columnName);
    object ExecuteScalar(string sql, CancellationToken cancellationToken = default);
}
