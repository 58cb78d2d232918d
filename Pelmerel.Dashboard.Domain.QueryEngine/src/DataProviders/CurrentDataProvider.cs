/*
 * Fills KPI value DTOs with current figures fetched through a caching query executor, both for a
 * plain KPI view and for the rows of a drill result. Each path builds a CurrentDataQuery from the
 * KPI and the requested filters, runs it, then copies result columns onto matching DTOs by the
 * measure column alias of each KpiValue. DTOs are changed in place. Anything without a matching
 * DTO, column or row keeps its existing value. Null and cancellation checks run in the base class
 * before either method is entered.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System;

using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders;

/// <summary>
/// Provides calculated KpiValue data to be merged with certain DTO types.
/// </summary>
public class CurrentDataProvider : DataProviderBase<CurrentDataQuery, CurrentDataQueryResult>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CurrentDataProvider"/> class.
    /// </summary>
    /// <param name="queryExecutor">The query executor.</param>
    /// <param name="model">The <see cref="AnalysisModel"/>.</param>
    public CurrentDataProvider(ICachingQueryExecutor<CurrentDataQuery, CurrentDataQueryResult> queryExecutor, AnalysisModel model)
        : base(queryExecutor, model)
    {
    }

    /// <inheritdoc />
    protected override async Task AddDataToValuesAsyncInternal(Kpi kpi, KpiQueryDto kpiQueryDto, KpiValueDto[] kpiValueDtos, CancellationToken cancellationToken)
    {
        // Queries every visible value group of the KPI with no GroupByStructureId, unlike the
        // drill query below.
        var query = new CurrentDataQuery
        {
            Kpi = kpi,
            ValueGroupIds = [.. kpi.VisibleValueGroups.Select(g => g.Id)],
            StructureFilters = kpi.GetQueryFilters(kpiQueryDto.Filters),
        };

        var queryResult = await QueryExecutor.ExecuteAsync(query, cancellationToken);

        // A null result or an empty row set returns early, leaving every DTO as it was.
        if (queryResult is null || !queryResult.Rows.Any())
        {
            // Query returned no results, there is nothing to update.
            return;
        }

        var kpiValues = kpi.GetValuesByGroupIds(query.ValueGroupIds);
        // Only this first row is read. Any further rows are ignored.
        var currentValueRow = queryResult.Rows.First();

        foreach (var kpiValue in kpiValues)
        {
            // A KpiValue with no DTO matching both its value id and group id is skipped, not
            // added.
            var valueDto = FindKpiValueDto(kpiValueDtos, kpiValue);
            if (valueDto is null)
            {
                continue;
            }

            var columnAlias = kpiValue.GetMeasureColumnNameAndAlias(true).MeasureColumnAlias;

            // An empty alias, or a column the row does not contain, leaves the DTO value
            // untouched.
            if (!string.IsNullOrEmpty(columnAlias) && currentValueRow.ValuesByColumnName.TryGetValue(columnAlias, out var queryValue))
            {
                valueDto.Value = queryValue;
            }
        }
    }

    /// <inheritdoc />
    protected override async Task AddDataToDrillResultAsyncInternal(Kpi kpi, KpiDrillQueryDto drillQuery, KpiDrillResultDto drillResultDto, CancellationToken cancellationToken)
    {
        // Keeps only ids that are both requested and owned by this KPI, in the KPI's order. A null
        // ValueGroupIds gives an empty array, so the early return below also keeps the later
        // null-coalescing throw from being reached.
        var kpiValueGroupIds = kpi.ValueGroups.Where(g => drillQuery.ValueGroupIds?.Contains(g.Id) == true).Select(g => g.Id).ToArray();
        var groupByStructure = kpi.GetStructure(drillQuery.GroupByStructureId);

        // Without a known grouping structure or at least one matching value group there is nothing
        // to query.
        if (groupByStructure is null || kpiValueGroupIds.Length == 0)
        {
            return;
        }

        var queryFilters = kpi.GetQueryFilters(drillQuery.StructureFilters);

        // Passes the structure element ids already present in the drill rows as
        // AllowedStructureElements, alongside the grouping structure and filters.
        var query = new CurrentDataQuery
        {
            Kpi = kpi,
            GroupByStructureId = groupByStructure.Id,
            ValueGroupIds = kpiValueGroupIds,
            StructureFilters = queryFilters,
            AllowedStructureElements = [.. drillResultDto.Rows.Select(r => r.StructureElement.Id)],
        };


        var queryResult = await QueryExecutor.ExecuteAsync(query, cancellationToken);

        // Unlike the values path, an empty row set is not checked here; the loop below then simply
        // does nothing.
        if (queryResult is null)
        {
            return;
        }

        // We could use the query grouping here. Due to theoretically duplicate structureElements, it would significantly complicate things, so we'll leave it as it is.

        var kpiValues = kpi.GetValuesByGroupIds(drillQuery.ValueGroupIds ?? throw new InvalidOperationException());

        foreach (var row in queryResult.Rows)
        {
            // Linear search per result row. With duplicate structure element ids the first drill
            // row wins and the others receive no values.
            var drillResultRow = drillResultDto.Rows.FirstOrDefault(dr => dr.StructureElement.Id == row.StructureElementId);

            if (drillResultRow is null)
            {
                continue;
            }

            foreach (var kpiValue in kpiValues)
            {
                // Same alias lookup as the values path; an empty alias or missing column skips
                // this KpiValue for this row.
                var columnAlias = kpiValue.GetMeasureColumnNameAndAlias(true).MeasureColumnAlias;
                if (!string.IsNullOrEmpty(columnAlias) && row.ValuesByColumnName.TryGetValue(columnAlias, out var queryValue))
                {
                    var valueDto = FindKpiValueDto(drillResultRow.KpiValues, kpiValue);

                    if (valueDto is not null)
                    {
                        valueDto.Value = queryValue;

                        if (valueDto.IsPercentageAdjustmentRequired)
                        {
                            // Percentage-flagged DTOs store the raw query value divided by 100,
                            // e.g. 200 becomes 2.
                            valueDto.Value /= 100;
                        }

                        // The switch status is looked up by the switch expression alias. A status
                        // of 1 marks the switch active and any other number inactive. A missing
                        // entry leaves IsKpiSwitchActive unchanged.
                        if (row.KpiSwitchStatusByColumnName.Count > 0
                            && row.KpiSwitchStatusByColumnName.TryGetValue(kpiValue.GetSwitchExpressionAlias(true), out var switchStatus))
                        {
                            valueDto.IsKpiSwitchActive = switchStatus == 1;
                        }
                    }
                }
            }
        }
    }
}
