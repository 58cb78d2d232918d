/*
 * Fills KPI value DTOs with historic (sparkline) series, both for a plain KPI query and for each
 * row of a drill result. For every KPI value that has history data, it builds a SparklineQuery and
 * runs it through the base class's caching executor. The returned historic values are then mapped
 * to HistoricKpiValueDto entries with localized periods. In drill mode the query is grouped by
 * structure, and drill rows missing from the result get period-only placeholder entries instead.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using System.Globalization;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders;

public class SparklineDataProvider :
    DataProviderBase<SparklineQuery, SparklineQueryResult>
{
    public SparklineDataProvider(
        ICachingQueryExecutor<SparklineQuery, SparklineQueryResult> sparklineQueryExecutor,
        AnalysisModel model)
        : base(sparklineQueryExecutor, model)
    {
    }
    
    protected override async Task AddDataToValuesAsyncInternal(Kpi kpi,
        KpiQueryDto kpiQueryDto,
        KpiValueDto[] kpiValueDtos,
        CancellationToken cancellationToken)
    {
        // One query is issued per value that has history data; values without it are never queried
        // and keep whatever the DTO already holds.
        var sparklineValues = kpi.Values
            .Where(v => v.HasHistoryData);

        foreach (var kpiValue in sparklineValues)
        {
            var query = new SparklineQuery
            {
                Kpi = kpi,
                Value = kpiValue,
                StructureFilters = kpi.GetQueryFilters(kpiQueryDto.Filters)
            };

            // A null result or one with no rows leaves the DTO untouched. Only the first row is
            // read, since this query sets no GroupByStructureId.
            if (await QueryExecutor.ExecuteAsync(query, cancellationToken) is { } result && result.Rows.Any())
            {
                var kpiValueDto = FindKpiValueDto(kpiValueDtos, kpiValue);
                if (kpiValueDto is { })
                {
                    // Percentage adjustment is always off on this path; only the drill path uses
                    // the DTO's own flag.
                    kpiValueDto.SetHistoricData(
                        result.Rows.First().HistoricKpiValues.Select(v => MapHistoricKpiValue(v, false,
                            kpiQueryDto.Language))
                    );
                }
            }
        }
    }

    protected override async Task AddDataToDrillResultAsyncInternal(Kpi kpi, 
        KpiDrillQueryDto drillQuery, 
        KpiDrillResultDto drillResultDto, 
        CancellationToken cancellationToken)
    {
        // If ValueGroupIds is null, the null-conditional gives null, the comparison with true
        // fails, and no value is processed.
        var values = kpi.Values
            .Where(v => v.HasHistoryData && drillQuery.ValueGroupIds?.Contains(v.ValueGroup.Id) == true);
        
        foreach (var value in values)
        {
            var query = new SparklineQuery
            {
                Kpi = kpi,
                Value = value,
                StructureFilters = kpi.GetQueryFilters(drillQuery.StructureFilters),
                GroupByStructureId = drillQuery.GroupByStructureId,
                AllowedStructureElements = drillResultDto.Rows.Select(r => r.StructureElement.Id).ToList()
            };
            if (await QueryExecutor.ExecuteAsync(query, cancellationToken) is { } result)
            {
                var periods = value.GetPeriods();
                foreach (var drillDto in drillResultDto.Rows)
                {
                    var drillValue = FindKpiValueDto(drillDto.KpiValues, value);

                    if (drillValue is { })
                    {
                        // A null Rows collection also yields null here and sends every row to the
                        // placeholder branch.
                        var sparklineRow = result.Rows?.FirstOrDefault(r => r.StructureElementId == drillDto.StructureElement.Id);
                        
                        if (sparklineRow is null)
                        {
                            // The placeholder entries carry periods but no Value. With no periods
                            // from the value, there is a single entry using the value group's
                            // period, or a null period if the group has none. Otherwise there is
                            // one entry per period.
                            var emptyHistory = !periods.Any()
                                ? new List<HistoricKpiValueDto>
                                {
                                    new HistoricKpiValueDto { Period = value.ValueGroup.Period is { } ? new PeriodDto { Id = value.ValueGroup.Period.Id, Value = value.ValueGroup.Period.GetLocalizedName(drillQuery.Language) } : null }
                                }
                                : periods.Select(p => new HistoricKpiValueDto { Period = new PeriodDto { Id = p.Id, Value = p.GetLocalizedName(drillQuery.Language) } });
                            
                            drillValue.SetHistoricData(emptyHistory);
                            
                            continue;
                        }
                        
                        drillValue.SetHistoricData(
                            sparklineRow.HistoricKpiValues.Select(hv => MapHistoricKpiValue(hv, drillValue.IsPercentageAdjustmentRequired, drillQuery.Language))
                        );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies the value and the period localized to the requested culture; a missing period stays
    /// null.
    /// </summary>
    private static HistoricKpiValueDto MapHistoricKpiValue(SparklineQueryHistoricKpiValue sparklineQueryHistoricKpiValue, 
        bool needsPercentageAdjustment,
        CultureInfo language)
    {
        var period = sparklineQueryHistoricKpiValue.Period;
        var dto = new HistoricKpiValueDto
        {
            Value = sparklineQueryHistoricKpiValue.Value,
            Period = period is { } ? new PeriodDto { Id = period.Id, Value = period.GetLocalizedName(language) } : null
        };

        // Adjustment divides by 100 and applies only to non-null values; a null value is never
        // changed.
        if (needsPercentageAdjustment && dto.Value is { })
        {
            dto.Value = dto.Value / 100;
        }

        return dto;
    }
}
