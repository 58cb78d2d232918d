/*
 * Fills a drill result with historic average, minimum and maximum figures for each requested KPI
 * value that has history data, and adds nothing to plain value queries. For every matching value
 * it builds one query, runs it through the caching executor inherited from the base class, and
 * maps the result columns back to that value's periods by alias. Aliases come from each period's
 * position in GetPeriods(), so the order of that list decides which columns a period reads.
 */
using System.Diagnostics.CodeAnalysis;
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Exceptions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders
{
    public class HistoricDrillAggregationsProvider : DataProviderBase<HistoricDrillAggregationsQuery, HistoricDrillAggregationsQueryResult?>
    {
        public HistoricDrillAggregationsProvider(ICachingQueryExecutor<HistoricDrillAggregationsQuery, HistoricDrillAggregationsQueryResult?> queryExecutor, AnalysisModel model) : base(queryExecutor, model)
        {
        }

        /// <summary>
        /// Value queries get no historic aggregates; the completed task meets the base class
        /// contract without doing any work.
        /// </summary>
        protected override Task AddDataToValuesAsyncInternal(Kpi kpi, KpiQueryDto kpiQueryDto, KpiValueDto[] kpiValueDtos, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        protected override async Task AddDataToDrillResultAsyncInternal(Kpi kpi, KpiDrillQueryDto drillQuery, KpiDrillResultDto drillResultDto, CancellationToken cancellationToken)
        {
            // When the caller asks to skip aggregations, no queries run and
            // HistoricAggregateInfoByValueId is left untouched.
            if (drillQuery.ExcludeAggregations)
            {
                return;
            }

            // A null ValueGroupIds makes the comparison false, so no value matches and nothing is
            // queried.
            foreach (var value in kpi.Values.Where(v => v.HasHistoryData && drillQuery.ValueGroupIds?.Contains(v.ValueGroup.Id) == true))
            {
                var query = new HistoricDrillAggregationsQuery
                {
                    Kpi = kpi,
                    Value = value,
                    GroupByStructureId = drillQuery.GroupByStructureId,
                    StructureFilters = kpi.GetQueryFilters(drillQuery.StructureFilters)
                };

                var result = await QueryExecutor.ExecuteAsync(query, cancellationToken);

                // A null result leaves this value out of HistoricAggregateInfoByValueId entirely
                // instead of adding an empty map.
                if (result != null)
                {
                    var kpiValueId = new KpiValueIdDto(value.ValueGroup.Id, value.Id);
                    var aggregatesInfos = new Dictionary<string, KpiDrillAggregateInfoDto>();

                    // The map is registered before it is filled, so the period entries added below
                    // reach the result through the same reference.
                    drillResultDto.HistoricAggregateInfoByValueId.Add(kpiValueId, aggregatesInfos);

                    var periods = value.GetPeriods();

                    for (var periodIndex = 0; periodIndex < periods.Count; periodIndex++)
                    {
                        var aggregate = new KpiDrillAggregateInfoDto();

                        // Aliases depend on the period's position: the third period asks for the
                        // names built from index 2.
                        var (averageColName, minColName, maxColName) = periods[periodIndex].GetAggregationColumnsAliases(periodIndex, true);

                        // A missing column leaves that property at its default, so a period can
                        // carry only some of its aggregates.
                        if (result.ValuesByColumnName.TryGetValue(averageColName, out var averageValue))
                        {
                            aggregate.AverageValue = averageValue;
                        }
                        if (result.ValuesByColumnName.TryGetValue(minColName, out var minValue))
                        {
                            aggregate.MinValue = minValue;

                        }
                        if (result.ValuesByColumnName.TryGetValue(maxColName, out var maxValue))
                        {
                            aggregate.MaxValue = maxValue;
                        }
                        // Periods are keyed by their Id, and Dictionary.Add throws if two periods
                        // share an Id.
                        aggregatesInfos.Add(periods[periodIndex].Id, aggregate);


                    }
                }

            }
        }
    }
}
