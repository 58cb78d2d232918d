/*
 * Searches element display names across every visible structure of a KPI. It builds one SELECT per
 * structure, joins them with UNION ALL and reads back the structure id, element id and name of
 * each hit. Each part is a KPI query grouped by that structure and limited to the selected value
 * group and period, sorted by name, with the name test added as a WHERE condition. The outer query
 * orders the hits by part position and then by row number, and applies the optional limit.
 */
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries.Search;
using Pelmerel.Data.SQLitePCL;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;

/// <summary>
/// The elements of the KPI's visible structures whose display name contains the search term (or
/// equals it, ignoring case, for Match), among the drill rows of the selected value group and period
/// under the filters; by structure, then by name.
/// </summary>
public class ElementNameSearchQueryToSqlConverter : QueryToSqlConverter<ElementNameSearchQuery>
{
    public ElementNameSearchQueryToSqlConverter(ElementNameSearchQuery query, ISqlScalarExecutor sqlScalarExecutor, ILogger logger)
        : base(query, sqlScalarExecutor, logger)
    {
    }

    protected override string ConvertInternal()
    {
        var parts = new List<string>();
        foreach (var structure in Query.Kpi.Structures.Where(s => s.IsVisible))
        {
            var builder = SelectFromKpiQuery(new KpiQuery
            {
                Kpi = Query.Kpi,
                ValueGroupIds = [Query.SelectedValueGroupId],
                StructureFilters = Query.StructureFilters,
                GroupByStructureId = structure.Id,
                SortParameter = KpiQuerySortParameter.CreateForSortByName(SortType.ByNameAscending),
                SelectedPeriodId = Query.SelectedPeriodId,
                Language = Query.Language
            });
            if (builder == null)
            {
                continue;
            }

            // StructureIndex is the number of parts built so far, so a skipped structure leaves no
            // gap: with structures A, B and C where B yields no query, A gets 0 and C gets 1.
            builder.WithColumn(parts.Count.ToString(System.Globalization.CultureInfo.InvariantCulture), alias: "StructureIndex")
                .WithColumn(structure.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), alias: "StructureId")
                .WithColumn(KpiQueryToSqlConverter.StructureElementIdAlias, alias: "ElementId")
                .WithColumn(KpiQueryToSqlConverter.ElementDisplayNameAlias, alias: "ElementName")
                .WithColumn(KpiQueryToSqlConverter.RowNumberAlias);
            if (Query.SearchOperator == SearchOperator.Match)
            {
                // Match compares the whole display name under NOCASE collation, which folds ASCII
                // letters only, so "abc" matches "ABC".
                builder.WithWhere(KpiQueryToSqlConverter.ElementDisplayNameAlias + " COLLATE NOCASE", Parameter(Query.SearchTerm),
                    SqliteComparisonOperator.Equal, SqliteConditionalLogicalOperator.And, false);
            }
            else
            {
                // Other operators test "contains" with LIKE. The ESCAPE clause makes the
                // backslashes added by LikePattern mark a literal % or _.
                builder.WithWhere(KpiQueryToSqlConverter.ElementDisplayNameAlias, Parameter(LikePattern(Query.SearchTerm)) + @" ESCAPE '\'",
                    SqliteComparisonOperator.Like, SqliteConditionalLogicalOperator.And, false);
            }

            parts.Add(builder.Build());
        }

        if (parts.Count == 0)
        {
            return null;
        }

        // UNION ALL keeps every hit, so an element found in two structures appears once for each.
        // Ordering by StructureIndex and then the row number keeps each structure's name order
        // after the union.
        var sql = $"SELECT * FROM ({string.Join(" UNION ALL ", parts)}) ORDER BY StructureIndex, {KpiQueryToSqlConverter.RowNumberAlias}";
        // A null, zero or negative ResultLimit adds no LIMIT; the limit counts rows over all
        // structures together.
        return Query.ResultLimit is > 0 ? sql + " LIMIT " + Parameter(Query.ResultLimit.Value) : sql;
    }

    /// <summary>
    /// A LIKE pattern for "contains": the term with its \, % and _ escaped, between %.
    /// </summary>
    internal static string LikePattern(string searchTerm)
    {
        // Backslashes are doubled first, or the escapes added for % and _ would be doubled too.
        // Example: 5%_a gives %5\%\_a%.
        return "%" + searchTerm.Replace(@"\", @"\\").Replace("%", @"\%").Replace("_", @"\_") + "%";
    }
}

public class ElementNameSearchQueryExecutor : QueryExecutor<ElementNameSearchQuery, ElementNameSearchQueryResult>
{
    public ElementNameSearchQueryExecutor(string databasePath, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(databasePath, taskScheduler, loggerFactory)
    {
    }

    public ElementNameSearchQueryExecutor(SQLiteConnection connection, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        : base(connection, taskScheduler, loggerFactory)
    {
    }

    protected override ElementNameSearchQueryResult Execute(ElementNameSearchQuery query, CancellationToken cancellationToken)
    {
        var rows = ExecuteRows(new ElementNameSearchQueryToSqlConverter(query, this, Logger), cancellationToken);
        if (rows == null)
        {
            return null;
        }

        // Missing columns fall back to 0 and the empty string, so each returned row gives a
        // complete result row, in query order.
        return new ElementNameSearchQueryResult
        {
            Rows = rows.Select(r => new ElementNameSearchQueryResultRow
            {
                StructureId = (int)(Number(r, "StructureId") ?? 0),
                ElementId = Text(r, "ElementId") ?? string.Empty,
                ElementName = Text(r, "ElementName") ?? string.Empty
            }).ToList()
        };
    }
}
