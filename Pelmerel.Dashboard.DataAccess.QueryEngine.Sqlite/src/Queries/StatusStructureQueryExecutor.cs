/*
 * Lists the status numbers and their display names for a status value. The converter builds a
 * SELECT over the status table named in the value's model info, and it checks the database for a
 * localized name column. The executor reads the aliased columns back into result rows in id order.
 */
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Extensions;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Data.SQLitePCL;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;

/// <summary>
/// The texts of a status value's status table: each status number ([ID]) with its name in the query
/// language when the table has that name column, else [Name].
/// </summary>
public class StatusStructureQueryToSqlConverter : QueryToSqlConverter<StatusStructureQuery>
{
    public StatusStructureQueryToSqlConverter(StatusStructureQuery query, ISqlScalarExecutor sqlScalarExecutor, ILogger logger)
        : base(query, sqlScalarExecutor, logger)
    {
    }

    protected override string ConvertInternal()
    {
        var table = Query.KpiValue.GetAdditionalInfo(SqliteAdditionalModelInfo.StatusStructureTableName);
        // A value without a status table has no SQL.
        if (table == null)
        {
            return null;
        }

        var name = Column(table, CommonSqlParts.StatusStructureNameColumnName);
        // The column check asks the database at conversion time. COALESCE then falls back to
        // [Name] row by row wherever the localized text is NULL.
        if (Query.Language != null && SqlScalarExecutor.DoesColumnExist(table, Query.Language.GetLocalizationColumn()))
        {
            name = $"COALESCE({Column(table, Query.Language.GetLocalizationColumn())}, {name})";
        }

        // The aliases Value and Name must match the names Execute reads.
        return new SqliteSqlBuilder().FromTable(table)
            .WithColumn(Column(table, CommonSqlParts.StatusStructureIdColumnName), alias: "Value")
            .WithColumn(name, alias: "Name")
            .OrderBy(Column(table, CommonSqlParts.StatusStructureIdColumnName))
            .Build();
    }
}

public class StatusStructureQueryExecutor : QueryExecutor<StatusStructureQuery, StatusStructureQueryResult>
{
    public StatusStructureQueryExecutor(string databasePath, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(databasePath, taskScheduler, loggerFactory)
    {
    }

    public StatusStructureQueryExecutor(SQLiteConnection connection, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(connection, taskScheduler, loggerFactory)
    {
    }

    protected override StatusStructureQueryResult Execute(StatusStructureQuery query, CancellationToken cancellationToken)
    {
        var rows = ExecuteRows(new StatusStructureQueryToSqlConverter(query, this, Logger), cancellationToken);
        // A null from ExecuteRows is returned as is, so callers get null rather than an empty
        // result.
        if (rows == null)
        {
            return null;
        }

        // An [ID] read as NULL becomes 0, while Name may stay null. Row order follows the ORDER BY
        // on [ID].
        return new StatusStructureQueryResult
        {
            Rows = rows.Select(r => new StatusStructureQueryResultRow { Value = (int)(Number(r, "Value") ?? 0), Name = Text(r, "Name") }).ToList()
        };
    }
}
