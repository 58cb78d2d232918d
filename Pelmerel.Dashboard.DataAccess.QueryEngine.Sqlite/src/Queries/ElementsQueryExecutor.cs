/*
 * Looks up the display names of a set of element ids in one structure table and returns them as id
 * and name pairs. The converter builds one SELECT with an IN list over the structure id column.
 * The executor maps each returned row, using the empty string for a NULL id or name.
 */
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Data.SQLitePCL;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;

/// <summary>
/// The display names of the given elements, from the structure table.
/// </summary>
public class ElementsQueryToSqlConverter : QueryToSqlConverter<ElementsQuery>
{
    public ElementsQueryToSqlConverter(ElementsQuery query, ISqlScalarExecutor sqlScalarExecutor, ILogger logger)
        : base(query, sqlScalarExecutor, logger)
    {
    }

    protected override string ConvertInternal()
    {
        var table = Query.Structure.GetAdditionalInfo(SqliteAdditionalModelInfo.StructureTableName);
        // No SQL is built when the structure has no table name or when no ids are requested, which
        // avoids an empty IN list.
        if (table == null || Query.ElementIds.Count == 0)
        {
            return null;
        }

        // Ids that are not in the table give no row, so the result can hold fewer elements than
        // were requested.
        return new SqliteSqlBuilder().FromTable(table)
            .WithColumn(Column(table, CommonSqlParts.StructureIdColumnName), alias: "Id")
            .WithColumn(GetElementNameExpression(table, Query.Language, Query.Structure), alias: "DisplayName")
            .WithWhere(Column(table, CommonSqlParts.StructureIdColumnName), ParameterList(Query.ElementIds),
                SqliteComparisonOperator.In, SqliteConditionalLogicalOperator.And, false)
            .Build();
    }
}

public class ElementsQueryExecutor : QueryExecutor<ElementsQuery, ElementsQueryResult>
{
    public ElementsQueryExecutor(string databasePath, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(databasePath, taskScheduler, loggerFactory)
    {
    }

    public ElementsQueryExecutor(SQLiteConnection connection, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(connection, taskScheduler, loggerFactory)
    {
    }

    protected override ElementsQueryResult Execute(ElementsQuery query, CancellationToken cancellationToken)
    {
        var rows = ExecuteRows(new ElementsQueryToSqlConverter(query, this, Logger), cancellationToken);
        // A null from ExecuteRows gives a null result, not an empty list.
        if (rows == null)
        {
            return null;
        }

        return new ElementsQueryResult
        {
            Elements = rows.Select(r => new ElementsQueryResultRow { Id = Text(r, "Id") ?? string.Empty, DisplayName = Text(r, "DisplayName") ?? string.Empty }).ToList()
        };
    }
}
