/*
 * Fills a drill result with average, minimum and maximum figures for the requested KPI values, and
 * contributes nothing to plain value queries. A drill request is turned into a
 * DrillAggregationsQuery and run through the caching executor supplied to the base class. The
 * aggregates are then copied into the DTO, keyed by value group and value.
 */
#nullable disable
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Helpers;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders;

public class DrillAggregationsProvider(
    ICachingQueryExecutor<DrillAggregationsQuery, DrillAggregationsQueryResult> queryExecutor,
    AnalysisModel model)
    : DataProviderBase<DrillAggregationsQuery, DrillAggregationsQueryResult>(queryExecutor, model)
{
    protected override Task AddDataToValuesAsyncInternal(
        Kpi kpi,
        KpiQueryDto kpiQueryDto,
        KpiValueDto[] kpiValueDtos,
        CancellationToken cancellationToken)
    {
        // Aggregations only matter for drill results, so this path completes at once without
        // touching the DTOs.
        return Task.CompletedTask;
    }

    protected override async Task AddDataToDrillResultAsyncInternal(
        Kpi kpi,
        KpiDrillQueryDto drillQuery,
        KpiDrillResultDto drillResultDto,
        CancellationToken cancellationToken)
    {
        if (drillQuery.ExcludeAggregations)
        {
            return;
        }

        // Keeps only requested ids that exist on the KPI, in the KPI's own group order; for
        // example, a request of [9, 3] with only group 3 defined gives [3], and a null request
        // gives an empty array.
        int[] valueGroupIds =
        [
            .. kpi.ValueGroups.Where(g => drillQuery.ValueGroupIds?.Contains(g.Id) == true).Select(g => g.Id)
        ];

        var groupByStructure = kpi.GetStructure(drillQuery.GroupByStructureId);

        // Without a grouping structure or at least one known value group there is nothing to
        // aggregate, so the DTO is left unchanged.
        if (groupByStructure is null || valueGroupIds.Length == 0)
        {
            return;
        }

        var queryFilters = kpi.GetQueryFilters(drillQuery.StructureFilters);

        var query = new DrillAggregationsQuery
        {
            Kpi = kpi,
            GroupByStructureId = groupByStructure.Id,
            ValueGroupIds = valueGroupIds,
            StructureFilters = queryFilters
        };

        DrillAggregationsQueryResult result = await QueryExecutor.ExecuteAsync(query, cancellationToken);

        if (result is null)
        {
            return;
        }

        drillResultDto.TotalRowCount = result.TotalCount;

        // ValueGroupIds cannot be null here, because a null list yields no ids and the method has
        // already returned.
        var singleGroupValues = kpi.GetValuesByGroupIds(
            drillQuery.ValueGroupIds ?? throw new InvalidOperationException());
        
        foreach (KpiValue value in singleGroupValues)
        {
            KpiDrillAggregateInfoDto aggregateInfoDto = new();

            (var averageKey, var minKey, var maxKey) = value.GetAggregationColumnsAliases(true);

            if (result.ValuesByColumnName.TryGetValue(averageKey, out var averageValue))
            {
                aggregateInfoDto.AverageValue = averageValue;
            }

            if (result.ValuesByColumnName.TryGetValue(minKey, out var minValue))
            {
                aggregateInfoDto.MinValue = minValue;
            }

            if (result.ValuesByColumnName.TryGetValue(maxKey, out var maxValue))
            {
                aggregateInfoDto.MaxValue = maxValue;
            }

            drillResultDto.AggregateInfoByValueId.Add(
                new KpiValueIdDto(value.ValueGroup.Id, value.Id),
                aggregateInfoDto);
        }
    }
}
