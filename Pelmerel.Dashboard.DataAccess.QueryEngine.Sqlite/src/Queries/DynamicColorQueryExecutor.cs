/*
 * Fetches a colour KPI's values for a list of group and value ids and groups the returned rows by
 * element into DynamicColorQueryResultRow objects. The values come either as current values per
 * grouping element or as the history of one value. The converter resolves each id against the KPI
 * first; an id that does not resolve keeps its place as a NULL column, so the columns match the
 * request. In historic mode the executor keys each value by its period id; otherwise it copies
 * every numeric column except the element id.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Data.SQLitePCL;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;

/// <summary>
/// The colour KPI's values for the requested group and value ids, per element of the grouping
/// structure when there is one. An id the colour KPI lacks gets a NULL column under its missing
/// alias ("[1_2]"). With historic data: the one requested value in each of its history periods.
/// </summary>
public class DynamicColorQueryToSqlConverter : QueryToSqlConverter<DynamicColorQuery>
{
    public DynamicColorQueryToSqlConverter(DynamicColorQuery query, ISqlScalarExecutor sqlScalarExecutor, ILogger logger)
        : base(query, sqlScalarExecutor, logger)
    {
    }

    protected override string ConvertInternal()
    {
        // Each requested id is paired with its value, or with null when the KPI lacks the group or
        // the group lacks the value; the array keeps the request order.
        var colorValues = Query.GroupAndValueIds.Select(id => (Id: id, Value: Query.Kpi.GetGroup(id.GroupId)?.GetValue(id.ValueId))).ToArray();
        if (Query.RequestHistoricData)
        {
            // History uses only the first requested id. An empty id list gives a default tuple
            // whose Value is null, so no SQL is made.
            var value = colorValues.FirstOrDefault().Value;
            return value == null ? null : ConvertHistory(value, Query.StructureFilters, Query.GroupByStructureId, Query.AllowedStructureElements);
        }

        // Only groups that resolved are queried, and each only once, even when several requested
        // values share a group.
        var builder = SelectFromKpiQuery(new KpiQuery
        {
            Kpi = Query.Kpi,
            ValueGroupIds = colorValues.Where(v => v.Value != null).Select(v => v.Id.GroupId).Distinct().ToArray(),
            StructureFilters = Query.StructureFilters,
            GroupByStructureId = Query.GroupByStructureId
        });
        if (builder == null)
        {
            return null;
        }

        if (Query.Kpi.GetStructure(Query.GroupByStructureId) != null)
        {
            // The element id column is selected explicitly so that the executor can group the rows
            // by it.
            builder.WithColumn(KpiQueryToSqlConverter.StructureElementIdAlias);
            WhereStructureElementAllowed(builder, Query.AllowedStructureElements);
        }

        foreach (var (id, value) in colorValues)
        {
            var alias = value?.GetMeasureColumnNameAndAlias().MeasureColumnAlias;
            // A resolved value selects its measure alias under the same name, and an unresolved
            // one selects the literal NULL, so every requested id yields a column.
            builder.WithColumn(alias ?? "NULL", alias: alias ?? id.GetMissingDynamicColorAlias());
        }

        return builder.Build();
    }
}

public class DynamicColorQueryExecutor : QueryExecutor<DynamicColorQuery, DynamicColorQueryResult>
{
    public DynamicColorQueryExecutor(string databasePath, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(databasePath, taskScheduler, loggerFactory)
    {
    }

    public DynamicColorQueryExecutor(SQLiteConnection connection, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(connection, taskScheduler, loggerFactory)
    {
    }

    protected override DynamicColorQueryResult Execute(DynamicColorQuery query, CancellationToken cancellationToken)
    {
        var rows = ExecuteRows(new DynamicColorQueryToSqlConverter(query, this, Logger), cancellationToken);
        if (rows == null)
        {
            return null;
        }

        var result = new DynamicColorQueryResult();
        // LINQ GroupBy accepts a null key, so rows without an element id fall into one group.
        foreach (var elementRows in rows.GroupBy(r => Text(r, KpiQueryToSqlConverter.StructureElementIdAlias)))
        {
            var resultRow = new DynamicColorQueryResultRow { StructureElementId = elementRows.Key };
            foreach (var row in elementRows)
            {
                // In historic mode each row holds one period's value. A row whose value is NULL
                // adds no key, and these rows never reach CopyNumbers.
                if (query.RequestHistoricData)
                {
                    // Historic values are keyed by their period id.
                    if (Number(row, QueryToSqlConverter<DynamicColorQuery>.ValueAlias) is { } historicValue)
                    {
                        resultRow.ValuesByColumnName[Text(row, QueryToSqlConverter<DynamicColorQuery>.PeriodAlias)!] = historicValue;
                    }

                    continue;
                }

                // Current values are copied by column alias, leaving out the element id column
                // that serves as the group key.
                CopyNumbers(row, resultRow.ValuesByColumnName, KpiQueryToSqlConverter.StructureElementIdAlias);
            }

            result.Rows.Add(resultRow);
        }

        return result;
    }
}
