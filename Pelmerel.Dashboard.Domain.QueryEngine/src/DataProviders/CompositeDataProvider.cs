namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders;

using System.Linq;

using static Pelmerel.Dashboard.Domain.QueryEngine.Common.Tracing;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

/// <summary>
/// A composite implementation of <see cref="IDataProvider"/> that delegates to multiple inner data providers.
/// </summary>
public sealed class CompositeDataProvider : IDataProvider
{
    private readonly IList<IDataProvider> _dataProviders;

    /// <summary>
    /// Initializes a new instance of the <see cref="CompositeDataProvider"/> class with the specified data providers.
    /// </summary>
    public CompositeDataProvider(IList<IDataProvider> dataProviders)
    {
        ArgumentNullException.ThrowIfNull(dataProviders);
        // The list is kept as given, not copied, so later changes by the caller to the list change
        // which providers are used.
        this._dataProviders = dataProviders;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CompositeDataProvider"/> class with the specified data providers.
    /// </summary>
    public CompositeDataProvider(IEnumerable<IDataProvider> dataProviders) : this(dataProviders.ToList()) { }

    /// <inheritdoc/>
    public bool IsCachingEnabled
    {
        // Reports true only if every inner provider has caching on; with no providers, All returns
        // true.
        get => this._dataProviders.All(p => p.IsCachingEnabled);
        set
        {
            foreach (var provider in this._dataProviders)
            {
                provider.IsCachingEnabled = value;
            }
        }
    }

    /// <inheritdoc/>
    public async Task ClearCacheAsync()
    {
        foreach (var provider in this._dataProviders)
        {
            // Caches are cleared in list order; if one provider throws, the providers after it are
            // not cleared.
            await provider.ClearCacheAsync();
        }
    }

    /// <inheritdoc/>
    public async Task AddDataToValuesAsync(Kpi kpi, KpiQueryDto kpiQueryDto, KpiValueDto[] kpiValueDtos, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(kpi);
        ArgumentNullException.ThrowIfNull(kpiQueryDto);
        ArgumentNullException.ThrowIfNull(kpiValueDtos);

        // Checked before starting the span, so a cancelled request records no activity.
        cancellationToken.ThrowIfCancellationRequested();

        // The span covers the whole sequential loop, so its duration is the sum of all inner
        // providers' calls.
        using var activity = ActivitySource.StartActivity("CompositeDataProvider.AddDataToValuesAsync");
        foreach (var provider in this._dataProviders)
        {
            // Providers run one after another on the same kpiValueDtos array, so later providers
            // see what earlier ones added; an exception stops the rest.
            await provider.AddDataToValuesAsync(kpi, kpiQueryDto, kpiValueDtos, cancellationToken);
        }
    }

    /// <inheritdoc/>
    public async Task AddDataToDrillResultAsync(Kpi kpi, KpiDrillQueryDto drillQuery, KpiDrillResultDto drillResultDto, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(kpi);
        ArgumentNullException.ThrowIfNull(drillQuery);
        ArgumentNullException.ThrowIfNull(drillResultDto);

        cancellationToken.ThrowIfCancellationRequested();

        using var activity = ActivitySource.StartActivity("CompositeDataProvider.AddDataToDrillResultAsync");
        foreach (var provider in this._dataProviders)
        {
            // Each provider adds to the same drillResultDto in list order.
            await provider.AddDataToDrillResultAsync(kpi, drillQuery, drillResultDto, cancellationToken);
        }
    }

    /// <summary>
    /// Disposes the composite data provider and all inner data providers.
    /// </summary>
    public void Dispose()
    {
        foreach (var provider in this._dataProviders)
        {
            // A throw here leaves the remaining providers undisposed.
            provider.Dispose();
        }

        GC.SuppressFinalize(this);
    }
}
