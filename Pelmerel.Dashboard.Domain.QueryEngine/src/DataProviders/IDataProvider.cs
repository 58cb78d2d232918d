/*
 * Contract for a source that fills in KPI value DTOs and drill-result DTOs supplied by the caller.
 * It also has a switchable cache that can be cleared.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders;

public interface IDataProvider : IDisposable
{
    bool IsCachingEnabled { get; set; }

    Task ClearCacheAsync();

    /// <summary>
    /// Results go into the passed kpiValueDtos array, since the returned Task carries no value.
    /// </summary>
    Task AddDataToValuesAsync(Kpi kpi, KpiQueryDto kpiQueryDto, KpiValueDto[] kpiValueDtos, CancellationToken cancellationToken = default);

    Task AddDataToDrillResultAsync(Kpi kpi, KpiDrillQueryDto drillQuery, KpiDrillResultDto drillResultDto, CancellationToken cancellationToken = default);
}
