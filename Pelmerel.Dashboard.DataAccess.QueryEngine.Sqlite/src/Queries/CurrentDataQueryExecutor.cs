/*
 * Turns a current data query into SQL over the KPI query's drill rows, then reads the rows back as
 * one result row per grouping element. The converter starts from SelectFromKpiQuery and narrows
 * the rows to the allowed elements. The executor runs that SQL and, for each value of the
 * requested groups, copies the value's measure column into the result row, and its switch status
 * as well where one is present.
 */
using Pelmerel.Dashboard.DataAccess.QueryEngine.Logging;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Data.SQLitePCL;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;

/// <summary>
/// The values of the groups aggregated over the filtered data, per element of the grouping structure
/// when there is one (limited to the allowed elements), else in one row.
/// </summary>
public class CurrentDataQueryToSqlConverter : QueryToSqlConverter<CurrentDataQuery>
{
    public CurrentDataQueryToSqlConverter(CurrentDataQuery query, ISqlScalarExecutor sqlScalarExecutor, ILogger logger)
        : base(query, sqlScalarExecutor, logger)
    {
    }

    protected override string ConvertInternal()
    {
        // A null ValueGroupIds becomes an empty list here, and again in Execute, so the SQL and
        // the column reading work from the same set of values.
        var builder = SelectFromKpiQuery(new KpiQuery
        {
            Kpi = Query.Kpi,
            ValueGroupIds = Query.ValueGroupIds ?? [],
            StructureFilters = Query.StructureFilters,
            GroupByStructureId = Query.GroupByStructureId
        });
        if (builder == null)
        {
            return null;
        }

        // The allowed-element restriction is added only when the KPI has the grouping structure;
        // without one there is a single row and no element to test.
        if (Query.Kpi.GetStructure(Query.GroupByStructureId) != null)
        {
            WhereStructureElementAllowed(builder, Query.AllowedStructureElements);
        }

        return builder.Build();
    }
}

public class CurrentDataQueryExecutor : QueryExecutor<CurrentDataQuery, CurrentDataQueryResult>
{
    public CurrentDataQueryExecutor(string databasePath, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(databasePath, taskScheduler, loggerFactory)
    {
    }

    public CurrentDataQueryExecutor(SQLiteConnection connection, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(connection, taskScheduler, loggerFactory)
    {
    }

    protected override CurrentDataQueryResult Execute(CurrentDataQuery query, CancellationToken cancellationToken)
    {
        var rows = ExecuteRows(new CurrentDataQueryToSqlConverter(query, this, Logger), cancellationToken);
        if (rows == null)
        {
            return null;
        }

        var values = query.Kpi.GetValuesByGroupIds(query.ValueGroupIds ?? []);
        var replaceNullByZero = query.Kpi.GetAdditionalInfo<bool>(SqliteAdditionalModelInfo.ReplaceNullByZero);
        var result = new CurrentDataQueryResult();
        foreach (var row in rows)
        {
            var resultRow = new CurrentDataQueryResultRow { StructureElementId = Text(row, KpiQueryToSqlConverter.StructureElementIdAlias) };
            foreach (var value in values)
            {
                var alias = value.GetMeasureColumnNameAndAlias(true).MeasureColumnAlias;
                var number = Number(row, alias);
                // Every value's alias is set in the row even when its column is NULL: it then
                // holds 0 if the KPI's ReplaceNullByZero info is true, else null.
                resultRow.ValuesByColumnName[alias] = number ?? (replaceNullByZero ? 0 : null);

                var switchAlias = value.GetSwitchExpressionAlias(true);
                // A switch status is stored, cast to int, only when its column is not NULL, so a
                // missing key means no status rather than 0.
                if (Number(row, switchAlias) is { } switchStatus)
                {
                    resultRow.KpiSwitchStatusByColumnName[switchAlias] = (int)switchStatus;
                }
            }

            result.Rows.Add(resultRow);
        }

        return result;
    }
}
