using Pelmerel.Dashboard.DataAccess.QueryEngine.Logging;
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Data.SQLitePCL;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;

/// <summary>
/// Runs KpiQueryToSqlConverter's SQL: one row per element of the grouping structure on the requested
/// page, in row number order. Values are not read here; the current data query fills them.
/// </summary>
public class KpiQueryExecutor : QueryExecutor<KpiQuery, KpiQueryResult?>
{
    public KpiQueryExecutor(string databasePath, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(databasePath, taskScheduler, loggerFactory)
    {
    }

    public KpiQueryExecutor(SQLiteConnection connection, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(connection, taskScheduler, loggerFactory)
    {
    }

    protected override KpiQueryResult? Execute(KpiQuery query, CancellationToken cancellationToken)
    {
        var converter = new KpiQueryToSqlConverter(query, this, Logger);
        var rows = ExecuteRows(converter, cancellationToken);
        if (rows == null)
        {
            return null;
        }

        var unitColumn = converter.UnitColumnAlias?.TrimBrackets();
        var result = new KpiQueryResult();
        foreach (var row in rows.OrderBy(r => Number(r, KpiQueryToSqlConverter.RowNumberAlias)))
        {
            var elementId = Text(row, KpiQueryToSqlConverter.StructureElementIdAlias) ?? string.Empty;
            result.Rows.Add(new KpiQueryResultRow
            {
                StructureElementId = elementId,
                ElementDisplayName = Text(row, KpiQueryToSqlConverter.ElementDisplayNameAlias) ?? elementId,
                Unit = unitColumn == null ? null : Text(row, unitColumn),
                RowNumber = (int)(Number(row, KpiQueryToSqlConverter.RowNumberAlias) ?? 0),
                PreviousRowNumber = (int)(Number(row, KpiQueryToSqlConverter.PrevRowNumberAlias) ?? -1),
                NextRowNumber = (int)(Number(row, KpiQueryToSqlConverter.NextRowNumberAlias) ?? -1),
                CorrespondingDashboardId = (int?)Number(row, CommonSqlParts.StructureDataCorrespondingDashboardIdColumnName),
                CorrespondingKpiId = (int?)Number(row, CommonSqlParts.StructureDataCorrespondingKpiIdColumnName)
            });
        }

        // LAG and LEAD give -1 at the ends of the whole ordering, so a neighbour outside the page
        // means more rows before or after it.
        result.HasMoreLowerRowNumbers = result.Rows.Count > 0 && result.Rows[0].PreviousRowNumber != -1;
        result.HasMoreUpperRowNumbers = result.Rows.Count > 0 && result.Rows[^1].NextRowNumber != -1;
        return result;
    }
}
