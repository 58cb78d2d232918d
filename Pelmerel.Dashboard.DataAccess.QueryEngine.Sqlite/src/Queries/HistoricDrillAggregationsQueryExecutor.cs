/*
 * Aggregates one value's history into a single row. For each period of the value it builds a KPI
 * query limited to that period, with average, minimum and maximum columns, and then combines the
 * parts. The executor reads that row and copies all its numeric columns into the result, keyed by
 * the period-indexed aliases.
 */
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Data.SQLitePCL;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;

/// <summary>
/// For each history period of the value (at index i of GetPeriods), the average, minimum and maximum
/// of the value over the drill rows of that period, as [Avg_i], [Min_i] and [Max_i], in one row.
/// </summary>
public class HistoricDrillAggregationsQueryToSqlConverter : QueryToSqlConverter<HistoricDrillAggregationsQuery>
{
    public HistoricDrillAggregationsQueryToSqlConverter(HistoricDrillAggregationsQuery query, ISqlScalarExecutor sqlScalarExecutor, ILogger logger)
        : base(query, sqlScalarExecutor, logger)
    {
    }

    protected override string ConvertInternal()
    {
        var alias = Query.Value.GetMeasureColumnNameAndAlias().MeasureColumnAlias;
        // A value with no periods gives no parts and so no SQL.
        var periods = Query.Value.GetPeriods();
        var perPeriod = new List<string>();
        // The loop index, not the period id, names the columns, so two periods give Avg_0, Min_0,
        // Max_0, Avg_1, Min_1 and Max_1.
        for (var periodIndex = 0; periodIndex < periods.Count; periodIndex++)
        {
            var builder = SelectFromKpiQuery(new KpiQuery
            {
                Kpi = Query.Kpi,
                ValueGroupIds = [Query.Value.ValueGroup.Id],
                StructureFilters = Query.StructureFilters,
                GroupByStructureId = Query.GroupByStructureId,
                SelectedPeriodId = periods[periodIndex].Id
            });
            if (builder == null)
            {
                // A single period without a query makes the whole statement null, rather than
                // leaving that period out of the row.
                return null;
            }

            var (averageAlias, minimumAlias, maximumAlias) = periods[periodIndex].GetAggregationColumnsAliases(periodIndex);
            // Each part is wrapped in parentheses so it can serve as a subquery. The parts are
            // later listed in one FROM clause, separated by commas, which joins them side by side.
            perPeriod.Add("(" + builder
                .WithColumn(alias, SqliteAggregationType.Average, alias: averageAlias)
                .WithColumn(alias, SqliteAggregationType.Minimum, alias: minimumAlias)
                .WithColumn(alias, SqliteAggregationType.Maximum, alias: maximumAlias)
                .Build() + ")");
        }

        // Each part gives exactly one row, so joining them gives one row with all periods.
        return perPeriod.Count == 0 ? null : "SELECT * FROM " + string.Join(", ", perPeriod);
    }
}

public class HistoricDrillAggregationsQueryExecutor : QueryExecutor<HistoricDrillAggregationsQuery, HistoricDrillAggregationsQueryResult?>
{
    public HistoricDrillAggregationsQueryExecutor(string databasePath, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(databasePath, taskScheduler, loggerFactory)
    {
    }

    public HistoricDrillAggregationsQueryExecutor(SQLiteConnection connection, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(connection, taskScheduler, loggerFactory)
    {
    }

    protected override HistoricDrillAggregationsQueryResult? Execute(HistoricDrillAggregationsQuery query, CancellationToken cancellationToken)
    {
        // Only the first row is read; no rows, or a null from ExecuteRows, give a null result.
        var row = ExecuteRows(new HistoricDrillAggregationsQueryToSqlConverter(query, this, Logger), cancellationToken)?.FirstOrDefault();
        if (row == null)
        {
            return null;
        }

        var result = new HistoricDrillAggregationsQueryResult();
        // No column is excluded here, so every period's three aggregates are copied under their
        // aliases.
        CopyNumbers(row, result.ValuesByColumnName);

        return result;
    }
}
