using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService;

/// <summary>
/// Queries run against the single Model exposed here. The service is disposable, so its owner must
/// dispose it.
/// </summary>
public interface IDashboardQueryService : IDisposable
{
    AnalysisModel Model { get; }

    IReadOnlyList<KpiDashboardDto> GetDashboards(DashboardsQueryDto query);

    /// <summary>
    /// All async members take a cancellation token that defaults to none.
    /// </summary>
    Task<IReadOnlyList<KpiDto>> GetKpisAsync(KpisQueryDto query, CancellationToken cancellationToken = default);

    Task<KpiDto> GetKpiAsync(KpiQueryDto query, CancellationToken cancellationToken = default);

    Task<KpiDrillResultDto> DrillKpiAsync(KpiDrillQueryDto query, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a Task despite having no Async suffix, so await it like the others.
    /// </summary>
    Task<ElementQueryResultsDto> GetElements(ElementsQueryDto query, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Executes the search using the given search parameters.
    /// </summary>
    /// <param name="searchParameters">The search parameters to use.</param>
    /// <param name="cancellationToken">The token to cancel the operation.</param>
    /// <returns>Returns the search result.</returns>
    Task<SearchResultDto> SearchAsync(SearchParametersDto searchParameters, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the currently available search suggestions for the given search parameters.
    /// </summary>
    /// <param name="searchParameters">The search parameters.</param>
    /// <param name="cancellationToken">The token to cancel the operation.</param>
    /// <returns>Returns a list of search suggestions.</returns>
    Task<IReadOnlyList<string>> GetSearchSuggestions(SearchParametersDto searchParameters, CancellationToken cancellationToken = default);
}

/// <summary>
/// Unlike the service, its cancellation tokens have no default, so every caller must pass one.
/// </summary>
public interface ISearchEngine : IDisposable
{
    Task<SearchResultDto> SearchAsync(SearchParametersDto searchParameters, CancellationToken cancellationToken);
    
    Task<IReadOnlyList<string>> GetSearchSuggestionsAsync(SearchParametersDto searchParameters, CancellationToken cancellationToken);
    
    Task ClearCacheAsync();
    
    /// <summary>
    /// Settable at runtime, alongside ClearCacheAsync for dropping stored results.
    /// </summary>
    bool IsCachingEnabled { get; set; }
}
