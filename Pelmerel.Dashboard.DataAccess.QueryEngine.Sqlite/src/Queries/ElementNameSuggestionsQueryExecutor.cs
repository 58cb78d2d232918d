/*
 * Suggests element names that contain a search term. It unions the name expression of each
 * structure table and filters it with the same LIKE pattern that the element search uses. The
 * executor converts the query itself and runs the SQL as a scalar list, one name per row.
 */
using Pelmerel.Dashboard.DataAccess.QueryEngine.Logging;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries.Search;
using Pelmerel.Data.SQLitePCL;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;

/// <summary>
/// The distinct element names of the structures' tables that contain the search term, in name order.
/// </summary>
public class ElementNameSuggestionsQueryToSqlConverter : QueryToSqlConverter<ElementNameSuggestionsQuery>
{
    public ElementNameSuggestionsQueryToSqlConverter(ElementNameSuggestionsQuery query, ISqlScalarExecutor sqlScalarExecutor, ILogger logger)
        : base(query, sqlScalarExecutor, logger)
    {
    }

    protected override string ConvertInternal()
    {
        // Structures without a table name in their additional info are left out; if none has one,
        // no SQL is made.
        var names = Query.Structures
            .Select(s => (Structure: s, Table: s.GetAdditionalInfo(SqliteAdditionalModelInfo.StructureTableName)))
            .Where(s => s.Table != null)
            .Select(s => $"SELECT {GetElementNameExpression(s.Table!, Query.Language, s.Structure)} AS ElementName FROM {s.Table}")
            .ToList();
        if (names.Count == 0)
        {
            return null;
        }

        // UNION, unlike UNION ALL, drops duplicate names, so a name that occurs in several tables
        // or rows is suggested once.
        var sql = $"SELECT ElementName FROM ({string.Join(" UNION ", names)}) WHERE ElementName LIKE " +
                  Parameter(ElementNameSearchQueryToSqlConverter.LikePattern(Query.SearchTerm)) + @" ESCAPE '\' ORDER BY ElementName";
        // A null, zero or negative Limit adds no LIMIT.
        return Query.Limit is > 0 ? sql + " LIMIT " + Parameter(Query.Limit.Value) : sql;
    }
}

public class ElementNameSuggestionsQueryExecutor : QueryExecutor<ElementNameSuggestionsQuery, ElementNameSuggestionsQueryResult>
{
    public ElementNameSuggestionsQueryExecutor(string databasePath, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(databasePath, taskScheduler, loggerFactory)
    {
    }

    public ElementNameSuggestionsQueryExecutor(SQLiteConnection connection, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(connection, taskScheduler, loggerFactory)
    {
    }

    protected override ElementNameSuggestionsQueryResult Execute(ElementNameSuggestionsQuery query, CancellationToken cancellationToken)
    {
        var converter = new ElementNameSuggestionsQueryToSqlConverter(query, this, Logger);
        var sql = converter.Convert();
        // A null SQL, as when no structure has a table, is logged as a conversion error and gives
        // a null result.
        if (sql == null)
        {
            Logger.LogQueryConversionError();
            return null;
        }

        // Parameters is read after Convert has run. Each scalar in the returned list becomes one
        // suggestion row, in the SQL's name order.
        return new ElementNameSuggestionsQueryResult
        {
            Rows = ExecuteScalarList(sql, cancellationToken, [.. converter.Parameters]).Select(n => new ElementNameSuggestionsQueryResultRow { ElementName = n }).ToList()
        };
    }
}
