/*
 * Fetches a value's history for sparklines. The converter unions one KPI query per history period
 * and tags each with its period id as a bound parameter. The executor runs that SQL and regroups
 * the flat rows into one row per structure element, with a value slot per period. Both the element
 * filter and the period tag travel as ? parameters collected while converting.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Data.SQLitePCL;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;

/// <summary>
/// The history of one value: its figure in each period of GetPeriods, per element of the grouping
/// structure when there is one.
/// </summary>
public class SparklineQueryToSqlConverter : QueryToSqlConverter<SparklineQuery>
{
    public SparklineQueryToSqlConverter(SparklineQuery query, ISqlScalarExecutor sqlScalarExecutor, ILogger logger)
        : base(query, sqlScalarExecutor, logger)
    {
    }

    protected override string ConvertInternal()
    {
        // A null from ConvertHistory means there is no SQL. That happens when the value has no
        // history periods, or when a period's KPI query asks for nothing.
        return ConvertHistory(Query.Value, Query.StructureFilters, Query.GroupByStructureId, Query.AllowedStructureElements);
    }
}

public class SparklineQueryExecutor : QueryExecutor<SparklineQuery, SparklineQueryResult>
{
    public SparklineQueryExecutor(string databasePath, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(databasePath, taskScheduler, loggerFactory)
    {
    }

    public SparklineQueryExecutor(SQLiteConnection connection, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(connection, taskScheduler, loggerFactory)
    {
    }

    protected override SparklineQueryResult Execute(SparklineQuery query, CancellationToken cancellationToken)
    {
        var rows = ExecuteRows(new SparklineQueryToSqlConverter(query, this, Logger), cancellationToken);
        if (rows == null)
        {
            return null;
        }

        // One result row per element (one without grouping), holding every period in the order of
        // GetPeriods; a period without data has no value.
        var periods = query.Value.GetPeriods();
        // Distinct keeps first-seen order, so elements appear in the order their rows first
        // appear. An element with no rows in any period gets no result row.
        var elementIds = query.Kpi.GetStructure(query.GroupByStructureId) == null
            ? [null]
            : rows.Select(r => Text(r, KpiQueryToSqlConverter.StructureElementIdAlias)).Distinct().ToList();
        var result = new SparklineQueryResult();
        foreach (var elementId in elementIds)
        {
            var elementRows = rows.Where(r => Text(r, KpiQueryToSqlConverter.StructureElementIdAlias) == elementId).ToList();
            // A period with no matching row gives null through FirstOrDefault. For example,
            // periods P1, P2 and P3 with rows only for P1 and P3 give [v1, null, v3].
            result.Rows.Add(new SparklineQueryResultRow
            {
                StructureElementId = elementId,
                HistoricKpiValues = periods.Select(p => new SparklineQueryHistoricKpiValue
                {
                    Period = p,
                    Value = elementRows.Where(r => Text(r, QueryToSqlConverter<SparklineQuery>.PeriodAlias) == p.Id)
                        .Select(r => Number(r, QueryToSqlConverter<SparklineQuery>.ValueAlias)).FirstOrDefault()
                }).ToList()
            });
        }

        return result;
    }
}
