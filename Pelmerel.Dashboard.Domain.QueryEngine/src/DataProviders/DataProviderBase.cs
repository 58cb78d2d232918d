/*
 * Shared base for data providers that run typed queries through a caching query executor. The
 * public AddData methods reject null arguments and an already cancelled token, then hand over to
 * the abstract Internal methods a subclass implements. FindKpiValueDto is the helper those methods
 * use to pair a KpiValue with its DTO. Caching is switched and cleared on the executor itself, and
 * disposing the provider disposes that executor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders;

public abstract class DataProviderBase<TQuery, TResult> : IDataProvider, IDisposable
    where TQuery : Query
    where TResult : QueryResult
{
    /// <summary>
    /// Passes straight through to the executor, so it reads and changes the executor's state rather
    /// than a field of the provider.
    /// </summary>
    public bool IsCachingEnabled
    {
        get => QueryExecutor.IsEnabled;
        set => QueryExecutor.IsEnabled = value;
    }

    protected ICachingQueryExecutor<TQuery, TResult> QueryExecutor { get; }
    protected AnalysisModel AnalysisModel { get; }

    protected DataProviderBase(ICachingQueryExecutor<TQuery, TResult> queryExecutor, AnalysisModel analysisModel)
    {
        ArgumentNullException.ThrowIfNull(queryExecutor);
        ArgumentNullException.ThrowIfNull(analysisModel);

        QueryExecutor = queryExecutor;
        AnalysisModel = analysisModel;
    }

    public async Task ClearCacheAsync()
    {
        await QueryExecutor.ClearCacheAsync();
    }

    public async Task AddDataToValuesAsync(Kpi kpi, KpiQueryDto kpiQueryDto, KpiValueDto[] kpiValueDtos, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(kpi);
        ArgumentNullException.ThrowIfNull(kpiQueryDto);
        ArgumentNullException.ThrowIfNull(kpiValueDtos);

        // Throws OperationCanceledException before any query is built if the token is already
        // cancelled.
        cancellationToken.ThrowIfCancellationRequested();

        await AddDataToValuesAsyncInternal(kpi, kpiQueryDto, kpiValueDtos, cancellationToken);
    }

    public async Task AddDataToDrillResultAsync(Kpi kpi, KpiDrillQueryDto drillQuery, KpiDrillResultDto drillResultDto, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(kpi);
        ArgumentNullException.ThrowIfNull(drillQuery);
        ArgumentNullException.ThrowIfNull(drillResultDto);

        cancellationToken.ThrowIfCancellationRequested();

        await AddDataToDrillResultAsyncInternal(kpi, drillQuery, drillResultDto, cancellationToken);
    }

    protected abstract Task AddDataToValuesAsyncInternal(Kpi kpi, KpiQueryDto kpiQueryDto, KpiValueDto[] kpiValueDtos, CancellationToken cancellationToken);
    protected abstract Task AddDataToDrillResultAsyncInternal(Kpi kpi, KpiDrillQueryDto drillQuery, KpiDrillResultDto drillResultDto, CancellationToken cancellationToken);

    protected KpiValueDto FindKpiValueDto(IEnumerable<KpiValueDto> kpiValueDtos, KpiValue kpiValue)
    {
        ArgumentNullException.ThrowIfNull(kpiValueDtos);
        ArgumentNullException.ThrowIfNull(kpiValue);

        // A DTO matches only when both its value id and its group id agree with the KpiValue. If
        // none matches, null is returned and callers skip that value.
        return kpiValueDtos.FirstOrDefault(kv => kv.Id.ValueId == kpiValue.Id && kv.Id.GroupId == kpiValue.ValueGroup.Id);
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Called with false, nothing is released. Called with true, the executor passed to the
    /// constructor is disposed, so it must not be used after this provider is disposed.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        QueryExecutor.Dispose();
    }
}
