/*
 * Attaches status texts, a map from status value to display name, to KPI value DTOs for values
 * flagged as status. Each status value gets a StatusStructureQuery in the request language through
 * the caching executor. Its rows become a dictionary passed to the matching value DTO, or to that
 * value's slot in every drill row.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders;

public class StatusTextDataProvider :
    DataProviderBase<StatusStructureQuery, StatusStructureQueryResult>
{
    public StatusTextDataProvider(
        ICachingQueryExecutor<StatusStructureQuery, StatusStructureQueryResult> statusStructureQueryExecutor,
        AnalysisModel model)
        : base(statusStructureQueryExecutor, model)
    {
    }
    
    protected override async Task AddDataToValuesAsyncInternal(Kpi kpi,
        KpiQueryDto kpiQueryDto,
        KpiValueDto[] kpiValueDtos,
        CancellationToken cancellationToken)
    {
        var values = kpi.Values.Where(v => v.IsStatus);

        foreach (var kpiValue in values)
        {
            var query = new StatusStructureQuery { Kpi = kpi, KpiValue = kpiValue, Language = kpiQueryDto.Language };
            if (await QueryExecutor.ExecuteAsync(query, cancellationToken) is { } result)
            {
                var kpiValueDto = FindKpiValueDto(kpiValueDtos, kpiValue);
                if (kpiValueDto is { })
                {
                    // ToDictionary throws if two rows share the same Value.
                    kpiValueDto.SetStatusTexts(result.Rows.ToDictionary(r => r.Value, r => r.Name));
                }
            }
        }
    }

    protected override async Task AddDataToDrillResultAsyncInternal(Kpi kpi, 
        KpiDrillQueryDto drillQuery, 
        KpiDrillResultDto drillResultDto, 
        CancellationToken cancellationToken)
    {
        // Drill mode requires ValueGroupIds and throws when it is absent, rather than skipping.
        if (drillQuery.ValueGroupIds == null)
            throw new InvalidOperationException();
        
        var values = kpi.GetValuesByGroupIds(drillQuery.ValueGroupIds);

        // valueIndex advances for every value, status or not, so it tracks positions in each row's
        // KpiValues. For values [A, statusB], B writes to index 1. This relies on KpiValues
        // following the order of GetValuesByGroupIds.
        var valueIndex = -1;
        foreach (var value in values)
        {
            valueIndex++;
            if (value.IsStatus)
            {
                var query = new StatusStructureQuery { Kpi = kpi, KpiValue = value, Language = drillQuery.Language };
                if (await QueryExecutor.ExecuteAsync(query, cancellationToken) is { } result)
                {
                    // Built once per value and shared as the same instance by all drill rows.
                    var statusTexts = result.Rows.ToDictionary(r => r.Value, r => r.Name);
                    foreach (var drillDto in drillResultDto.Rows)
                    {
                        // There is no lookup or null check here. A row whose KpiValues is shorter
                        // than valueIndex + 1 throws.
                        drillDto.KpiValues[valueIndex].SetStatusTexts(statusTexts);
                    }
                }
            }
        }
    }
}
