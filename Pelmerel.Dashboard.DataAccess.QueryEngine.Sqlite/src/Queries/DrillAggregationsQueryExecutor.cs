/*
 * Builds one SQL statement that aggregates the drill rows of a KPI query, then reads its single
 * row into a DrillAggregationsQueryResult. The converter starts from SelectFromKpiQuery and adds a
 * row count plus three aggregate columns for each value of the requested groups. The executor
 * takes the first row, sets TotalCount from the count column and copies the other numeric columns
 * by alias.
 */
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Data.SQLitePCL;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;

/// <summary>
/// Over all drill rows of the grouping structure: their count (TotalCount) and per value the
/// average, minimum and maximum, e.g. "AVG([_1_1_Sales]) AS [Avg_1_1_Sales]".
/// </summary>
public class DrillAggregationsQueryToSqlConverter : QueryToSqlConverter<DrillAggregationsQuery>
{
    public const string TotalCountAlias = "TotalCount";

    public DrillAggregationsQueryToSqlConverter(DrillAggregationsQuery query, ISqlScalarExecutor sqlScalarExecutor, ILogger logger)
        : base(query, sqlScalarExecutor, logger)
    {
    }

    protected override string ConvertInternal()
    {
        var builder = SelectFromKpiQuery(new KpiQuery
        {
            Kpi = Query.Kpi,
            ValueGroupIds = Query.ValueGroupIds,
            StructureFilters = Query.StructureFilters,
            GroupByStructureId = Query.GroupByStructureId
        });
        if (builder == null)
        {
            return null;
        }

        // COUNT(*) under the TotalCount alias counts the drill rows left after the filters; the
        // executor reads it back by the same constant.
        builder.WithColumn("*", SqliteAggregationType.Count, alias: TotalCountAlias);
        foreach (var value in Query.Kpi.GetValuesByGroupIds(Query.ValueGroupIds))
        {
            var alias = value.GetMeasureColumnNameAndAlias().MeasureColumnAlias;
            // Each value adds three columns over its measure alias, named by
            // GetAggregationColumnsAliases, so two requested values add six columns beside the
            // count.
            var (averageAlias, minimumAlias, maximumAlias) = value.GetAggregationColumnsAliases();
            builder.WithColumn(alias, SqliteAggregationType.Average, alias: averageAlias)
                .WithColumn(alias, SqliteAggregationType.Minimum, alias: minimumAlias)
                .WithColumn(alias, SqliteAggregationType.Maximum, alias: maximumAlias);
        }

        return builder.Build();
    }
}

public class DrillAggregationsQueryExecutor : QueryExecutor<DrillAggregationsQuery, DrillAggregationsQueryResult>
{
    public DrillAggregationsQueryExecutor(string databasePath, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(databasePath, taskScheduler, loggerFactory)
    {
    }

    public DrillAggregationsQueryExecutor(SQLiteConnection connection, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(connection, taskScheduler, loggerFactory)
    {
    }

    protected override DrillAggregationsQueryResult Execute(DrillAggregationsQuery query, CancellationToken cancellationToken)
    {
        // Only the first row is read; a null from ExecuteRows and an empty result both end in a
        // null result.
        var row = ExecuteRows(new DrillAggregationsQueryToSqlConverter(query, this, Logger), cancellationToken)?.FirstOrDefault();
        if (row == null)
        {
            return null;
        }

        // A NULL count becomes 0. The count alias is left out of the copy below, so
        // ValuesByColumnName holds only the per-value aggregates.
        var result = new DrillAggregationsQueryResult { TotalCount = (int)(Number(row, DrillAggregationsQueryToSqlConverter.TotalCountAlias) ?? 0) };
        // Aggregates over no rows are NULL and are left out.
        CopyNumbers(row, result.ValuesByColumnName, DrillAggregationsQueryToSqlConverter.TotalCountAlias);

        return result;
    }
}
