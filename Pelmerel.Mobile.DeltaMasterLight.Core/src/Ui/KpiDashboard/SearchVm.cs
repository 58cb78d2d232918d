using Ardalis.GuardClauses;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SystemTimer = System.Timers.Timer;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
  public class SearchVm : MvxViewModel, IDisposable
  {
    /// <summary>
    /// Index value for "KPI All".
    /// </summary>
    private const int AllKpiIndex = -1;

    /// <summary>
    /// Minimum time to start suggestions search.
    /// </summary>
    private static readonly TimeSpan SuggestionsDelay = TimeSpan.FromSeconds(0.5);

    /// <summary>
    /// The kpi dashboard view model
    /// </summary>
    private readonly KpisDashboardVm _kpisDashboardVm;

    private readonly ILogger _logger = MvvmCross.Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<SearchVm>();
    private readonly IDashboardService _dashboardService;
    private readonly IList<KpiDto> _kpis;
    private Tree _searchTree;
    private int _currentKpiIndex;
    private bool _hasBeenSwiped;
    private readonly SystemTimer _suggestionsTimer;

    private string _searchPlaceholderText;
    private string _searchText;
    private bool _showSearchBar;
    private bool _shouldScrollToTop;
    private bool _isFocused;
    private IReadOnlyList<string> _suggestions = [];

    private readonly MvxInteraction<int> _scrollToRowAndHighlightInteraction = new();

    /// <summary>
    /// Initiate a new instance of <see cref="SearchVm"/>.
    /// </summary>
    /// <param name="kpisDashboardVm"></param>
    /// <param name="dashboardService"></param>
    /// <param name="kpis"></param>
    public SearchVm(
        KpisDashboardVm kpisDashboardVm,
        IDashboardService dashboardService,
        IReadOnlyCollection<KpiDto> kpis)
    {
      _kpisDashboardVm = Guard.Against.Null(kpisDashboardVm);
      _dashboardService = Guard.Against.Null(dashboardService);
      _kpis = Guard.Against.Null(kpis).ToList();

      // If there is only one kpi, the index must be 0 to make sure it is used in search methods
      _currentKpiIndex = _kpis.Count == 1 ? 0 : AllKpiIndex;

      UpdatePlaceholder();

      _suggestionsTimer = new SystemTimer(SuggestionsDelay)
      {
        AutoReset = false,
        Enabled = false
      };
      _suggestionsTimer.Elapsed += SuggestionsTimerElapsed;

      // Both search commands can execute only with a non-empty term; a null or empty string
      // disables them.
      SearchElementsContainsCommand = new MvxAsyncCommand<string>(SearchElementsContainsAsync, CanSearchElements);
      SearchElementsMatchCommand = new MvxAsyncCommand<string>(SearchElementsMatchAsync, CanSearchElements);
      CancelSearchCommand = new MvxCommand(CancelSearch);
      // Swiping is enabled only with more than one KPI; with a single KPI the index stays pinned
      // at 0.
      SwitchSearchableKpiCommand = new MvxCommand<int>(MoveCurrentKpiIndex, CanMoveCurrentKpiIndex);
      UpdateSuggestionsCommand = new MvxCommand(UpdateSearchSuggestions);
    }

    /// <summary>
    /// The command to use to search KPI structure elements with a "search contains" search.
    /// </summary>
    public IMvxAsyncCommand<string> SearchElementsContainsCommand { get; }

    /// <summary>
    /// The command to use to search KPI structure elements with a "search match" search.
    /// </summary>
    public IMvxAsyncCommand<string> SearchElementsMatchCommand { get; }

    /// <summary>
    /// The command to use to cancel the search.
    /// </summary>
    public IMvxCommand CancelSearchCommand { get; }

    /// <summary>
    /// The command to use to update <c> _currentKpiIndex </c> when swiping left or right in the text box.
    /// </summary>
    public IMvxCommand<int> SwitchSearchableKpiCommand { get; }

    /// <summary>
    /// Command to be called when new search term is typed in to show the typeahead suggestions.
    /// </summary>
    public IMvxCommand UpdateSuggestionsCommand { get; }

    /// <summary>
    /// The placeholder text for the search text box.
    /// </summary>
    public string SearchPlaceholderText
    {
      get { return _searchPlaceholderText; }
      set { SetProperty(ref _searchPlaceholderText, value); }
    }

    /// <summary>
    /// The search term.
    /// </summary>
    public string SearchText
    {
      get { return _searchText; }
      set
      {
        _searchText = value;
        RaisePropertyChanged(() => SearchText);
      }
    }

    /// <summary>
    /// Whether or not the search bar is displayed.
    /// </summary>
    public bool ShowSearchBar
    {
      get { return _showSearchBar; }
      set
      {
        _showSearchBar = value;
        RaisePropertyChanged(() => ShowSearchBar);
      }
    }

    /// <summary>
    /// Whether or not we should scroll back to top after executed search.
    /// </summary>
    public bool ShouldScrollToTop
    {
      get { return _shouldScrollToTop; }
      set
      {
        _shouldScrollToTop = value;
        RaisePropertyChanged(() => ShouldScrollToTop);
      }
    }

    /// <summary>
    /// Whether or not the search entry field is currently focused.
    /// </summary>
    public bool IsFocused
    {
      get { return _isFocused; }
      set
      {
        _isFocused = value;

        // Focus changes only refresh the placeholder and raise no change notification for
        // IsFocused itself.
        UpdatePlaceholder();
      }
    }

    /// <summary>
    /// The search suggestions which should be displayed while typing in the search entry field.
    /// </summary>
    public IReadOnlyList<string> Suggestions
    {
      get { return _suggestions; }
      set { SetProperty(ref _suggestions, value); }
    }

    /// <summary>
    /// Can the search be executed with the given search term.
    /// </summary>
    /// <param name="searchTerm"></param>
    /// <returns></returns>
    private bool CanSearchElements(string searchTerm)
    {
      return !string.IsNullOrEmpty(searchTerm);
    }

    private async Task SearchElementsContainsAsync(string searchTerm)
    {
      await SearchElementsAsync(searchTerm, SearchOperator.Contains);
    }

    private async Task SearchElementsMatchAsync(string searchTerm)
    {
      await SearchElementsAsync(searchTerm, SearchOperator.Match);
    }

    /// <summary>
    /// Searches the Terms with given logical operator or wild cards.
    /// </summary>
    /// <param name="searchTerm"></param>
    /// <param name="searchOperator"></param>
    /// <returns></returns>
    private async Task SearchElementsAsync(string searchTerm, SearchOperator searchOperator)
    {
      if (string.IsNullOrEmpty(searchTerm))
      {
        return;
      }
      try
      {
        _kpisDashboardVm.IsBusy = true;

        // The previous results must be removed before _searchTree is replaced, because the removal
        // count comes from the old tree's visible items.
        RemoveSearchResults();

        var searchParameters = CreateSearchParameters(searchTerm, searchOperator);
        SearchResultDto searchResult = await _dashboardService.SearchAsync(searchParameters);
        _searchTree = new Tree();
        // The third argument is canSearchMore. Only an exact-match search offers a "search more"
        // entry, which can then widen the search; a contains search does not.
        AddResultItems(searchResult, searchTerm, searchOperator == SearchOperator.Match);
        _searchTree.UpdateVisibleItems();
        // Search results are inserted at the top of the dashboard list, rows 0 to Count-1.
        // RemoveSearchResults relies on this and removes exactly that many rows from index 0, so
        // anything inserted above them in between would be removed instead.
        _kpisDashboardVm.VisibleItems.InsertItems(0, _searchTree.VisibleItems);

        ScrollToTop();
      }
      catch (Exception e)
      {
        _logger.LogError(e, "Search failed");
      }
      finally
      {
        _kpisDashboardVm.IsBusy = false;
      }
    }

    private void AddResultItems(SearchResultDto searchResult, string searchTerm, bool canSearchMore)
    {
      // A null result adds the no-result item without a "search more" option, even for an
      // exact-match search.
      if (searchResult is null)
      {
        AddNoSearchResultsItem(false);
        return;
      }
      foreach (ElementSearchResultSetDto elementSet in searchResult.ElementSets)
      {
        foreach (ElementSearchResultDto result in elementSet.Elements)
        {
          var searchResultItem = new TreeItem(_searchTree) { ModelObject = new SearchResultVm(this, result, elementSet.KpiId, searchTerm) { KpiName = elementSet.KpiName } };
          _searchTree.Add(searchResultItem);
        }
      }
      _searchTree.UpdateVisibleItems();
      // The "no results" item is added only after UpdateVisibleItems, so the count reflects the
      // real result items only.
      if (_searchTree.VisibleItems.Count == 0)
      {
        AddNoSearchResultsItem(canSearchMore);
      }
      if (canSearchMore)
      {
        // hasResults is evaluated after any no-result item was added. It is true whenever the tree
        // shows anything, including the no-result item.
        AddSearchMoreItem(searchTerm, _searchTree.VisibleItems.Count > 0);
      }
    }

    /// <summary>
    /// Cancel the search, removing search results.
    /// </summary>
    private void CancelSearch()
    {
      ResetSearch();
    }

    /// <summary>
    /// Reset search: remove search results, restore search index to its original value (AllKpiIndex, or 0 if there is only 1 KPI), and hide search bar.
    /// </summary>
    private void ResetSearch()
    {
      RemoveSearchResults();
      _currentKpiIndex = _kpis.Count == 1 ? 0 : AllKpiIndex;
      _hasBeenSwiped = false;
      UpdatePlaceholder();
      SearchText = null;
      ShowSearchBar = false;
    }

    /// <summary>
    /// Remove search results from the item tree.
    /// </summary>
    private void RemoveSearchResults()
    {
      // An empty tree never inserted any rows, so there is nothing to remove, and _searchTree is
      // kept in that case.
      if (_searchTree is null || _searchTree.VisibleItems.Count == 0)
      {
        return;
      }
      // This assumes the dashboard list still starts with the rows inserted by the last search and
      // that their count has not changed since UpdateVisibleItems.
      _kpisDashboardVm.VisibleItems.RemoveRange(0, _searchTree.VisibleItems.Count);
      _searchTree = null;
    }

    private void AddSearchMoreItem(string searchTerm, bool hasResults)
    {
      var item = new TreeItem(_searchTree) { ModelObject = SearchResultVm.CreateMoreResults(this, searchTerm, hasResults) };
      _searchTree.Add(item);
    }

    private void AddNoSearchResultsItem(bool canSearchMore)
    {
      var item = new TreeItem(_searchTree) { ModelObject = SearchResultVm.CreateNoResult(this, canSearchMore) };
      _searchTree.Add(item);
    }

    internal void HideAllResultActions()
    {
      if (_searchTree?.VisibleItems is null || _searchTree.VisibleItems.Count == 0)
      {
        return;
      }
      foreach (TreeItem item in _searchTree.VisibleItems)
      {
        if (item.ModelObject is SearchResultVm searchResult)
        {
          searchResult.AreActionsVisible = false;
        }
      }
    }

    public async Task AddSearchResultAsFilterAsync(ElementSearchResultDto elementResult)
    {
      // Clear the text box to return to normal view + remove the tree.
      ResetSearch();

      DrillStructureFilter structureFilter = new()
      {
        ElementName = elementResult.StructureElement.DisplayName,
        FilterDto = new KpiDrillStructureFilterDto()
        {
          StructureNameId = elementResult.StructureNameId,
          ElementId = elementResult.StructureElement.Id
        }
      };
      await _kpisDashboardVm.AddStructureFilterAsync(structureFilter);
    }

    public async Task DisplayFoundElementAsync(ElementSearchResultDto elementResult, int kpiId)
    {
      // Only a KPI whose row is currently visible can be navigated to; otherwise the call does
      // nothing and the search stays open.
      TreeItem kpiItem = _kpisDashboardVm.VisibleItems.FirstOrDefault(i => i.ModelObject is KpiVm km && km.Kpi.Id == kpiId);
      if (kpiItem is null)
      {
        return;
      }
      // Clear the text box to return to normal view + remove the tree.
      // This has no effect for ways of displaying result as filter, but it is all right since the user will most of the time be taken to the bar chart and declare value.
      ResetSearch();
      try
      {
        await DisplayFoundElementAsync(elementResult, kpiItem);
      }
      finally
      {
        // IsBusy is cleared here as well, because the drill path sets it to true and may throw
        // before FindAndShowElementAsync resets it.
        _kpisDashboardVm.IsBusy = false;
      }
    }

    private async Task DisplayFoundElementAsync(ElementSearchResultDto elementResult, TreeItem kpiItem)
    {
      // If the KPI already shows the result's structure among its visible descendants, the element
      // is searched there without re-drilling.
      TreeItem structureExpandableItem = kpiItem.GetVisibleDescendants().FirstOrDefault(i => i.ModelObject is StructuresVm structures && structures.SelectedStructure.StructureId == elementResult.StructureId);
      if (structureExpandableItem != null)
      {
        await FindAndShowElementAsync(structureExpandableItem, elementResult);
      }
      else
      {
        // even if the structure is selected, if it has been collapsed below, then we need to re-select it with new navigation mode setting in OptionsPage 
        if (kpiItem.Children[0].Expanded)
        {
          await _kpisDashboardVm.ProcessItemSelectionAsync(kpiItem, Gesture.Selection);
          kpiItem.Children[0].Children.Clear();
        }
        if (kpiItem.Children[0].ModelObject is not StructuresVm structuresVm)
        {
          return;
        }
        _kpisDashboardVm.IsBusy = true;
        if (structuresVm.SelectedStructure.StructureId != elementResult.StructureId)
        {
          // The selected structure is changed without publishing a message, so no other listener
          // reacts before the drill below. FirstOrDefault yields null if the KPI has no such
          // structure.
          structuresVm.SetSelectedLevelWithoutMessagePublishing(structuresVm.Structures.FirstOrDefault(s => s.StructureId == elementResult.StructureId));
        }
        // Without the following line, the breadcrumbs generation crashes when trying to show the element found.
        structuresVm.Parent = (kpiItem.ModelObject as KpiVm)?.SelectedKpiValueGroup;
        structureExpandableItem = kpiItem.Children[0]; // StructuresVm item
        // Stale children are cleared so that the drill below rebuilds the elements of the newly
        // selected structure.
        structureExpandableItem.Children.Clear();
        _kpisDashboardVm.Expand(kpiItem); // Expand KPI item
        _kpisDashboardVm.Expand(kpiItem.Children[0]); // Expand structure item
        // The drill must complete before the element lookup, since the lookup scans the children
        // that this drill creates.
        await _kpisDashboardVm.DrillItemAsync(kpiItem.Children[0], Gesture.Selection);
        await FindAndShowElementAsync(kpiItem.Children[0], elementResult);
      }
    }

    private async Task FindAndShowElementAsync(TreeItem structuresItem, ElementSearchResultDto elementResult)
    {
      // Elements are matched by display name, so the first element with an equal name is taken
      // when names repeat.
      TreeItem foundElementItem = structuresItem.Children.FirstOrDefault(i => i.ModelObject is ElementsVm elements && elements.SelectedElement is ElementVm element && element.ElementName == elementResult.StructureElement.GetDisplayName());
      // Each pass drills the trailing "More" item to load the next page. The loop ends when the
      // element appears or no "More" item is left, so it terminates as long as each drill consumes
      // the "More" item.
      while (foundElementItem == null)
      {
        if (structuresItem.Children.LastOrDefault(i => i.ModelObject is ElementsVm elements && elements.SelectedElement is MoreElementVm) is null) // This means the element we're looking for is not in the list
        {
          break;
        }
        // Found out that "More" element VM is at the end of the tree, must drill it to load more elements.
        await _kpisDashboardVm.DrillItemAsync(structuresItem, Gesture.Extend);
        foundElementItem = structuresItem.Children.FirstOrDefault(i => i.ModelObject is ElementsVm elements && elements.SelectedElement is ElementVm element && element.ElementName == elementResult.StructureElement.GetDisplayName());
      }
      // The structure is expanded and the busy state cleared even when the element was not found.
      _kpisDashboardVm.Expand(structuresItem);
      _kpisDashboardVm.IsBusy = false;
      if (foundElementItem is null)
      {
        return;
      }
      // Scrolling is skipped when the item has no row assigned.
      ScrollToFoundRow(foundElementItem);
      await _kpisDashboardVm.AddSparklinesForDrilledStructure(structuresItem);
    }

    private bool CanMoveCurrentKpiIndex(int indexChange)
    {
      return _kpis.Count > 1;
    }

    private void MoveCurrentKpiIndex(int indexChange)
    {
      if (_kpis.Count == 1)
      {
        return;
      }
      // The index cycles through AllKpiIndex (-1), then 0 to Count-1. With 3 KPIs, +1 from 2 wraps
      // to -1, and -1 from -1 wraps to 2. Only single steps wrap correctly, because a larger
      // change only clamps to the opposite end.
      int currentKpiIndex = _currentKpiIndex + indexChange;
      if (currentKpiIndex >= _kpis.Count)
      {
        currentKpiIndex = AllKpiIndex;
      }
      if (currentKpiIndex < AllKpiIndex)
      {
        currentKpiIndex = _kpis.Count - 1;
      }
      _currentKpiIndex = currentKpiIndex;
      _hasBeenSwiped = true;
      UpdatePlaceholder();
    }

    private void UpdatePlaceholder()
    {
      if (_kpis.Count == 1)
      {
        // With a single KPI, _currentKpiIndex is always 0 here, so indexing is valid.
        SearchPlaceholderText = string.Format(Localization.Strings.SearchIn, _kpis[_currentKpiIndex].Name);
        return;
      }
      // Until the field is focused or the user has swiped, the placeholder invites swiping instead
      // of naming the search scope.
      SearchPlaceholderText = !IsFocused && !_hasBeenSwiped ? Localization.Strings.SwipeToSelect :
        string.Format(Localization.Strings.SearchIn, _currentKpiIndex == AllKpiIndex ? Localization.Strings.AllKpi : _kpis[_currentKpiIndex].Name);
    }

    /// <summary>
    /// Ask the View to scroll the list of KPI elements for the found item, so that the user can see it. Also highlight the row shortly.
    /// </summary>
    /// <param name="item"></param>
    private void ScrollToFoundRow(TreeItem item)
    {
      if (item.Row is not null)
      {
        _scrollToRowAndHighlightInteraction.Raise(item.Row.Value);
      }
    }

    public IMvxInteraction<int> ScrollToRowAndHighlightInteraction => _scrollToRowAndHighlightInteraction;

    private void ScrollToTop()
    {
      ShouldScrollToTop = true;
    }

    private void UpdateSearchSuggestions()
    {
      // Timer request here is a recommended workaround for the issue reported in EntryActions.cs:
      // https://github.com/dotnet/maui/issues/9931#issuecomment-1522674214
      _suggestionsTimer.Stop();
      _suggestionsTimer.Start();
    }

    /// <summary>
    /// This is async void on a timer thread. An exception from GetSearchSuggestions is caught and
    /// logged here, and Suggestions is set from that thread.
    /// </summary>
    private async void SuggestionsTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      if (string.IsNullOrEmpty(SearchText))
      {
        // Timer has elapsed with no changes since (text input is empty) - empty Suggestions array to not show the empty box.
        Suggestions = [];
        return;
      }

      try
      {
        // Timer has elapsed with no changes since - initiate search.
        var searchParameters = CreateSearchParameters(SearchText, SearchOperator.Contains, 5);
        IReadOnlyList<string> searchSuggestions = await _dashboardService.GetSearchSuggestions(searchParameters);
        Suggestions = searchSuggestions;
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Search suggestions failed");
      }
    }

    /// <summary>
    /// Creates search parameters according to the current ViewModel state. Burst into its own method in case more logic is needed here.
    /// </summary>
    /// <param name="searchTerm">Search prompt</param>
    /// <param name="searchOperator">Use Contains or Exact match</param>
    /// <param name="limit">Amount of matches to return. Pay attention this parameter is only used for suggestions [Getting Search Suggestions].</param>
    /// <returns></returns>
    private SearchParametersDto CreateSearchParameters(string searchTerm, SearchOperator searchOperator, int? limit = null)
    {
      SearchParametersDto searchParameters = new()
      {
        SearchTerm = searchTerm,
        DashboardId = _kpisDashboardVm.DashboardId,
        // The active dashboard filters are copied into the request so that results respect the
        // current filtering.
        ActiveFilters = [.._kpisDashboardVm.GetActiveFiltersForDashboard(_kpisDashboardVm.DashboardId).Select(f => f.FilterDto)],
        // if searching on only 1 KPI, get the KPI ID and the KPI value group ID and period ID to pass to search result processor (from database).
        KpiId = _currentKpiIndex == AllKpiIndex ? null : _kpis[_currentKpiIndex].Id,
        // ToDictionary throws if two selected value groups share a KpiId.
        SelectedValueGroupIdPerKpi = _kpisDashboardVm.GetSelectedKpiValueGroups().ToDictionary(vg => vg.KpiId, vg => vg.ValuesGroupId),
        SearchOperator = searchOperator,
        Limit = limit,
        Language = _kpisDashboardVm.CurrentLanguage,
        SelectedPeriodIdPerKpi = _kpisDashboardVm.GetSelectedKpiValueGroups().ToDictionary(vg => vg.KpiId, vg => vg.GetPeriodIdForDrill()),
      };
      return searchParameters;
    }

    public void Dispose()
    {
      // The handler is detached before disposal so that a pending elapse no longer reaches this
      // instance.
      _suggestionsTimer.Elapsed -= SuggestionsTimerElapsed;
      _suggestionsTimer.Dispose();
    }
  }
}
