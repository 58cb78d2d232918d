/*
 * Answers dashboard search requests by turning them into element-name queries and suggestion
 * queries that two caching executors run. SearchAsync checks the request, picks the requested KPI
 * or every visible KPI, then queries each KPI in turn until the limit is reached.
 * GetSearchSuggestionsAsync builds one query over a single structure per table. The caching
 * switch, cache clearing and disposal are passed on to both executors, which this instance
 * disposes.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries.Search;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService;

public class SearchEngine : ISearchEngine, IDisposable
{
    private readonly AnalysisModel _model;

    private readonly ICachingQueryExecutor<ElementNameSearchQuery, ElementNameSearchQueryResult> _elementNameQueryExecutor;

    private readonly ICachingQueryExecutor<ElementNameSuggestionsQuery, ElementNameSuggestionsQueryResult> _elementNameSuggestionsQueryExecutor;

    public SearchEngine(AnalysisModel model, ICachingQueryExecutor<ElementNameSearchQuery, ElementNameSearchQueryResult> elementNameQueryExecutor, ICachingQueryExecutor<ElementNameSuggestionsQuery, ElementNameSuggestionsQueryResult> elementNameSuggestionsQueryExecutor)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(elementNameQueryExecutor);
        ArgumentNullException.ThrowIfNull(elementNameSuggestionsQueryExecutor);

        _model = model;
        _elementNameQueryExecutor = elementNameQueryExecutor;
        _elementNameSuggestionsQueryExecutor = elementNameSuggestionsQueryExecutor;
    }

    /// <inheritdoc/>
    public bool IsCachingEnabled
    {
        // Reads only the name-search executor, while the setter changes both, so the two agree
        // only when set through this property.
        get => _elementNameQueryExecutor.IsEnabled;
        set
        {
            _elementNameQueryExecutor.IsEnabled = value;
            _elementNameSuggestionsQueryExecutor.IsEnabled = value;
        }
    }

    /// <inheritdoc/>
    public async Task<SearchResultDto?> SearchAsync(SearchParametersDto searchParameters, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A null, empty or whitespace-only term gives null rather than an empty result, as do an
        // unknown dashboard and an unknown KPI id below.
        if (string.IsNullOrWhiteSpace(searchParameters.SearchTerm))
        {
            return null;
        }

        var trimmedSearchTerm = searchParameters.SearchTerm.Trim();
        // The with-expression makes a copy, so the caller keeps its untrimmed term and every later
        // step reads the trimmed one.
        var normalizedSearchParameters = searchParameters with { SearchTerm = trimmedSearchTerm };

        var dashboard = _model.GetDashboard(normalizedSearchParameters.DashboardId);

        if (dashboard is null)
        {
            return null;
        }

        Kpi? targetKpi = null;

        if (normalizedSearchParameters.KpiId.HasValue)
        {
            var kpiId = normalizedSearchParameters.KpiId.Value;
            targetKpi = dashboard.GetKpi(kpiId);

            if (targetKpi is null)
            {
                return null;
            }
        }

        // An explicitly requested KPI is searched even when it is not visible; otherwise only
        // visible KPIs are searched, in dashboard order.
        var kpis = targetKpi is not null
            ? new ItemEnumerable<Kpi>(targetKpi)
            : dashboard.Kpis.Where(k => k.IsVisible);

        var elementsAsDto = await SearchElementsInKpisAsync(kpis, normalizedSearchParameters, cancellationToken).ConfigureAwait(false);

        var resultDto = new SearchResultDto
        {
            DashboardId = normalizedSearchParameters.DashboardId,
            ElementSets = elementsAsDto.ToList()
        };

        return resultDto;
    }

    /// <summary>
    /// Queries KPIs one at a time, awaiting each before the next, and adds a result set for every
    /// KPI searched, even one without matches.
    /// </summary>
    private async Task<IEnumerable<ElementSearchResultSetDto>> SearchElementsInKpisAsync(IEnumerable<Kpi> kpis, SearchParametersDto searchParameters, CancellationToken cancellationToken)
    {
        var result = new List<ElementSearchResultSetDto>();

        foreach (var kpi in kpis)
        {
            var elements = await SearchElementsInKpiAsync(kpi, searchParameters, cancellationToken).ConfigureAwait(false);

            result.Add(new ElementSearchResultSetDto
            {
                KpiId = kpi.Id,
                KpiName = kpi.GetLocalizedName(searchParameters.Language),
                Elements = elements.ToList()
            });

            // The limit counts elements summed over all sets so far; a null or non-positive limit
            // means no limit. With Limit 5, a first KPI with 3 matches and a second with 4 reach
            // 7, so the loop stops before a third KPI.
            if (searchParameters.Limit is > 0 && result.Sum(r => r.Elements.Count) >= searchParameters.Limit)
            {
                break;
            }
        }

        // Take trims the number of sets, not elements, so in the example above both sets and all 7
        // elements are returned.
        return searchParameters.Limit is > 0
            ? result.Take(searchParameters.Limit.Value)
            : result;
    }

    private async Task<IEnumerable<ElementSearchResultDto>> SearchElementsInKpiAsync(Kpi kpi, SearchParametersDto searchParameters, CancellationToken cancellationToken)
    {
        // A KPI without structures gets no query at all.
        if (!kpi.Structures.Any())
        {
            return Array.Empty<ElementSearchResultDto>();
        }

        // A KPI missing from the per-KPI selections falls back to its default value group and to
        // no period.
        if (!searchParameters.SelectedValueGroupIdPerKpi.TryGetValue(kpi.Id, out var selectedValueGroupId))
        {
            selectedValueGroupId = kpi.DefaultKpiValueGroudId;
        }

        if (!searchParameters.SelectedPeriodIdPerKpi.TryGetValue(kpi.Id, out var selectedPeriodId))
        {
            selectedPeriodId = null;
        }

        var searchTermQuery = new ElementNameSearchQuery
        {
            Kpi = kpi,
            SearchTerm = searchParameters.SearchTerm,
            ResultLimit = searchParameters.Limit,
            StructureFilters = kpi.GetQueryFilters(searchParameters.ActiveFilters),
            SelectedValueGroupId = selectedValueGroupId,
            SearchOperator = MapSearchOperatorDtoToQuery(searchParameters.SearchOperator),
            Language = searchParameters.Language,
            SelectedPeriodId = selectedPeriodId
        };

        var result = await _elementNameQueryExecutor.ExecuteAsync(searchTermQuery, cancellationToken).ConfigureAwait(false);

        // A null result and an empty one are both treated as no matches.
        if (result is null || !result.Rows.Any())
        {
            return Array.Empty<ElementSearchResultDto>();
        }

        // The projection is lazy and is materialised by the caller's ToList; a row whose structure
        // id is not found on the KPI gets empty structure names.
        return result.Rows.Select(r => new ElementSearchResultDto
        {
            StructureId = r.StructureId,
            StructureNameId = kpi.GetStructure(r.StructureId)?.Name ?? string.Empty,
            StructureDisplayName = kpi.GetStructure(r.StructureId)?.GetLocalizedName(searchParameters.Language) ?? string.Empty,
            StructureElement = new StructureElementDto()
            {
                Id = r.ElementId,
                DisplayName = r.ElementName
            }
        });
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<string>> GetSearchSuggestionsAsync(SearchParametersDto searchParameters, CancellationToken cancellationToken)
    {
        // Unlike SearchAsync, the term is neither trimmed nor rejected when it is only whitespace,
        // and this check runs before the cancellation check.
        if (string.IsNullOrEmpty(searchParameters.SearchTerm))
        {
            return [];
        }

        cancellationToken.ThrowIfCancellationRequested();

        var dashboard = _model.GetDashboard(searchParameters.DashboardId);

        if (dashboard is null)
        {
            return [];
        }

        // Structures already constrained by an active filter are left out, matched by structure
        // name.
        var filteredStructureNames = searchParameters.ActiveFilters.Select(f => f.StructureNameId).ToArray();

        var structuresAllTables = searchParameters.KpiId.HasValue
            ? dashboard.GetKpi(searchParameters.KpiId.Value)?.Structures ?? Enumerable.Empty<Structure>()
            : dashboard.Kpis.Where(k => k.IsVisible).SelectMany(k => k.Structures);

        // Grouping on the StructureTableName info keeps the first structure of each table, so a
        // table shared by several KPIs is queried once; structures without that info are dropped.
        var structures = structuresAllTables
            .Where(s => !filteredStructureNames.Contains(s.Name))
            .GroupBy(s => s.GetAdditionalInfo("StructureTableName"))
            .Where(g => g.Key is not null)
            .Select(g => g.First())
            .ToArray();

        if (structures.Length == 0)
        {
            return [];
        }

        var searchTermQuery = new ElementNameSuggestionsQuery
        {
            Kpi = structures[0].Kpi,
            SearchTerm = searchParameters.SearchTerm,
            Language = searchParameters.Language,
            Structures = structures,
            Limit = searchParameters.Limit
        };

        var result = await _elementNameSuggestionsQueryExecutor.ExecuteAsync(searchTermQuery, cancellationToken).ConfigureAwait(false);

        if (result is null || result.Rows.Count == 0)
        {
            return [];
        }

        return result.Rows.Select(r => r.ElementName).ToList();
    }

    /// <summary>
    /// Any operator value other than Contains or Match throws ArgumentOutOfRangeException, which
    /// ends the whole search.
    /// </summary>
    private static Queries.Search.SearchOperator MapSearchOperatorDtoToQuery(Dtos.Queries.SearchOperator searchOperator) => searchOperator switch
    {
        Dtos.Queries.SearchOperator.Contains => Queries.Search.SearchOperator.Contains,
        Dtos.Queries.SearchOperator.Match => Queries.Search.SearchOperator.Match,
        _ => throw new ArgumentOutOfRangeException(nameof(searchOperator)),
    };

    /// <inheritdoc/>
    public async Task ClearCacheAsync()
    {
        // The caches are cleared one after the other, name search first; if the first call throws,
        // the second cache is not cleared.
        await _elementNameQueryExecutor.ClearCacheAsync();
        await _elementNameSuggestionsQueryExecutor.ClearCacheAsync();
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only a call with disposing true releases the executors; otherwise nothing happens.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _elementNameSuggestionsQueryExecutor.Dispose();
            _elementNameQueryExecutor.Dispose();
        }
    }
}
