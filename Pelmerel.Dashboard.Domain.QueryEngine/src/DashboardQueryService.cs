/*
 * Answers dashboard queries against an in-memory AnalysisModel by listing visible dashboards and
 * building KPI descriptions with their visible structures and value groups; the data provider then
 * fills in the figures. Both KPI and drill requests first check the dashboard, the KPI and the
 * requested structures for visibility, and return null when any of them is missing or hidden.
 * Search calls pass straight to the search engine. Element lookups are matched to structures,
 * grouped, and run through the caching executor. The provider, search engine and executor share
 * one caching switch and one cache clear, and are disposed together with the service.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.Common;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using System.Globalization;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService;
public class DashboardQueryService : IDashboardQueryService, IDisposable
{
  #region Life cycle

  /// <summary>
  /// All four dependencies are required, and any null throws ArgumentNullException; the service
  /// takes ownership of them and disposes them in Dispose.
  /// </summary>
  public DashboardQueryService(AnalysisModel model,
    IDataProvider dataProvider,
    ISearchEngine searchEngine,
    ICachingQueryExecutor<ElementsQuery, ElementsQueryResult> elementsQueryExecutor)
  {
    ArgumentNullException.ThrowIfNull(model);
    ArgumentNullException.ThrowIfNull(dataProvider);
    ArgumentNullException.ThrowIfNull(searchEngine);
    ArgumentNullException.ThrowIfNull(elementsQueryExecutor);

    Model = model;
    DataProvider = dataProvider;
    _searchEngine = searchEngine;
    _elementsQueryExecutor = elementsQueryExecutor;
  }

  #endregion

  #region Properties

  protected IDataProvider DataProvider { get; }

  /// <summary>
  /// Each query reads whatever model is current at call time, and derived classes may replace it.
  /// </summary>
  public AnalysisModel Model { get; protected set; }

  #endregion

  #region IDashboardQueryService

  public IReadOnlyList<KpiDashboardDto> GetDashboards(DashboardsQueryDto query)
  {
    ArgumentNullException.ThrowIfNull(query);

    // Only visible dashboards are listed; ToList runs the mapping eagerly, so one unmapped enum
    // value throws and no list is returned.
    return Model.Dashboards.Where(d => d.IsVisible).Select(d => new KpiDashboardDto
    {
      Id = d.Id,
      Name = d.GetLocalizedName(query.Language),
      DefaultNumberPresentationMode = MapNumberPresentationMode(d.DefaultNumberPresentationMode),
      DefaultGlobalScaleMode = MapScaleMode(d.DefaultGlobalScaleMode),
    }).ToList();
  }

  /// <summary>
  /// Maps by member name; any value outside the three named members, such as an out-of-range cast
  /// integer, throws ArgumentException.
  /// </summary>
  private static Dtos.NumberPresentationMode MapNumberPresentationMode(Model.NumberPresentationMode numberPresentationMode)
  {
    return numberPresentationMode switch
    {
      QueryService.Model.NumberPresentationMode.Compact => Dtos.NumberPresentationMode.Compact,
      QueryService.Model.NumberPresentationMode.DetailedNoPelmerelNumbers => Dtos.NumberPresentationMode.DetailedNoPelmerelNumbers,
      QueryService.Model.NumberPresentationMode.Detailed => Dtos.NumberPresentationMode.Detailed,
      _ => throw new ArgumentException($"Unknown value", nameof(numberPresentationMode)),
    };
  }

  private static Dtos.ScaleMode MapScaleMode(Model.ScaleMode scaleMode)
  {
    return scaleMode switch
    {
      QueryService.Model.ScaleMode.Structure => Dtos.ScaleMode.Structure,
      QueryService.Model.ScaleMode.Information => Dtos.ScaleMode.Information,
      QueryService.Model.ScaleMode.Deviation => Dtos.ScaleMode.Deviation,
      _ => throw new ArgumentException($"Unknown value", nameof(scaleMode)),
    };
  }

  public async Task<IReadOnlyList<KpiDto>?> GetKpisAsync(KpisQueryDto query, CancellationToken cancellationToken = default)
  {
    ArgumentNullException.ThrowIfNull(query);

    var dashboard = Model.GetDashboard(query.DashboardId);
    if (dashboard is null || !dashboard.IsVisible)
      return null;

    var kpiDtos = new List<KpiDto>();
    // Visible KPIs are fetched one after another, and each GetKpiAsync call repeats the dashboard
    // lookup and visibility checks.
    foreach (var kpi in dashboard.Kpis.Where(k => k.IsVisible))
    {
      var kpiDto = await GetKpiAsync(new KpiQueryDto
      {
        Language = query.Language,
        DashboardId = query.DashboardId,
        Filters = query.Filters,
        KpiId = kpi.Id
      }, cancellationToken);
      // A single null KPI turns the whole answer into an empty list, while null stays reserved for
      // a missing or hidden dashboard; because all KPIs share the same Filters, a filter on a
      // structure hidden in any one KPI empties the result.
      if (kpiDto is null)
        return [];
      kpiDtos.Add(kpiDto);
    }

    return kpiDtos;
  }

  /// <summary>
  /// Hidden value groups are skipped; as a side effect, kpiDto.DefaultValueGroupId is set only when
  /// the KPI's default group is among the visible ones, and otherwise this method leaves it
  /// untouched.
  /// </summary>
  private static List<KpiValueGroupDto> GetVisibleKpiValueGroups(Kpi kpi, KpiDto kpiDto, CultureInfo language)
  {
    List<KpiValueGroupDto> kpiValueGroups = [];
    foreach (var valueGroup in kpi.ValueGroups)
    {
      if (!valueGroup.IsVisible)
        continue;
      var kpiValueGroupDto = new KpiValueGroupDto
      {
        DashboardId = kpi.Dashboard.Id,
        KpiId = kpi.Id,
        Id = valueGroup.Id,
        Period = valueGroup.Period is null
          ? null
          : new PeriodDto
          {
            Id = valueGroup.Period.Id,
            Value = valueGroup.Period.GetLocalizedName(language)
          },
        Values = GetKpiValues(valueGroup, language)
      };
      kpiValueGroups.Add(kpiValueGroupDto);

      if (kpi.DefaultKpiValueGroudId == valueGroup.Id)
        kpiDto.DefaultValueGroupId = kpiValueGroupDto.Id;
    }

    return kpiValueGroups;
  }

  /// <summary>
  /// Values are not filtered by visibility here; each id pairs the value's group id with its own
  /// id.
  /// </summary>
  private static List<KpiValueDto> GetKpiValues(KpiValueGroup group, CultureInfo language)
  {
    return group.Values.Select(v => new KpiValueDto(new KpiValueIdDto(v.ValueGroup.Id, v.Id))
    {
      Name = v.GetLocalizedName(language),
      Format = v.Format
    }).ToList();
  }

  public async Task<KpiDto?> GetKpiAsync(KpiQueryDto query, CancellationToken cancellationToken = default)
  {
    ArgumentNullException.ThrowIfNull(query);

    var dashboard = Model.GetDashboard(query.DashboardId);
    if (dashboard is null || !dashboard.IsVisible)
      return null;
    var kpi = dashboard.GetKpi(query.KpiId);
    if (kpi is null || !kpi.IsVisible)
      return null;

    // Rejects the whole request when any filter names a structure that this KPI marks invisible.
    if (kpi.ContainsInvisibleStructure(query.Filters.Select(f => f.StructureNameId)))
      return null;

    KpiDto kpiDto = new()
    {
      DashboardId = kpi.Dashboard.Id,
      Id = kpi.Id,
      Name = kpi.GetLocalizedName(query.Language),
      Factor = kpi.Factor,
      ScaleFactor = kpi.ScaleFactor,
      InvertSign = kpi.InvertSign,
      ScaleGroupId = kpi.ScaleGroupId,
      TimeStructureType = (TimeStructureType)kpi.TimeStructureSemanticType,
      BiColorThresholds = new(kpi.BiColorThresholds.Threshold, kpi.BiColorThresholds.RangeLow, kpi.BiColorThresholds.RangeHigh),
      ParentKpiId = kpi.ParentKpiId,
    };

    // Only visible structures are exposed to the caller.
    kpiDto.Structures.AddRange(
      kpi.Structures.Where(s => s.IsVisible).Select(sc => new StructureDto
      {
        DashboardId = sc.Kpi.Dashboard.Id,
        KpiId = sc.Kpi.Id,
        Id = sc.Id,
        NameId = sc.Name,
        DisplayName = sc.GetLocalizedName(query.Language)
      }));

    kpiDto.ValueGroups = GetVisibleKpiValueGroups(kpi, kpiDto, query.Language);

    // Only values from visible groups are collected, so the provider never fills data for hidden
    // groups.
    var kpiValues = kpiDto.ValueGroups.SelectMany(g => g.Values).ToArray();
    await DataProvider.AddDataToValuesAsync(kpi, query, kpiValues, cancellationToken);

    return kpiDto;
  }

  public async Task<KpiDrillResultDto?> DrillKpiAsync(KpiDrillQueryDto query, CancellationToken cancellationToken = default)
  {
    ArgumentNullException.ThrowIfNull(query);

    // A request without ValueGroupIds is rejected before any model lookup.
    if (query.ValueGroupIds is null)
      return null;

    var dashboard = Model.GetDashboard(query.DashboardId);
    if (dashboard is null || !dashboard.IsVisible)
      return null;
    var kpi = dashboard.GetKpi(query.KpiId);
    if (kpi is null || !kpi.IsVisible)
      return null;

    var drillStructure = kpi.GetStructure(query.GroupByStructureId);
    // A structure that is not found gives null, and null == false is false, so the drill
    // continues; only a structure that exists and is hidden stops it.
    if (drillStructure?.IsVisible == false)
      return null;

    // StructureFilters may be null, and in that case null is passed to ContainsInvisibleStructure
    // unchanged.
    if (kpi.ContainsInvisibleStructure(query.StructureFilters?.Select(f => f.StructureNameId)))
      return null;

    var drillResult = new KpiDrillResultDto();
    await DataProvider.AddDataToDrillResultAsync(kpi, query, drillResult, cancellationToken);
    return drillResult;
  }

  public async Task<SearchResultDto> SearchAsync(SearchParametersDto searchParameters, CancellationToken cancellationToken = default)
  {
    ArgumentNullException.ThrowIfNull(searchParameters);
    var searchResult = await _searchEngine.SearchAsync(searchParameters, cancellationToken);
    return searchResult;
  }

  public async Task<IReadOnlyList<string>> GetSearchSuggestions(SearchParametersDto searchParameters, CancellationToken cancellationToken = default)
  {
    ArgumentNullException.ThrowIfNull(searchParameters);
    var searchSuggestions = await _searchEngine.GetSearchSuggestionsAsync(searchParameters, cancellationToken);
    return searchSuggestions;
  }

  public async Task<ElementQueryResultsDto> GetElements(ElementsQueryDto query, CancellationToken cancellationToken = default)
  {
    ArgumentNullException.ThrowIfNull(query);

    // With no element queries the result carries only the dashboard id, and Elements keeps its
    // default.
    if (query.ElementQueries.Count == 0)
      return new()
      {
        DashboardId = query.DashboardId,
      };

    List<(Structure, ElementQueryDto)> structuredQueries = [];
    // An unknown dashboard yields no KPIs, so nothing matches below and Elements comes back as an
    // empty list.
    var kpis = this.Model.GetDashboard(query.DashboardId)?.Kpis.ToArray() ?? [];
    foreach (var elementQuery in query.ElementQueries)
    {
      // The first KPI in dashboard order that has a structure with the requested name wins; a
      // query whose name matches no KPI is dropped without error.
      foreach (var kpi in kpis)
      {
        var structure = kpi.GetStructureByName(elementQuery.StructureNameId);
        if (structure is not null)
        {
          structuredQueries.Add((structure, elementQuery));
          break;
        }
      }
    }

    var queryResults = new List<ElementQueryResultDto>();
    // Structures that are equal by table and name are grouped even across KPIs, and LINQ keeps the
    // first structure seen as the key. For example, "Region" found on KPI A for one query and on
    // KPI B for another forms one group, giving one ElementsQuery with both element ids and Kpi =
    // A.
    var structureGroups = structuredQueries.GroupBy(se => se.Item1, se => se.Item2, TableAndNameStructureEqualityComparer.Instance);
    foreach (var group in structureGroups)
    {
      var elementsQuery = new ElementsQuery
      {
        Kpi = group.Key.Kpi,
        Structure = group.Key,
        Language = query.Language,
        ElementIds = group.Select(se => se.ElementId).ToArray()
      };

      // A null result from the executor skips this group without adding anything.
      var elementsQueryResults = await _elementsQueryExecutor.ExecuteAsync(elementsQuery, cancellationToken);
      if (elementsQueryResults is not null)
      {
        queryResults.AddRange(elementsQueryResults.Elements.Select(e => new ElementQueryResultDto
        {
          StructureNameId = group.Key.Name,
          Element = new()
          {
            Id = e.Id,
            DisplayName = e.DisplayName
          }
        }));
      }
    }

    return new()
    {
      DashboardId = query.DashboardId,
      Elements = queryResults
    };
  }

  #endregion

  #region Protected

  /// <summary>
  /// The getter reports only the data provider's flag, while the setter pushes the value to all
  /// three components.
  /// </summary>
  protected bool IsCachingEnabled
  {
    get => DataProvider.IsCachingEnabled;
    set
    {
      DataProvider.IsCachingEnabled = value;
      _searchEngine.IsCachingEnabled = value;
      _elementsQueryExecutor.IsEnabled = value;
    }
  }

  /// <summary>
  /// Caches are cleared in sequence, so an exception from one stops the clears after it.
  /// </summary>
  protected async Task ClearCache()
  {
    await DataProvider.ClearCacheAsync();
    await _searchEngine.ClearCacheAsync();
    await _elementsQueryExecutor.ClearCacheAsync();
  }

  #endregion

  #region IDisposable

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The _isDisposed guard turns repeated calls into no-ops; the injected dependencies are disposed
  /// only on the disposing path, even though they were supplied from outside.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    if (_isDisposed)
      return;

    if (disposing)
    {
      DataProvider.Dispose();
      _searchEngine.Dispose();
      _elementsQueryExecutor.Dispose();
    }

    _isDisposed = true;
  }

  private bool _isDisposed = false;
  private readonly ISearchEngine _searchEngine;
  private readonly ICachingQueryExecutor<ElementsQuery, ElementsQueryResult> _elementsQueryExecutor;

  #endregion
}
