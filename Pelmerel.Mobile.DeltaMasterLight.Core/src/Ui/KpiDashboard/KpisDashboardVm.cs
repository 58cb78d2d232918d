/*
 * Drives a KPI dashboard screen. It loads a dashboard database through a service factory and
 * builds a Tree of TreeItems, where each KPI row can open a structures row, element rows and,
 * under an element, another structures row. It keeps the flat VisibleItems collection bound to the
 * view in step with each expand and collapse. User actions arrive as messenger messages: a swipe
 * is stored as a pending message and replayed by a one-shot processing timer, while other gestures
 * run at once unless a swipe is still pending. Drills query the service and turn result rows into
 * element rows, and after each change the scaled numbers and sparkline layouts are recomputed,
 * mostly inside animation-manager begin/commit pairs. Structure filters are kept per dashboard id
 * and are sent with every KPI query.
 */
using Acr.UserDialogs;

using Ardalis.GuardClauses;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.Commons.Core.Net;
using ITimer = Pelmerel.Mobile.Commons.Core.Net.ITimer;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.Mvx;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Language;
using Pelmerel.Mobile.DeltaMasterLight.Core.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.StructureFilter;

using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
  /// <summary>
  /// ViewDestroy detaches the timer and animation-manager handlers and unsubscribes every message;
  /// Dispose disposes the subscription tokens, the dashboard service and the search view model.
  /// </summary>
  public class KpisDashboardVm : MvxViewModel, IDisposable
  {
    /// <summary>
    /// Interval assigned to the one-shot processing timer in StartProcessingTimer; each new swipe
    /// restarts the countdown, so only the newest pending message is processed once it elapses.
    /// </summary>
    private const int ProcessingTimerInterval = 300;
    /// <summary>
    /// Count of placeholder rows that CreateDummyElements adds and RemoveDummyElements removes by
    /// default when ShowDummiesWhileDrilling is set.
    /// </summary>
    private const int NumberOfDummieItems = 9;
    /// <summary>
    /// Caps how many child rows ScrollToExpandedItem counts below an expanded row; with 12 children
    /// on row 4 the target row is 5 + 4 = 9, and with 3 children it is 3 + 4 = 7.
    /// </summary>
    private const int MinVisibleItemsAfterExpansion = 5;
    /// <summary>
    /// Static, so it is shared by every instance. Each non-extend drill gives its new rows the
    /// current value as GroupScrollId and then increments it; an extend drill reuses the id of the
    /// existing first row so the appended rows scroll with the rest.
    /// </summary>
    private static int _nextGroupScrollId;

    /// <summary>
    /// Resolved from the MvvmCross IoC container when the instance is created rather than passed to
    /// the constructor.
    /// </summary>
    private readonly ILogger _logger = MvvmCross.Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<KpisDashboardVm>();
    private readonly IMvxMessenger _messenger;
    private readonly TimeProvider _timeProvider;
    private readonly IDataCultureService _languageService;
    /// <summary>
    /// Id of the horizontal scroll group whose rows stay interactive; Guid.Empty enables every row
    /// (see DisableItemsNotInActiveScrollGroup).
    /// </summary>
    private Guid _activeHorizontalScrollGroupId;
    private readonly ITimer _processingTimer;
    private readonly IDashboardServiceFactory _dashboardServiceFactory;
    /// <summary>
    /// Tokens of the twelve messenger subscriptions; kept so ViewDestroy can unsubscribe them and
    /// Dispose can dispose them.
    /// </summary>
    private MvxSubscriptionToken? _kpiValueGroupUpdatedMessage;
    private MvxSubscriptionToken? _kpiValueGroupDeviationChangedMessage;
    private MvxSubscriptionToken? _sortTypeUpdatedMessage;
    private MvxSubscriptionToken? _structureUpdatedMessage;
    private MvxSubscriptionToken? _elementSelectedMessage;
    private MvxSubscriptionToken? _groupScrollMessage;
    private MvxSubscriptionToken? _groupScrollFinishedMessage;
    private MvxSubscriptionToken? _removeStructureFilterMessage;
    private MvxSubscriptionToken? _addStructureFilterMessage;
    private MvxSubscriptionToken? _showStructureFiltersViewMessage;
    private MvxSubscriptionToken? _groupScrollGroupChangedMessage;
    private MvxSubscriptionToken? _showPercentageMessage;
    /// <summary>
    /// Swipe messages waiting for the processing timer. Storing one of the two always clears the
    /// other, so at most one is pending at a time.
    /// </summary>
    private StructureUpdatedMessage? _structureUpdatedMessageToProcess;
    private KpiValueGroupUpdatedMessage? _kpiValueGroupUpdatedMessageToProcess;
    private readonly IAnimationManager _animationManager;
    /// <summary>
    /// Set by InsertItems and RemoveItems while they edit VisibleItems; entering either method
    /// again while its flag is set throws InvalidOperationException.
    /// </summary>
    private bool _isRemovingItems;
    private bool _isInsertingItems;
    private IDashboardService? _dashboardService;

    /// <summary>
    /// Setting the service also raises IsRefreshVisible, because that property is computed from it.
    /// </summary>
    private IDashboardService? DashboardService
    {
      get => _dashboardService;
      set
      {
        _dashboardService = value;
        RaisePropertyChanged(nameof(IsRefreshVisible));
      }
    }

    public int DashboardId { get; private set; }

    public bool IsRefreshVisible => DashboardService != null;

    public bool IsEditable => DashboardService?.IsEditable ?? false;

    /// <summary>
    /// When true, drills first show NumberOfDummieItems placeholder rows and remove them after the
    /// query returns.
    /// </summary>
    public bool ShowDummiesWhileDrilling { get; set; } = false;

    public NumberPresentationMode NumberPresentationMode { get; private set; }

    /// <summary>
    /// Computed on each read; the IsBusy setter raises its change notification because the result
    /// depends on IsBusy.
    /// </summary>
    public bool CanActivateSparklines => CanSparklineBeActivated();

    public CultureInfo CurrentLanguage { get; private set; }

    /// <summary>
    /// Replaced as a whole by CreateDashboardAsync and ResetDashboard, so TreeItems taken from an
    /// older tree no longer belong to the one being shown.
    /// </summary>
    private Tree _tree = new();
    /// <summary>
    /// Filters per dashboard id. SwitchToDashboardAsync creates the empty list the first time a
    /// dashboard is shown; most members index this dictionary directly with DashboardId and so need
    /// that entry. ResetDashboard clears the entries of all dashboards.
    /// </summary>
    private readonly IDictionary<int, List<DrillStructureFilter>> _structureFiltersByDashboardId = new Dictionary<int, List<DrillStructureFilter>>();
    /// <summary>
    /// Last selected sparkline bar index per time structure type; ActivateAllSparklinesAsync
    /// replays these when sparklines are switched on, and ResetSparklineState clears them.
    /// </summary>
    private readonly IDictionary<TimeStructureType, int> _selectedHistoricIndexes = new Dictionary<TimeStructureType, int>();

    /// <summary>
    /// Fixed UTC cutoff: LoadDashboardAsync shows an update alert and returns Forbidden at or after
    /// this instant.
    /// </summary>
    private readonly DateTime _expirationDate = new(2027, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Rows requested by one drill. An Extend gesture adds the structure's previous limit, so a
    /// first drill requests rows 1 to 50 and one extend then requests rows 1 to 100.
    /// </summary>
    public int DrillResultLimit { get; set; } = 50;

    private SparklineActivationState _sparklineActivationState = SparklineActivationState.Deactivated;
    private int _rowToScrollTo;
    /// <summary>
    /// Scale mode applied to every KPI value group; it starts from the dashboard default, can fall
    /// back to Information in GetGlobalScaleMode, and is taken over from a group whose sort type
    /// changes.
    /// </summary>
    private ScaleMode _globalScaleMode = ScaleMode.Deviation;
    private bool _isSearchEnabled;
    private SearchVm? _searchVm;

    /// <summary>
    /// Weak subscription to the editing service's ModelChanged event; it exists only between
    /// BeginEditingAsync and CleanupAfterEditing.
    /// </summary>
    private MvxWeakEventSubscription<IDashboardEditingService, ModelChangedEventArgs, Task>? _modelChangedSubscription;

    public SparklineActivationState SparklineActivationState
    {
      get => _sparklineActivationState;
      private set => SetProperty(ref _sparklineActivationState, value);
    }

    /// <summary>
    /// The setter raises the change notification even when the value is unchanged, so the view
    /// scrolls again when the same row is requested twice.
    /// </summary>
    public int RowToScrollTo
    {
      get => _rowToScrollTo;
      set
      {
        _rowToScrollTo = value;
        RaisePropertyChanged(nameof(RowToScrollTo));
      }
    }

    public bool IsSearchEnabled
    {
      get => _isSearchEnabled;
      set => SetProperty(ref _isSearchEnabled, value);
    }

    public SearchVm? SearchVm
    {
      get => _searchVm;
      set => SetProperty(ref _searchVm, value);
    }

    /// <summary>
    /// Guard.Against.Null throws for any missing dependency. Every subscription uses a strong
    /// reference, so the messenger keeps this instance reachable until ViewDestroy unsubscribes.
    /// </summary>
    public KpisDashboardVm(IMvxMessenger messenger, ITimer processingTimer, IDashboardServiceFactory dashboardServiceFactory, TimeProvider timeProvider, IDataCultureService languageService)
    {
      _messenger = Guard.Against.Null(messenger);
      _processingTimer = Guard.Against.Null(processingTimer);
      _dashboardServiceFactory = Guard.Against.Null(dashboardServiceFactory);
      _timeProvider = Guard.Against.Null(timeProvider);
      _languageService = Guard.Against.Null(languageService);
      _animationManager = MvvmCross.Mvx.IoCProvider.Resolve<IAnimationManager>();
      _kpiValueGroupUpdatedMessage = messenger.Subscribe<KpiValueGroupUpdatedMessage>(HandleKpiValueGroupUpdatedMessage,
                                                                                      MvxReference.Strong);
      _kpiValueGroupDeviationChangedMessage = messenger.Subscribe<KpiValueGroupDeviationChangedMessage>(HandleKpiValueGroupDeviationChangedMessage,
                                                                                                   MvxReference.Strong);
      _sortTypeUpdatedMessage = messenger.Subscribe<SortTypeChangedMessage>(HandleSortTypeUpdatedMessage,
                                                                            MvxReference.Strong);
      _structureUpdatedMessage = messenger.Subscribe<StructureUpdatedMessage>(HandleStructureUpdatedMessage,
                                                                              MvxReference.Strong);
      _elementSelectedMessage = messenger.Subscribe<ElementSelectedMessage>(HandleElementSelectedMessageAsync,
                                                                            MvxReference.Strong);
      _groupScrollMessage = messenger.Subscribe<GroupScrollMessage>(HandleGroupScrollMessage,
                                                                    MvxReference.Strong);
      _groupScrollFinishedMessage = messenger.Subscribe<GroupScrollFinishedMessage>(HandleGroupScrollFinishedMessage,
                                                                                          MvxReference.Strong);
      _removeStructureFilterMessage = messenger.Subscribe<RemoveStructureFilterMessage>(HandleRemoveStructureFilterMessageAsync,
                                                                                        MvxReference.Strong);
      _addStructureFilterMessage = messenger.Subscribe<AddStructureFilterMessage>(HandleAddStructureFilterMessageAsync,
                                                                                   MvxReference.Strong);
      _showStructureFiltersViewMessage = messenger.Subscribe<ShowStructureFiltersViewMessage>(HandleShowStructureFiltersViewMessageAsync,
                                                                                              MvxReference.Strong);
      _groupScrollGroupChangedMessage = messenger.Subscribe<GroupScrollGroupChangedMessage>(HandleGroupScrollGroupChangedMessage,
                                                                                            MvxReference.Strong);
      _showPercentageMessage = messenger.Subscribe<ShowPercentageMessage>(HandleShowPercentageMessage,
                                                                          MvxReference.Strong);
      // OnProcessingTimerElapsed moves its work onto the main thread with InvokeOnMainThread
      // before touching the tree.
      _processingTimer.Elapsed += OnProcessingTimerElapsed;
      // The UI lock follows the animation manager, so input is locked while an animation runs.
      _animationManager.IsAnimatingChanged += _animationManager_IsAnimatingChanged;
    }

    /// <summary>
    /// Undoes the constructor's registrations: both event handlers and each of the twelve
    /// subscriptions, then lets the base class finish.
    /// </summary>
    public override void ViewDestroy(bool viewFinishing = true)
    {
      _processingTimer.Elapsed -= OnProcessingTimerElapsed;
      _animationManager.IsAnimatingChanged -= _animationManager_IsAnimatingChanged;
      _messenger.Unsubscribe<KpiValueGroupUpdatedMessage>(_kpiValueGroupUpdatedMessage!);
      _messenger.Unsubscribe<KpiValueGroupDeviationChangedMessage>(_kpiValueGroupDeviationChangedMessage!);
      _messenger.Unsubscribe<SortTypeChangedMessage>(_sortTypeUpdatedMessage!);
      _messenger.Unsubscribe<StructureUpdatedMessage>(_structureUpdatedMessage!);
      _messenger.Unsubscribe<ElementSelectedMessage>(_elementSelectedMessage!);
      _messenger.Unsubscribe<GroupScrollMessage>(_groupScrollMessage!);
      _messenger.Unsubscribe<GroupScrollFinishedMessage>(_groupScrollFinishedMessage!);
      _messenger.Unsubscribe<RemoveStructureFilterMessage>(_removeStructureFilterMessage!);
      _messenger.Unsubscribe<AddStructureFilterMessage>(_addStructureFilterMessage!);
      _messenger.Unsubscribe<ShowStructureFiltersViewMessage>(_showStructureFiltersViewMessage!);
      _messenger.Unsubscribe<GroupScrollGroupChangedMessage>(_groupScrollGroupChangedMessage!);
      _messenger.Unsubscribe<ShowPercentageMessage>(_showPercentageMessage!);
      base.ViewDestroy(viewFinishing);
    }

    private void _animationManager_IsAnimatingChanged(object? sender, bool e)
    {
      IsUserInterfaceLocked = e;
    }

    /// <summary>
    /// Removes one filter of the current dashboard, reloads the KPIs with hasFilterChanged so
    /// sparklines lay out as a filter animation, then cancels any running animation. List.Remove
    /// leaves the list unchanged when the filter is not present, but the dashboard is still
    /// refreshed.
    /// </summary>
    private async void HandleRemoveStructureFilterMessageAsync(RemoveStructureFilterMessage msg)
    {
      if (_structureFiltersByDashboardId[DashboardId] == null || _structureFiltersByDashboardId[DashboardId].Count == 0) return;
      _structureFiltersByDashboardId[DashboardId].Remove(msg.FilterToRemove);
      await RefreshDashboardAsync(hasFilterChanged: true);
      await _animationManager.CancelCurrentAnimation();
    }

    /// <summary>
    /// Opens the filters page with a callback; the callback removes each chosen filter and
    /// refreshes without the filter-change flag, and a null or empty selection changes nothing.
    /// </summary>
    private async void HandleShowStructureFiltersViewMessageAsync(ShowStructureFiltersViewMessage msg)
    {
      var parameter = new StructureFiltersParameter(
          msg.FilteredKpi,
          async filtersToRemove =>
          {
            if (filtersToRemove == null || filtersToRemove.Count == 0)
              return;

            foreach (var filter in filtersToRemove)
            {
              _structureFiltersByDashboardId[DashboardId].Remove(filter);
            }

            await RefreshDashboardAsync();
          });

      var navigationService = MvvmCross.Mvx.IoCProvider.Resolve<IMvxNavigationService>();
      await navigationService.Navigate<StructureFiltersVm, StructureFiltersParameter>(parameter);
    }

    private async void HandleAddStructureFilterMessageAsync(AddStructureFilterMessage msg)
    {
      await AddStructureFilterAsync(msg.Filter);
    }

    /// <summary>
    /// The processing timer is stopped first so a pending swipe is not replayed during the refresh;
    /// the pending message itself stays stored. The refresh runs inside an AddFilterCaptions
    /// animation that is committed afterwards.
    /// </summary>
    public async Task AddStructureFilterAsync(DrillStructureFilter filter)
    {
      _processingTimer.Stop();
      _structureFiltersByDashboardId[DashboardId].Add(filter);
      await _animationManager.BeginAnimation(AnimationType.AddFilterCaptions);
      await RefreshDashboardAsync(hasFilterChanged: true);
      await _animationManager.CommitAnimation();
    }

    #region Edit Dashboard

    public IDashboardEditingService? DashboardEditingService { get; private set; }

    /// <summary>
    /// Needs a loaded DashboardService, whose database path is used to create a separate editing
    /// service. On a non-Ok result it logs and returns before subscribing, opening a transaction or
    /// making KPIs editable; on success the order is subscribe, begin transaction, then enable
    /// editing on each KPI.
    /// </summary>
    public async Task BeginEditingAsync()
    {
      var (result, filterEditing) = await _dashboardServiceFactory.CreateServiceForEditingAsync(DashboardService!.DatabasePath);
      DashboardEditingService = filterEditing;
      if (result != DashboardInitResult.Ok)
      {
        _logger.LogError("Failed to create service for editing dashboard. Reason: {Result}", result);
        return;
      }

      _modelChangedSubscription = DashboardEditingService.WeakSubscribe<IDashboardEditingService, ModelChangedEventArgs, Task>(nameof(DashboardEditingService.ModelChanged), OnModelChanged);
      await filterEditing!.BeginTransactionAsync();
      SetToEditing(true);
    }

    /// <summary>
    /// KPIs leave edit mode before the commit runs; whether the commit succeeds or is rolled back,
    /// CleanupAfterEditing then ends the session.
    /// </summary>
    public async Task CompleteEditingAsync()
    {
      SetToEditing(false);
      try
      {
        await DashboardEditingService!.CommitTransactionAsync();
      }
      catch (Exception ex)
      {
        // A failed commit is rolled back, so the model is reloaded to show the stored values.
        _logger.LogError(ex, "Cannot save the edited values.");
        await DashboardEditingService!.RollbackTransactionAsync();
      }
      CleanupAfterEditing();
    }

    /// <summary>
    /// Needs an active editing session, since the editing service is dereferenced without a null
    /// check.
    /// </summary>
    public async Task CancelEditingAsync()
    {
      SetToEditing(false);
      await DashboardEditingService!.RollbackTransactionAsync();
      CleanupAfterEditing();
    }

    /// <summary>
    /// The subscription is disposed before the service, so no further ModelChanged events reach
    /// OnModelChanged during disposal; both fields are nulled so a later session starts fresh.
    /// </summary>
    private void CleanupAfterEditing()
    {
      _modelChangedSubscription!.Dispose();
      _modelChangedSubscription = null;
      DashboardEditingService!.Dispose();
      DashboardEditingService = null;
    }

    /// <summary>
    /// Forwards the change to each KPI in turn, awaiting each one, and rescales all numbers once at
    /// the end.
    /// </summary>
    private async Task OnModelChanged(object? sender, ModelChangedEventArgs e)
    {
      foreach (var kpiVm in GetKpiVms())
        await kpiVm!.OnModelChanged(DashboardEditingService!, e);

      ApplyPelmerelNumbersToDashboard();
    }

    /// <summary>
    /// Switches edit mode on or off for every KPI row of the current tree.
    /// </summary>
    private void SetToEditing(bool value)
    {
      foreach (var kpiVm in GetKpiVms())
        kpiVm!.IsEditable = value;
    }

    #endregion

    /// <summary>
    /// IsBusy acts as a re-entry guard: a selection arriving while another runs is dropped, not
    /// queued. The early return still passes through finally, which sets IsBusy to false.
    /// Exceptions are logged and not rethrown.
    /// </summary>
    internal async Task ProcessItemSelectionAsync(TreeItem selectedItem, Gesture gesture)
    {
      try
      {
        if (IsBusy) return;

        IsBusy = true;
        await SelectItemAsync(selectedItem, gesture);
      }
      catch (Exception e)
      {
        _logger.LogError(e, e.Message);
      }
      finally
      {
        IsBusy = false;
      }
    }

    /// <summary>
    /// Checks the item's model against KpiVm, StructuresVm and ElementsVm in turn and expands,
    /// collapses, re-sorts or re-drills accordingly.
    /// </summary>
    private async Task SelectItemAsync(TreeItem selectedItem, Gesture gesture)
    {
      // KPI row: an expanded KPI hides the sparklines of its structures row and collapses both
      // levels; a collapsed KPI with a structures child is expanded and drilled.
      if (selectedItem.ModelObject is KpiVm kpiVm)
      {
        if (selectedItem.Expanded)
        {
          if (selectedItem.HasChildren)
          {
            ResetSparklineForCollapsedStructure(selectedItem.Children[0]);
          }

          Collapse(selectedItem);
          if (selectedItem.HasChildren) Collapse(selectedItem.Children[0]);
        }
        else if (selectedItem.HasChildren)
        {
          // Old element rows from a previous drill are discarded so the drill starts from an empty
          // child list.
          selectedItem.Children[0].Children.Clear();
          if (ShowDummiesWhileDrilling) CreateDummyElements(selectedItem.Children[0]);

          if (selectedItem.Children[0].ModelObject is StructuresVm structuresVm)
          {
            // The order follows the gesture, and the structures row is bound to the KPI's
            // currently selected value group before drilling.
            structuresVm.OrderType = GetNextOrderType(gesture, structuresVm);
            structuresVm.Parent = kpiVm.SelectedKpiValueGroup;
          }
          Expand(selectedItem);
          Expand(selectedItem.Children[0]);

          // DrillStructuresItem leaves a non-extended structures row collapsed, so the Expand call
          // below is what inserts the new element rows into VisibleItems.
          await DrillItemAsync(selectedItem.Children[0], gesture);
          // The placeholders were inserted into VisibleItems by the earlier Expand and are no
          // longer tree children after the drill cleared them, so they are removed from the
          // visible list directly.
          if (ShowDummiesWhileDrilling) RemoveDummyElements(selectedItem, selectedItem.Children[0]);

          // No children only happens when the query returned null; an empty result still adds a
          // "no data" info row, which keeps the KPI open.
          if (selectedItem.Children[0].Children.Count > 0)
          {
            Expand(selectedItem.Children[0]);
            ScrollToExpandedItem(selectedItem.Children[0]);
            await AddSparklinesForDrilledStructure(selectedItem.Children[0]);
          }
          else
          {
            Collapse(selectedItem);
          }
        }
      }

      // Structures row: when expanded it handles a swipe to another structure, a sort gesture, an
      // Extend on the "more" row, or a plain tap that collapses; when collapsed it drills.
      if (selectedItem.ModelObject is StructuresVm structuresModelObject)
      {
        if (selectedItem.Expanded)
        {
          // Swipe: the element rows now shown are replaced in place by the new drill's rows.
          // ReplaceDummyElements works here because the drill leaves the row collapsed.
          if (selectedItem.IsSwipeSelection)
          {
            var numberOfItemsToRemove = selectedItem.Children.Count;
            selectedItem.DeactivatePercentageMode();

            await DrillItemAsync(selectedItem, gesture);
            // Example: 7 old rows and 4 new ones replace 4 rows and remove 3; 3 old and 8 new
            // replace 3 rows and insert 5.
            ReplaceDummyElements(selectedItem, numberOfItemsToRemove);
            await AddSparklinesForDrilledStructure(selectedItem);
          }
          else if (gesture == Gesture.SortByStructure || gesture == Gesture.SortByInformationValue || gesture == Gesture.SortByDeviationValue)
          {
            // A sort gesture moves to the next order type before re-drilling the same structure.
            structuresModelObject.OrderType = GetNextOrderType(gesture, structuresModelObject);

            var numberOfItemsToRemove = selectedItem.Children.Count;
            // Expanded element rows are collapsed first so only direct element rows follow the
            // structures row, matching the count that gets replaced.
            Collapse(selectedItem.GetExpandedChildren());

            await DrillItemAsync(selectedItem, gesture);
            ReplaceDummyElements(selectedItem, numberOfItemsToRemove);
            // The drill left the row collapsed, so it is marked expanded again before sparklines
            // are added.
            selectedItem.Expanded = true;
            await AddSparklinesForDrilledStructure(selectedItem);
          }
          else
          {
            // Extend: the last child is the "more" row. The drill removes it and appends the new
            // rows, so skipping the first Count - 1 children yields exactly the appended rows.
            // Example: 50 rows plus "more" gives 51 children; after the drill Skip(50) returns the
            // new rows, which take the old "more" row's place in VisibleItems.
            if (gesture == Gesture.Extend)
            {
              var lastChildItem = selectedItem.Children.Last();

              var numberOfItemsToRemove = selectedItem.Children.Count - 1;
              await DrillItemAsync(selectedItem, gesture);
              var newItems = selectedItem.Children.Skip(numberOfItemsToRemove);
              Replace(lastChildItem, newItems);
              await AddSparklinesForDrilledStructure(selectedItem);
              // Returns here so the extended row is not collapsed by the code below.
              return;
            }

            // A plain tap on an expanded structures row hides its sparklines and collapses it
            // together with its parent row, whether that parent is a KPI row or an element row.
            ResetSparklineForCollapsedStructure(selectedItem);
            Collapse(selectedItem);
            if (selectedItem.Parent.ModelObject is KpiVm)
            {
              Collapse(selectedItem.Parent);
            }
            else if (selectedItem.Parent.ModelObject is ElementsVm)
            {
              Collapse(selectedItem.Parent);
            }
          }
        }
        else
        {
          // A collapsed structures row is drilled like the KPI case; the second Expand is needed
          // because the drill ends with the row collapsed.
          selectedItem.Children.Clear();
          if (ShowDummiesWhileDrilling) CreateDummyElements(selectedItem);
          Expand(selectedItem);
          await DrillItemAsync(selectedItem, gesture);
          if (ShowDummiesWhileDrilling) RemoveDummyElements(selectedItem, selectedItem);
          Expand(selectedItem);
          await AddSparklinesForDrilledStructure(selectedItem);
        }
      }

      // Element row: when expanded it collapses after hiding the sparklines of its sub-structures
      // row. When collapsed, DrillElementsItem builds a sub-structures row without a query, and
      // that row is then drilled with the service.
      if (selectedItem.ModelObject is ElementsVm)
      {
        if (selectedItem.Expanded)
        {
          if (selectedItem.HasChildren)
          {
            ResetSparklineForCollapsedStructure(selectedItem.Children[0]);
          }

          Collapse(selectedItem);
        }
        else
        {
          await DrillItemAsync(selectedItem, gesture);
          Expand(selectedItem);

          if (selectedItem.HasChildren)
          {
            if (ShowDummiesWhileDrilling) CreateDummyElements(selectedItem.Children[0]);
            Expand(selectedItem.Children[0]);
            await DrillItemAsync(selectedItem.Children[0], gesture);
            if (ShowDummiesWhileDrilling) RemoveDummyElements(selectedItem, selectedItem.Children[0]);
            Expand(selectedItem.Children[0]);
            ScrollToExpandedItem(selectedItem.Children[0]);
            await AddSparklinesForDrilledStructure(selectedItem.Children[0]);
          }
        }
      }
    }

    /// <summary>
    /// SortByStructure cycles BySortId, ByName, ByNameInverted and back to BySortId, and any value
    /// order also goes to BySortId. SortByInformationValue toggles ByInformationValue and its
    /// inverse. Selection picks the default for the global scale mode, and any other gesture gives
    /// BySortId.
    /// </summary>
    private OrderType GetNextOrderType(Gesture gesture, StructuresVm vm)
    {
      var currentOrderType = vm.OrderType;

      switch (gesture)
      {
        case Gesture.SortByStructure:
          return currentOrderType switch
          {
            OrderType.ByName => OrderType.ByNameInverted,
            OrderType.BySortId => OrderType.ByName,
            _ => OrderType.BySortId
          };
        case Gesture.SortByInformationValue:
          return currentOrderType == OrderType.ByInformationValue
                   ? OrderType.ByInformationValueInverted
                   : OrderType.ByInformationValue;
        case Gesture.SortByDeviationValue:
          var indexOfSelectedDeviationValue = vm.SelectedStructure.IndexOfSelectedDeviationValue;
          return GetDeviationOrderType(currentOrderType, indexOfSelectedDeviationValue);
        case Gesture.Selection:
          return _globalScaleMode switch
          {
            ScaleMode.Deviation => OrderType.ByEvaluationValue,
            ScaleMode.Information => OrderType.ByInformationValue,
            _ => OrderType.BySortId
          };
        default:
          return OrderType.BySortId;
      }
    }

    /// <summary>
    /// Index 0 selects evaluation order and any other index selects navigation order, while
    /// repeating the current kind inverts it. For example, ByEvaluationValue with index 0 becomes
    /// ByEvaluationValueInverted, and with index 1 it switches to ByNavigationValue.
    /// </summary>
    private OrderType GetDeviationOrderType(OrderType currentOrderType, int indexOfSelectedDeviationValue)
    {
      return currentOrderType switch
      {
        OrderType.ByEvaluationValue when indexOfSelectedDeviationValue != 1 => OrderType.ByEvaluationValueInverted,
        OrderType.ByEvaluationValueInverted when indexOfSelectedDeviationValue != 1 => OrderType.ByEvaluationValue,
        OrderType.ByNavigationValue when indexOfSelectedDeviationValue != 0 => OrderType.ByNavigationValueInverted,
        OrderType.ByNavigationValueInverted when indexOfSelectedDeviationValue != 0 => OrderType.ByNavigationValue,
        _ => indexOfSelectedDeviationValue !=  0 ? OrderType.ByNavigationValue : OrderType.ByEvaluationValue
      };
    }

    /// <summary>
    /// Does nothing when sparklines are off, the item is not a structures row, or no selected value
    /// group has history data. Otherwise it shows the sparkline column with an animation, raises
    /// the layout interaction so the table resizes, relays out every row below, then animates the
    /// element sparklines from Deactivated to the current state.
    /// </summary>
    internal async Task AddSparklinesForDrilledStructure(TreeItem selectedItem)
    {
      if (SparklineActivationState == SparklineActivationState.Deactivated)
      {
        return;
      }

      var structuresVm = selectedItem.ModelObject as StructuresVm;
      if (structuresVm == null)
      {
        return;
      }

      var keyFigureColumnContainsSparkline = GetSelectedKpiValueGroups().Any(g => g.HasHistoryData);
      if (!keyFigureColumnContainsSparkline) return;

      var structuresIndex = VisibleItems.IndexOf(selectedItem);

      await _animationManager.Animate(AnimationType.SparklineStateChange, () => { structuresVm.DisplaySparkline(true); });
      _updateKpiTableLayoutInteraction.Raise();
      RelayoutSparklines(structuresIndex + 1);

      await _animationManager.Animate(AnimationType.SparklineStateChange,
                                      () => structuresVm.LayoutSparklinesOnElementsOfSelectedStructure(new SparklineStateChange(SparklineActivationState.Deactivated, SparklineActivationState, isFilterAnimation: false)));
    }

    /// <summary>
    /// Lays out each KPI and structures row from startingIndex to the end as a change from
    /// Deactivated to the current state; other rows are skipped. A structures row at index 3 leads
    /// to a relayout from index 4.
    /// </summary>
    private void RelayoutSparklines(int startingIndex)
    {
      var stateChange = new SparklineStateChange(SparklineActivationState.Deactivated, SparklineActivationState, isFilterAnimation: false);

      for (var i = startingIndex; i < VisibleItems.Count; ++i)
      {
        if (VisibleItems[i].ModelObject is KpiVm kpiVm)
        {
          kpiVm.LayoutSparkline(stateChange);
        }
        else if (VisibleItems[i].ModelObject is StructuresVm structuresVm)
        {
          structuresVm.LayoutSparklinesOnElementsOfSelectedStructure(stateChange);
        }
      }
    }

    /// <summary>
    /// Reverse of AddSparklinesForDrilledStructure, without the animation manager: element
    /// sparklines are laid out toward Deactivated, then the column is hidden.
    /// </summary>
    private void ResetSparklineForCollapsedStructure(TreeItem selectedItem)
    {
      if (SparklineActivationState == SparklineActivationState.Deactivated)
      {
        return;
      }

      if (selectedItem.ModelObject is not StructuresVm structuresVm)
      {
        return;
      }

      structuresVm.LayoutSparklinesOnElementsOfSelectedStructure(new SparklineStateChange(SparklineActivationState, SparklineActivationState.Deactivated, isFilterAnimation: false));
      structuresVm.DisplaySparkline(false);
    }

    /// <summary>
    /// An expanded row that is not a structures row is skipped, so an open element row is not
    /// rebuilt; structures rows are drilled whether expanded or not.
    /// </summary>
    internal async Task DrillItemAsync(TreeItem item, Gesture gesture)
    {
      if (item.Expanded && item.ModelObject is not StructuresVm) return;

      if (item.ModelObject is ElementsVm)
      {
        DrillElementsItem(item);
      }

      if (item.ModelObject is StructuresVm structuresVm)
      {
        if (gesture == Gesture.Selection)
        {
          // With a plain selection, the order follows the global scale mode. Percentile scaling
          // uses evaluation order when deviation index 0 is selected and navigation order
          // otherwise.
          structuresVm.OrderType = _globalScaleMode switch
          {
            ScaleMode.Structure => OrderType.BySortId,
            ScaleMode.Information => OrderType.ByInformationValue,
            ScaleMode.Deviation => item.GetSelectedKpiValueGroup().IndexOfSelectedDeviationValue == 0
                                                   ? OrderType.ByEvaluationValue
                                                   : OrderType.ByNavigationValue,
            _ => OrderType.ByEvaluationValue
          };
        }

        // Example: a limit of 50 and a previous structure limit of 50 give 100;
        // DrillStructuresItem stores 100 back on the structure, so the next extend requests 150.
        var resultLimit = DrillResultLimit;
        if (gesture == Gesture.Extend)
        {
          resultLimit += structuresVm.SelectedStructure.DrillResultLimit;
        }

        await DrillStructuresItem(item, resultLimit, gesture);
      }
    }

    /// <summary>
    /// Builds, without a service call, one child row holding the structures that
    /// GetUnselectedStructures returns for the current filter names, ordered by StructureId. It
    /// returns without changes unless the row is an element row with an ElementVm selected under a
    /// structures row.
    /// </summary>
    private void DrillElementsItem(TreeItem? elementsItem)
    {
      if (elementsItem?.ModelObject is not ElementsVm elementsVm ||
          elementsVm.SelectedElement is not ElementVm elementVm ||
          elementsItem.Parent.ModelObject is not StructuresVm structuresVm)
      {
        return;
      }

      elementsItem.Children.Clear();

      var unselectedStructures = new List<StructureVm>();
      var tmpStructuresVm = new StructuresVm(structuresVm);

      unselectedStructures.AddRange(tmpStructuresVm.GetUnselectedStructures(from f in _structureFiltersByDashboardId[DashboardId]
                                                                            select f.FilterDto.StructureNameId));

      // With no structures left the element row gets no child, and SelectItemAsync's HasChildren
      // check then skips the second drill.
      if (unselectedStructures.Count <= 0) return;

      var currentIndex = structuresVm.IndexOfSelectedStructure;
      // Keeps the current index unless it is at or past the last index of the copied structures,
      // in which case it wraps to 0; with 3 structures, index 2 gives 0 and index 1 gives 1.
      var nextIndex = currentIndex >= (tmpStructuresVm.Structures?.Count - 1) ? 0 : structuresVm.IndexOfSelectedStructure;

      // The new row carries the element name as its last selected cell value.
      var structureItem = new TreeItem(elementsItem.OwnerTree)
      {
        LastSelectedCellValue = elementVm.ElementName,
        Parent = elementsItem
      };
      unselectedStructures = unselectedStructures.OrderBy(d => d.StructureId).ToList();

      var subStructuresVm = new StructuresVm(unselectedStructures,
                                             elementVm);
      structureItem.ModelObject = subStructuresVm;

      // Added collapsed; the caller expands it after deciding to drill, and the first structure to
      // drill is chosen last.
      structureItem.Expanded = false;
      elementsItem.Add(structureItem);
      subStructuresVm.SelectedStructure = subStructuresVm.Structures[nextIndex];
    }

    /// <summary>
    /// For a non-extend drill, old rows are cleared and, under a KPI row, the available structures
    /// exclude those the KPI is filtered on. The query always starts at row 1 and ends at
    /// resultLimit; an extend re-reads the rows already shown and skips them below.
    /// </summary>
    private async Task DrillStructuresItem(TreeItem structuresItem, int resultLimit, Gesture gesture)
    {
      var modelObject = structuresItem.ModelObject;
      if (modelObject is not StructuresVm structuresVm) return;

      var selectedKpiValueGroupVm = structuresItem.GetSelectedKpiValueGroup();

      if (gesture != Gesture.Extend)
      {
        structuresItem.Children.Clear();
        if (structuresItem.Parent.ModelObject is KpiVm kpiVm)
        {
          structuresVm.UpdateAvailableStructures(from s in kpiVm.Filters
                                                 select s.FilterDto.StructureNameId);
        }
      }
      var structureFilters = structuresItem.GetSelectedStructureFilters();

      // Direction and kind of the sort come from the row's order type and the KPI's sign and scale
      // rules in GetCurrentDrillSortType.
      var sortType = GetCurrentDrillSortType(structuresItem, selectedKpiValueGroupVm);

      structuresVm.SelectedStructure.DrillResultLimit = resultLimit;

      // Structure sorts need no value; value sorts pass the id of the value that the row's order
      // type refers to.
      var sortParameter = sortType.IsStructureSortType() ?
                            KpiDrillSortParameterDto.CreateForSortByStructure(sortType) :
                            KpiDrillSortParameterDto.CreateForSortByValue(sortType, selectedKpiValueGroupVm.GetActiveValueId(((StructuresVm)structuresItem.ModelObject).OrderType));
      var query = new KpiDrillQueryDto
                  {
                    DashboardId = selectedKpiValueGroupVm.DashboardId,
                    KpiId = selectedKpiValueGroupVm.KpiId,
                    ValueGroupIds = [selectedKpiValueGroupVm.ValuesGroupId],
                    GroupByStructureId = structuresVm.SelectedStructure.StructureId,
                    StructureFilters = structureFilters!,
                    SortParameter = sortParameter,
                    SelectedPeriodId = selectedKpiValueGroupVm.GetPeriodIdForDrill(),
                    Language = CurrentLanguage,
                    ExcludeAggregations = true,
                    LowerRowNumber = 1,
                    UpperRowNumber = resultLimit
                  };

      var result = await DashboardService!.DrillKpiAsync(query);

      // Removing the trailing "more" row first makes firstNewRow equal the number of data rows
      // already shown.
      if (gesture == Gesture.Extend)
      {
        structuresItem.Children.RemoveAt(structuresItem.Children.Count-1);
      }

      var colorInterpretation = selectedKpiValueGroupVm.ColorInterpretation;
      var firstNewRow = structuresItem.Children.Count;
      // The counter is incremented before the null-result check, so a drill that returns null
      // still uses up an id.
      var groupScrollId = _nextGroupScrollId;
      if (gesture != Gesture.Extend)
      {
        _nextGroupScrollId++;
      }
      else
      {
        groupScrollId = ((ElementsVm)structuresItem.Children[0].ModelObject).SelectedElement!.GroupScrollId;
      }

      // A null result leaves the row collapsed with no new children.
      if (result == null)
      {
        structuresItem.Expanded = false;
        return;
      }

      // firstNewRow is 0 for a fresh drill, since its children were cleared, so every returned row
      // is used.
      var rows = result.Rows.Skip(firstNewRow).Select(r => new ElementVm(r, selectedKpiValueGroupVm, structuresVm.SelectedStructure, gesture) { GroupScrollId = groupScrollId }).ToArray();
      if (gesture == Gesture.Extend)
      {
        // Extend appends to the structure's element list; other drills replace the list.
        structuresVm.SelectedStructure.AddElements(rows);
      }
      else
      {
        structuresVm.SelectedStructure.SetElements(rows);
      }

      // Scaling uses GetCurrentSortType, which under an element row picks the positive or negative
      // variant from that element's sign.
      structuresVm.ApplyPelmerelNumberValuesOnElementsOfSelectedStructure(GetCurrentSortType(structuresItem, selectedKpiValueGroupVm), colorInterpretation);

      var elementsVms = rows.Select(evm => new ElementsVm([evm], structuresVm)).ToList();

      // A "more" row is added when rows exist beyond UpperRowNumber, and Extend later replaces it.
      if (result.HasMoreUpperRowNumbers)
      {
        var upperRowAvailableElementVm = new MoreElementVm(structuresVm.SelectedStructure);
        elementsVms.Add(new ElementsVm(new[] { upperRowAvailableElementVm }, structuresVm));
      }

      // An empty result gets an info row instead of leaving the row without children.
      if (result.Rows.Count == 0)
      {
        var infoElementVm = new InfoElementVm(structuresVm.SelectedStructure, Strings.NoDataAvailable);
        elementsVms.Add(new ElementsVm(new[] { infoElementVm }, structuresVm));
      }

      // Only the final row, whether data, "more" or info, is flagged as the last item.
      var lastElementsVm = elementsVms.LastOrDefault();
      var lastElementVm = lastElementsVm?.Elements.FirstOrDefault();
      if (lastElementVm != null)
      {
        lastElementVm.IsLastItem = true;
      }

      // Each wrapper becomes a collapsed child TreeItem; FillinElementDummies runs after the item
      // is attached to its parent.
      foreach (var evm in elementsVms)
      {
        var item = new TreeItem(structuresItem.OwnerTree)
        {
          LastSelectedCellValue = structuresVm.SelectedStructure.NameId,
          Parent = structuresItem,
          ModelObject = evm,
          Expanded = false
        };
        structuresItem.Add(item);
        item.FillinElementDummies();
      }

      // Extend refreshes the tree's own visible list and leaves the row expanded; other drills end
      // collapsed so the caller's Expand inserts the rows, since Expand ignores rows that are
      // already expanded.
      if (gesture == Gesture.Extend)
      {
        structuresItem.OwnerTree.UpdateVisibleItems();
      }
      else
      { 
        structuresItem.Expanded = false;
      }
    }

    /// <summary>
    /// Only structures rows get placeholders; each one is a tree child wrapping a DummyElementVm
    /// for the selected structure.
    /// </summary>
    private void CreateDummyElements(TreeItem selectedItem)
    {
      if (selectedItem.ModelObject is not StructuresVm structuresVm) return;

      for (var i = 0; i < NumberOfDummieItems; i++)
      {
        var elementsVm = new ElementsVm(new List<BaseElementVm>() { new DummyElementVm(structuresVm.SelectedStructure) }, null);
        selectedItem.Add(new TreeItem(_tree)
                         { Expanded = false, ModelObject = elementsVm });
      }
    }

    /// <summary>
    /// Works on VisibleItems only: it removes the given number of rows directly after
    /// itemToRemoveFrom. With that row at index 4, index 5 is removed nine times by default, so the
    /// placeholders must be exactly the rows that follow it.
    /// </summary>
    private void RemoveDummyElements(TreeItem selectedItem, TreeItem itemToRemoveFrom, int numbersOfItemsToRemove = NumberOfDummieItems)
    {
      var visibleItems = VisibleItems;
      var selectedItemIndex = VisibleItems.IndexOf(itemToRemoveFrom) + 1;
      for (var i = 0; i < numbersOfItemsToRemove; ++i)
      {
        visibleItems.RemoveAt(selectedItemIndex);
      }
    }

    /// <summary>
    /// Returns without changes for a null, expanded or fixed row, a missing visible list, or a row
    /// that is not in the list. Otherwise it marks the row expanded in the tree and swaps the given
    /// number of existing rows after it for its new visible descendants.
    /// </summary>
    private void ReplaceDummyElements(TreeItem item, int numberOfDummies)
    {
      if (item == null || item.Expanded || !item.CanChangeExpansion) return;
      var items = VisibleItems;
      if (items is null) return;

      _tree.SetItemExpanded(item, true);
      var elementsVms = item.GetVisibleDescendants().ToList();
      var insertionIndex = VisibleItems.IndexOf(item) + 1;
      if (insertionIndex < 1) return;
      try
      {
        // Overwrites the first min(new, old) rows after the item, then removes the surplus old
        // rows or inserts the remaining new ones. Example with 9 old and 4 new: 4 replaced, then 5
        // removed at insertionIndex + 4.
        var newItems = elementsVms.Take(Math.Min(elementsVms.Count, numberOfDummies)).ToArray();
        items.ReplaceAfter(item, newItems);

        if (elementsVms.Count < numberOfDummies)
        {
          var removalIndex = insertionIndex + elementsVms.Count;
          var numberOfItemsToRemove = numberOfDummies - elementsVms.Count;
          items.RemoveRange(removalIndex, numberOfItemsToRemove);
        }
        else if (elementsVms.Count > numberOfDummies)
        {
          var insertionIdx = insertionIndex + numberOfDummies;
          var itemsToInsert = elementsVms.Skip(numberOfDummies);
          items.InsertItems(insertionIdx, itemsToInsert);
        }
      }
      catch (Exception e)
      {
        // A failure during the swap is logged and the visible list may be left partly updated.
        _logger.LogError(e, "Error while replacing dummy items by new items");
      }
    }

    /// <summary>
    /// Does nothing when the row has no position; otherwise targets up to
    /// MinVisibleItemsAfterExpansion rows below it.
    /// </summary>
    private void ScrollToExpandedItem(TreeItem? item)
    {
      if (item?.Row == null) return;

      RowToScrollTo = (item.Children.Count > MinVisibleItemsAfterExpansion ? MinVisibleItemsAfterExpansion : item.Children.Count) + item.Row.Value;
    }

    /// <summary>
    /// Order matters: expiry check, busy flag, reset of the old service, tree and filters, creation
    /// of the new service, culture setup, then the dashboard list. It publishes
    /// DashboardsLoadedMessage with the first dashboard selected; KPIs are loaded later by
    /// SwitchToDashboardAsync.
    /// </summary>
    public async Task<DashboardLoadResult> LoadDashboardAsync(string path)
    {
      Guard.Against.Null(path);

      if (_timeProvider.GetUtcNow().UtcDateTime >= _expirationDate)
      {
        var service = MvvmCross.Mvx.IoCProvider.Resolve<IUserDialogs>();
        service.Alert(Strings.UpdateApp, Strings.AppName, Strings.Ok);
        return DashboardLoadResult.Forbidden;
      }

      IsBusy = true;

      ResetDashboard();

      var (success, dashboardService) = await CreateDashboardServiceAsync(path);
      // On failure the message was already shown and IsBusy cleared by
      // ResetDashboardAndDisplayMessage.
      if (!success) return DashboardLoadResult.Error;
      DashboardService = dashboardService;

      SetupDataCulture();

      try
      {
        var dashboards = DashboardService!.GetDashboards(new DashboardsQueryDto { Language = CurrentLanguage });
        // An empty dashboard list still counts as Ok, after the reset and a message to the user.
        if (!dashboards.Any())
        {
          _logger.LogWarning("No visible dashboards were found.");
          ResetDashboardAndDisplayMessage(Strings.NoDashboardsAvailable);
          return DashboardLoadResult.Ok;
        }

        _messenger.Publish(new DashboardsLoadedMessage(this, dashboards, dashboards.First()));

        return DashboardLoadResult.Ok;
      }
      catch (Exception ex)
      {
        _logger.LogWarning(ex, "Could not get dashboard data from dashboard service.");
        ResetDashboardAndDisplayMessage(Strings.CannotLoadDataModel);
        return DashboardLoadResult.Error;
      }
      finally
      {
        IsBusy = false;
      }
    }

    /// <summary>
    /// With a stored data culture, that culture becomes CurrentLanguage and is sent with queries.
    /// Without one, CurrentLanguage is null while the thread cultures use the dashboard's default
    /// language, or the UI culture when that is empty. DataStrings falls back to the UI culture
    /// when the chosen culture is not supported.
    /// </summary>
    private void SetupDataCulture()
    {
      var cultureDto = _languageService.GetDataCulture();
      if (cultureDto == null)
      {
        CurrentLanguage = null!;

        var defaultLanguageName = DashboardService!.DefaultLanguage;
        cultureDto = string.IsNullOrEmpty(defaultLanguageName) ? CultureInfo.CurrentUICulture : new CultureInfo(defaultLanguageName);
      }
      else
      {
        CurrentLanguage = cultureDto;
      }

      CultureInfo.CurrentCulture = cultureDto;
      CultureInfo.DefaultThreadCurrentCulture = cultureDto;
      DataStrings.Culture = _languageService.IsLanguageSupported(cultureDto) ? cultureDto : CultureInfo.CurrentUICulture;
    }

    /// <summary>
    /// Resets per-dashboard settings and sparklines but keeps existing filters of this dashboard id
    /// across switches, creating the list only on the first visit. The search view model is
    /// replaced before the tree is rebuilt; any error resets the dashboard and shows a message.
    /// </summary>
    public async Task SwitchToDashboardAsync(KpiDashboardDto dashboard)
    {
      IsBusy = true;

      DashboardId = dashboard.Id;
      NumberPresentationMode = dashboard.DefaultNumberPresentationMode;
      _globalScaleMode = dashboard.DefaultGlobalScaleMode;
      SparklineActivationState = SparklineActivationState.Deactivated;
      if (!_structureFiltersByDashboardId.ContainsKey(DashboardId))
      {
        _structureFiltersByDashboardId[DashboardId] = [];
      }

      try
      {
        var kpis = await GetKpisAsync();
        SearchVm?.Dispose();
        SearchVm = new SearchVm(this, _dashboardService!, kpis);
        await CreateDashboardAsync(kpis);
      }
      catch (Exception ex)
      {
        _logger.LogWarning(ex, "Could not build view models from KPIs.");
        ResetDashboardAndDisplayMessage(Strings.CannotLoadDataModel);
      }
      finally
      {
        IsBusy = false;
      }
    }

    /// <summary>
    /// Collapses all KPIs, then empties the visible list one row at a time from the front; the tree
    /// itself is kept.
    /// </summary>
    public void HideContent()
    {
      CollapseAllKpis();
      if (VisibleItems is null || VisibleItems.Count <= 0) return;

      while (VisibleItems.Count > 0)
      {
        VisibleItems.RemoveAt(0);
      }
      IsSearchEnabled = false;
    }

    /// <summary>
    /// Each call passes a new Guid string to the factory. Three init results are mapped to user
    /// messages and fail; any other result is treated as success.
    /// </summary>
    private async Task<(bool, IDashboardService?)> CreateDashboardServiceAsync(string path)
    {
      var (result, dashboardService) = await _dashboardServiceFactory.CreateServiceAsync(path, true, Guid.NewGuid().ToString());
      switch (result)
      {
        case DashboardInitResult.InvalidModel:
          ResetDashboardAndDisplayMessage(Strings.CannotLoadDataModel);
          return (false, null);
        case DashboardInitResult.IncompatibleModel:
          ResetDashboardAndDisplayMessage(Strings.IncompatibleDataModel);
          return (false, null);
        case DashboardInitResult.InvalidStructureElements:
          ResetDashboardAndDisplayMessage(Strings.InvalidStructureElements);
          return (false, null);
        default:
          return (true, dashboardService);
      }
    }

    /// <summary>
    /// Also clears IsBusy, so callers that return after it need not.
    /// </summary>
    private void ResetDashboardAndDisplayMessage(string message)
    {
      ResetDashboard();
      var service = MvvmCross.Mvx.IoCProvider.Resolve<IUserDialogs>();
      service.Alert(message, Strings.AppName, Strings.Ok);
      IsBusy = false;
    }

    /// <summary>
    /// The query carries the current dashboard's filters and language, so it needs the filter entry
    /// created by SwitchToDashboardAsync.
    /// </summary>
    private async Task<IReadOnlyCollection<KpiDto>> GetKpisAsync()
    {
      var kpiQueryDto = new KpisQueryDto
                        {
                          DashboardId = DashboardId,
                          Filters = _structureFiltersByDashboardId[DashboardId].Select(f => f.FilterDto).ToArray(),
                          Language = CurrentLanguage
                        };
      return await DashboardService!.GetKpisAsync(kpiQueryDto);
    }

    /// <summary>
    /// Builds the tree apart from the view and only then swaps _tree and VisibleItems. Each KPI row
    /// gets at most one structures child, and its KpiVm receives the filter list before the row is
    /// added. A null KPI list builds an empty dashboard.
    /// </summary>
    private async Task CreateDashboardAsync(IReadOnlyCollection<KpiDto>? kpis)
    {
      if (kpis == null)
      {
        kpis = new List<KpiDto>();
      }

      var tree = new Tree();
      foreach (var kpi in kpis)
      {
        var kpiVm = new KpiVm(this,
                              kpi, kpis,
                              DashboardService!);
        var kpiItem = new TreeItem(tree)
                      {
                        ModelObject = kpiVm
                      };

        AddOrReplaceStructuresItem(kpi, kpiItem);

        await kpiVm.UpdateFilterAsync(_structureFiltersByDashboardId[DashboardId]);

        tree.RootItem.Add(kpiItem);
      }

      _tree = tree;

      // Expand RootItem to make all KPIs visible.
      _tree.SetItemExpanded(_tree.RootItem, true);
      _tree.UpdateVisibleItems();

      // VisibleItems becomes a new collection filled from the tree's visible items, so later
      // changes go through Expand, Collapse and the insert/remove helpers.
      VisibleItems = new CustomMvxObservableCollection<TreeItem>(_tree.VisibleItems);
      InitializeGlobalScaleMode();
      IsSearchEnabled = true;
    }

    /// <summary>
    /// Any existing children are always cleared. A structures child is added, with its first
    /// structure selected, only when the KPI has structures other than the filtered ones; otherwise
    /// the KPI row cannot be drilled.
    /// </summary>
    private void AddOrReplaceStructuresItem(KpiDto kpi, TreeItem kpiItem)
    {
      TreeItem? structuresItem = null;

      if (kpi.HasStructuresOtherThan(_structureFiltersByDashboardId[DashboardId].Select(f => f.FilterDto.StructureNameId)))
      {
        var structuresVm = new StructuresVm(
                                            kpi.GetStructuresOtherThan(_structureFiltersByDashboardId[DashboardId].Select(f => f.FilterDto.StructureNameId))
                                               .Select(s => new StructureVm(s))
                                               .ToList(),
                                            (kpiItem.ModelObject as KpiVm)?.SelectedKpiValueGroup);
        structuresVm.SelectedStructure = structuresVm.Structures.First();
        structuresItem = new TreeItem(kpiItem.OwnerTree)
                         {
                           ModelObject = structuresVm
                         };
      }

      kpiItem.Children.Clear();
      if (structuresItem != null)
      {
        kpiItem.Add(structuresItem);
      }
    }

    /// <summary>
    /// Errors are logged and reset the dashboard without a message to the user.
    /// </summary>
    private async Task RefreshDashboardAsync(bool hasFilterChanged = false)
    {
      try
      {
        IsBusy = true;

        var kpis = await GetKpisAsync();
        await RefreshDashboardAsync(kpis, hasFilterChanged);
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Could not refresh dashboard.");
        ResetDashboard();
      }
      finally
      {
        IsBusy = false;
      }
    }

    /// <summary>
    /// Collapses everything, then updates each existing KpiVm from the new list matched by Id.
    /// Single throws unless each current KPI appears exactly once in the new list. Structures rows
    /// are rebuilt because filters can remove a structure, then sparklines are laid out and numbers
    /// rescaled.
    /// </summary>
    private async Task RefreshDashboardAsync(IReadOnlyCollection<KpiDto>? newKpis, bool hasFilterChanged)
    {
      if (newKpis == null)
      {
        return;
      }

      CollapseAllKpis();

      var kpiVmsToUpdate = GetKpiVms().ToArray();
      foreach (var kpiVm in kpiVmsToUpdate!)
      {
        var newKpi = newKpis.Single(kpi => kpi.Id == kpiVm.Kpi.Id);
        kpiVm.Update(newKpi);
        var kpiItem = GetKpiItem(kpiVm);
        AddOrReplaceStructuresItem(newKpi, kpiItem);
        await kpiVm.UpdateFilterAsync(_structureFiltersByDashboardId[DashboardId]);
      }

      // hasFilterChanged becomes the filter-animation flag of the sparkline layout.
      await LayoutSparklines(kpiVmsToUpdate, hasFilterChanged);
      ApplyPelmerelNumbersToDashboard();
    }

    private async Task LayoutSparklines()
    {
      if (SparklineActivationState == SparklineActivationState.Deactivated)
      {
        return;
      }

      await LayoutSparklines(GetKpiVms(), isFilterAnimation: false);
    }

    /// <summary>
    /// One animation wraps the layout of all given KPIs, each laid out as a change from Deactivated
    /// to the current state.
    /// </summary>
    private async Task LayoutSparklines(IEnumerable<KpiVm> kpiVms, bool isFilterAnimation)
    {
      if (SparklineActivationState == SparklineActivationState.Deactivated)
      {
        return;
      }

      await _animationManager.BeginAnimation(AnimationType.SparklineStateChange);

      foreach (var kpiVm in kpiVms)
      {
        var change = new SparklineStateChange(SparklineActivationState.Deactivated, SparklineActivationState, isFilterAnimation);
        kpiVm.LayoutSparkline(change);
      }

      await _animationManager.CommitAnimation();
    }

    /// <summary>
    /// Disposes the service and clears the filters of every dashboard. The sparkline scroll state
    /// is reset while the old tree still exists, then an empty, expanded tree replaces it and
    /// VisibleItems becomes null. DashboardsLoadedMessage with null values lets listeners clear
    /// their dashboard lists.
    /// </summary>
    public void ResetDashboard()
    {
      DashboardService?.Dispose();
      DashboardService = null;
      _structureFiltersByDashboardId.Clear();
      ResetSparklineScrollState();
      _tree = new Tree();
      _tree.SetItemExpanded(_tree.RootItem, true);
      VisibleItems = null;
      IsSearchEnabled = false;
      _tree.UpdateVisibleItems();
      SparklineActivationState = SparklineActivationState.Deactivated;
      _messenger.Publish(new DashboardsLoadedMessage(this, null, null));
    }

    /// <summary>
    /// Reloads from the same database path; LoadDashboardAsync resets the dashboard first, so
    /// filters do not survive a reload.
    /// </summary>
    public async Task<DashboardLoadResult> ReloadDashboardAsync()
    {
      if (DashboardService?.DatabasePath == null) return DashboardLoadResult.Error;

      return await LoadDashboardAsync(DashboardService.DatabasePath);
    }

    /// <summary>
    /// Fixes the scale mode, pushes it to every value group, then rescales.
    /// </summary>
    private void InitializeGlobalScaleMode()
    {
      _globalScaleMode = GetGlobalScaleMode();

      ApplyGlobalScaleMode();

      ApplyPelmerelNumbersToDashboard();
    }

    /// <summary>
    /// Deviation mode falls back to Information when no selected value group has a deviation value;
    /// other modes are kept.
    /// </summary>
    private ScaleMode GetGlobalScaleMode()
    {
      if (_globalScaleMode == ScaleMode.Deviation)
      {
        var groupHasPercentileScale = GetSelectedKpiValueGroups().Any(g => g.HasDeviationValue);
        if (!groupHasPercentileScale) return ScaleMode.Information;
      }

      return _globalScaleMode;
    }

    public bool IsBusy
    {
      get => _isBusy;
      set
      {
        SetProperty(ref _isBusy, value);
        RaisePropertyChanged(() => CanActivateSparklines);
      }
    }

    public bool IsUserInterfaceLocked
    {
      get => _isUserInterfaceLocked;
      set
      {
        SetProperty(ref _isUserInterfaceLocked, value);
      }
    }

    /// <summary>
    /// Raised when the table layout must be rebuilt, for example after a sparkline column appears
    /// or disappears.
    /// </summary>
    public IMvxInteraction UpdateKpiTableLayoutInteraction => _updateKpiTableLayoutInteraction;

    /// <summary>
    /// When true, sparkline toggles and bar selections also raise the layout interaction after
    /// their animations.
    /// </summary>
    public bool NeedsCellReloadForSizeChange { get; set; } = false;

    #region TreeItem List View Expansion

    private bool _isBusy;
    private bool _isUserInterfaceLocked;
    /// <summary>
    /// Ignored while a swipe is pending. A Deactivate gesture bypasses CanSparklineBeActivated. The
    /// new state is stored before comparing, and an unchanged state returns without work.
    /// Activation shows the columns, animates the layout, then replays stored bar selections;
    /// deactivation lays out first and hides the columns afterwards.
    /// </summary>
    public async Task ActivateAllSparklinesAsync(SparklineGesture gesture)
    {
      if (_processingTimer.Enabled)
        return;

      var kpiVms = GetKpiVms()?.ToList();
      if (kpiVms is null)
      {
        return;
      }

      if (!CanSparklineBeActivated() && gesture != SparklineGesture.Deactivate)
      {
        return;
      }

      var stateChange = new SparklineStateChange(SparklineActivationState,
                                                 SparklineActivationState.GetNextState(gesture),
                                                 isFilterAnimation: false);
      SparklineActivationState = stateChange.NewState;
      if (stateChange.OldState == stateChange.NewState)
      {
        return;
      }

      IsBusy = true;

      foreach (var kpiValueGroupVm in kpiVms.SelectMany(k => k.KpiValueGroups))
      {
        kpiValueGroupVm.HideOutlierButton();
      }

      // When the activation changes in Deviation mode, the first KPI's selected group runs its
      // information-value command.
      if (stateChange.DoesChangeActivation && _globalScaleMode == ScaleMode.Deviation)
      {
        kpiVms[0].SelectedKpiValueGroup?.InformationValueSelectionCommand?.Execute();
      }

      // Only structures rows currently in VisibleItems take part; collapsed ones are not affected.
      var structuresVms = GetVisibleStructures();

      if (stateChange.IsActivating)
      {
        // Percentage mode is switched off across the tree before sparklines are shown.
        _tree?.RootItem?.DeactivatePercentageMode();

        await _animationManager.BeginAnimation(AnimationType.SparklineStateChange);

        foreach (var kpiVmLeft in kpiVms)
        {
          kpiVmLeft.DisplaySparkline(true);
        }

        foreach (var structuresVm in structuresVms.Select(i => i.ModelObject as StructuresVm))
        {
          structuresVm?.DisplaySparkline(true);
          foreach (var structureVm in structuresVm.Structures)
          {
            structureVm.SortDeviationValueViewLeadingConstant = 0;
          }
        }

        await _animationManager.CommitAnimation();

        if (NeedsCellReloadForSizeChange)
        {
          _updateKpiTableLayoutInteraction.Raise();
        }

        // Replays the bar last chosen for each time structure type except NoTimeStructure, passing
        // false so the numbers are not animated.
        foreach (var timeStructureType in _selectedHistoricIndexes.Keys.Where(t => t != SparklineBarSelectedEventArgs.NoTimeStructure))
        {
          await SelectedSparklineBarChanged(SparklineBarSelectedEventArgs.CreateArgs(_selectedHistoricIndexes[timeStructureType], timeStructureType, false));
        }
      }

      await _animationManager.BeginAnimation(AnimationType.SparklineStateChange);

      foreach (var kpiVmLeft in kpiVms)
      {
        kpiVmLeft.LayoutSparkline(stateChange);
      }

      foreach (var structuresVm in structuresVms.Select(i => i.ModelObject as StructuresVm))
      {
        structuresVm?.LayoutSparklinesOnElementsOfSelectedStructure(stateChange);
      }

      await _animationManager.CommitAnimation();

      if (stateChange.IsDeactivating)
      {
        await _animationManager.BeginAnimation(AnimationType.SparklineStateChange);

        foreach (var kpiVmCollapsed in kpiVms)
        {
          kpiVmCollapsed.DisplaySparkline(false);
        }

        foreach (var structuresVm in structuresVms.Select(i => i.ModelObject as StructuresVm))
        {
          structuresVm?.DisplaySparkline(false);
          foreach (var structureVm in structuresVm.Structures)
          {
            // Sets the same leading constant on every structure once the sparkline column is
            // hidden; activation sets it back to 0.
            structureVm.SortDeviationValueViewLeadingConstant = -110;
          }
        }

        await _animationManager.CommitAnimation();

        if (NeedsCellReloadForSizeChange)
        {
          _updateKpiTableLayoutInteraction.Raise();
        }
      }

      // Only a full switch-off clears the bar selection state.
      if (SparklineActivationState == SparklineActivationState.Deactivated)
      {
        await ResetSparklineState();
      }

      IsBusy = false;
    }

    /// <summary>
    /// Clearing the stored indexes comes last because SelectedSparklineBarChanged stores an entry
    /// for the reset arguments, which the Clear then removes.
    /// </summary>
    private async Task ResetSparklineState()
    {
      ResetSparklineScrollState();
      await SelectedSparklineBarChanged(SparklineBarSelectedEventArgs.CreateResetArgs());
      ApplyPelmerelNumbersToDashboard();
      _selectedHistoricIndexes.Clear();
    }

    /// <summary>
    /// Resets the ScrollState of the GlobalState found on the first value group with a displayed
    /// sparkline; nothing changes when none has one.
    /// </summary>
    private void ResetSparklineScrollState()
    {
      var sparklineState = GetAllKpiValueGroups()?.FirstOrDefault(g => g.DisplayedSparkline != null)?.DisplayedSparkline!.GlobalState;
      if (sparklineState != null)
        sparklineState.ScrollState = SparklineScrollState.Default;
    }

    private TreeItem[] GetVisibleStructures() => VisibleItems.Where(i => i.ModelObject is StructuresVm).ToArray();

    /// <summary>
    /// Records the index per time structure type and forwards the selection to every value group.
    /// It then rescales, animated only when AnimateNumbersUpdate is set, and forwards the selection
    /// to the elements of each visible structures row, rescaled with that row's sort type.
    /// </summary>
    public async Task SelectedSparklineBarChanged(SparklineBarSelectedEventArgs e)
    {
      _selectedHistoricIndexes[e.TimeStructureType] = e.SelectedIndex;
      foreach (var kpiValueGroup in GetAllKpiValueGroups())
      {
        kpiValueGroup.SelectSparklineBar(e);
      }

      if (e.AnimateNumbersUpdate)
      {
        await _animationManager.BeginAnimation(AnimationType.KpiValueScaling);
      }

      ApplyPelmerelNumbersToDashboard();
      if (e.AnimateNumbersUpdate)
      {
        await _animationManager.CommitAnimation();
      }

      var structures = _tree?.VisibleItems.Where(vi => vi.ModelObject is StructuresVm).Select(vi => new { TreeItem = vi, Vm = vi.ModelObject as StructuresVm }).ToList();
      if (structures == null || structures.Count == 0)
      {
        return;
      }

      foreach (var e1 in structures)
      {
        var treeItem = e1.TreeItem;
        var vm = e1.Vm;
        foreach (var elementVm in vm!.SelectedStructure!.Elements)
        {
          elementVm.SelectSparklineBar(e);
        }

        var k = treeItem.GetSelectedKpiValueGroup();
        vm.SelectedStructure.Elements.ApplyPelmerelNumberValues(GetCurrentSortType(treeItem, k), k.ColorInterpretation);
      }

      if (NeedsCellReloadForSizeChange)
      {
        _updateKpiTableLayoutInteraction.Raise();
      }
    }

    /// <summary>
    /// Needs no running operation, a non-empty visible list, and history data in at least one
    /// selected value group. Sparklines also cannot be activated in Deviation mode while any
    /// visible row is expanded.
    /// </summary>
    private bool CanSparklineBeActivated()
    {
      if (IsBusy) return false;

      if (VisibleItems == null || VisibleItems.Count == 0) return false;

      var keyFigureColumnContainsSparkline = GetSelectedKpiValueGroups().Any(g => g.HasHistoryData);
      if (!keyFigureColumnContainsSparkline) return false;

      var expandedItemExists = VisibleItems.Any(i => i.Expanded);
      if (expandedItemExists && _globalScaleMode == ScaleMode.Deviation) return false;

      return true;
    }

    /// <summary>
    /// Does nothing for a null, expanded or fixed row, or when no visible list exists. Otherwise it
    /// marks the row expanded in the tree, flags a KPI model as expanded, and inserts the row's
    /// visible descendants right after it.
    /// </summary>
    internal void Expand(TreeItem item)
    {
      if (item == null || item.Expanded || !item.CanChangeExpansion) return;

      var items = VisibleItems;
      if (items is null) return;

      _tree.SetItemExpanded(item, true);
      if (item.ModelObject is KpiVm kpiVm)
      {
        kpiVm.IsExpanded = true;
      }

      InsertItems(item, item.GetVisibleDescendants(), items);
    }

    /// <summary>
    /// Collapses every top-level row; does nothing when the root is missing or collapsed.
    /// </summary>
    private void CollapseAllKpis()
    {
      var rootItem = _tree?.RootItem;

      if (rootItem == null || !rootItem.Expanded) return;

      Collapse(rootItem.Children);
    }

    /// <summary>
    /// Collapses every other KPI of the same scale group inside one ScaledColumnChange animation.
    /// </summary>
    private async Task CollapseOtherKpisOfScrollGroup(TreeItem item)
    {
      var modelObject = item.ModelObject;
      if (modelObject is not KpiVm kpiVm) return;

      await _animationManager.BeginAnimation(AnimationType.ScaledColumnChange);

      foreach (var kpiItem in GetKpiItemsOfScrollGroup(kpiVm.ScaleGroupId))
      {
        if (kpiItem != item)
        {
          Collapse(kpiItem);
        }
      }

      await _animationManager.CommitAnimation();
    }

    private void Collapse(IEnumerable<TreeItem> items)
    {
      foreach (var item in items)
      {
        Collapse(item);
      }
    }

    /// <summary>
    /// The descendant count is read before SetItemExpanded(false), because that is the number of
    /// rows now shown below the item and to be removed.
    /// </summary>
    private void Collapse(TreeItem item)
    {
      if (item == null || !item.Expanded || !item.CanChangeExpansion) return;

      var items = VisibleItems;
      if (items is null) return;

      var numberOfDescendants = item.VisibleDescendantsCount;
      _tree.SetItemExpanded(item, false);
      if (item.ModelObject is KpiVm kpiVm)
      {
        kpiVm.IsExpanded = false;
      }

      RemoveItems(item, numberOfDescendants, items);
      item.DeactivatePercentageMode();
    }

    #endregion

    /// <summary>
    /// The re-entry check throws before the try, so a nested call leaves the outer call's flag set
    /// until its own finally runs. A missing anchor gives IndexOf -1 and index 0, so nothing is
    /// inserted; other errors are logged, not thrown.
    /// </summary>
    private void InsertItems(TreeItem itemToInsertAfter, IEnumerable<TreeItem> newItems,
                             CustomMvxObservableCollection<TreeItem> items)
    {
      if (_isInsertingItems)
      {
        throw new InvalidOperationException("Concurrent insertion of items");
      }
      try
      {
        _isInsertingItems = true;
        var index = items.IndexOf(itemToInsertAfter) + 1;
        if (index < 1) return;

        items.InsertItems(index, newItems);
      }
      catch (Exception e)
      {
        _logger.LogError(e, "Error while inserting items");
      }
      finally
      {
        _isInsertingItems = false;
      }
    }

    /// <summary>
    /// Nothing is removed when the anchor is missing or is the last row; errors from RemoveRange
    /// are logged, not thrown.
    /// </summary>
    private void RemoveItems(TreeItem itemToRemoveAfter, int numberOfItems,
                             CustomMvxObservableCollection<TreeItem> items)
    {
      if (_isRemovingItems)
      {
        throw new InvalidOperationException("Concurrent removeal of items");
      }

      try
      {
        _isRemovingItems = true;
        var index = items.IndexOf(itemToRemoveAfter) + 1;
        if (index < 1 || items.Count <= index) return;
        items.RemoveRange(index, numberOfItems);
      }
      catch (Exception e)
      {
        _logger.LogError(e, "Error while removing items");
      }
      finally
      {
        _isRemovingItems = false;
      }
    }

    /// <summary>
    /// Cancels any running animation first. A swipe is stored for the timer and clears a pending
    /// structure message; other gestures are processed at once, or dropped while a swipe is
    /// pending.
    /// </summary>
    private async void HandleKpiValueGroupUpdatedMessage(KpiValueGroupUpdatedMessage msg)
    {
      await _animationManager.CancelCurrentAnimation();

      if (msg.Gesture == Gesture.Swipe)
      {
        StopProcessingTimer();
        _kpiValueGroupUpdatedMessageToProcess = msg;
        _structureUpdatedMessageToProcess = null;
        StartProcessingTimer();
      }
      else if (!_processingTimer.Enabled)
      {
        ProcessKpiValueGroupUpdatedMessageAsync(msg);
      }
    }

    /// <summary>
    /// In Deviation mode every KPI is collapsed before the deviation index is copied to the other
    /// groups.
    /// </summary>
    private void HandleKpiValueGroupDeviationChangedMessage(KpiValueGroupDeviationChangedMessage msg)
    {
      if (msg.KpiValueGroup.ScaleMode == ScaleMode.Deviation)
      {
        CollapseAllKpis();
      }

      var kpiItem = GetKpiItem(msg.KpiValueGroup);
      if (kpiItem == null) return;

      SynchronizeKpiDeviationValueSelection(kpiItem);
    }

    /// <summary>
    /// The group whose sort type changed sets the global scale mode, the other groups follow it,
    /// and the numbers are rescaled inside a KpiValueScaling animation.
    /// </summary>
    private async void HandleSortTypeUpdatedMessage(SortTypeChangedMessage msg)
    {
      CollapseAllKpis();

      var leadingGroup = msg.Group;
      _globalScaleMode = leadingGroup.ScaleMode;

      var otherGroups = GetAllKpiValueGroups()?.Where(g => g != leadingGroup);
      ApplyGlobalScaleMode(otherGroups!);

      await _animationManager.BeginAnimation(AnimationType.KpiValueScaling);

      ApplyPelmerelNumbersToDashboard();

      await _animationManager.CommitAnimation();
    }

    private void ApplyGlobalScaleMode()
    {
      ApplyGlobalScaleMode(GetAllKpiValueGroups()!);
    }

    /// <summary>
    /// Any scale mode outside the three handled values throws ArgumentOutOfRangeException.
    /// </summary>
    private void ApplyGlobalScaleMode(IEnumerable<KpiValueGroupVm> groups)
    {
      switch (_globalScaleMode)
      {
        case ScaleMode.Structure:
          groups.Apply(g => g.SelectStructure(false));
          break;
        case ScaleMode.Information:
          groups.Apply(g => g.SelectInformationValue(false));
          break;
        case ScaleMode.Deviation:
          groups.Apply(g => g.SelectDeviationValue(false));
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Same buffering as for value-group updates: a swipe is stored for the timer and clears a
    /// pending value-group message.
    /// </summary>
    private void HandleStructureUpdatedMessage(StructureUpdatedMessage msg)
    {
      if (msg.Gesture == Gesture.Swipe)
      {
        StopProcessingTimer();
        _kpiValueGroupUpdatedMessageToProcess = null;
        _structureUpdatedMessageToProcess = msg;
        StartProcessingTimer();
      }
      else if (!_processingTimer.Enabled)
      {
        ProcessStructureUpdatedMessageAsync(msg);
      }
    }

    /// <summary>
    /// Ignored while a swipe is pending. It finds the element row in the tree's visible list that
    /// shows the selected element; SingleOrDefault throws if more than one row matches.
    /// </summary>
    private async void HandleElementSelectedMessageAsync(ElementSelectedMessage msg)
    {
      if (_processingTimer.Enabled) return;

      var selectedItem = _tree.VisibleItems.SingleOrDefault(i => i.ModelObject is ElementsVm elementsVm &&
                                                                 elementsVm.SelectedElement == msg.Selection);
      if (selectedItem == null) return;

      selectedItem.IsSwipeSelection = false;
      await ProcessItemSelectionAsync(selectedItem, Gesture.Selection);
    }

    /// <summary>
    /// Stopping the timer delays, but keeps, a pending swipe; HandleGroupScrollFinishedMessage
    /// restarts it. Scrolling a KPI collapses its whole scale group, while scrolling a structures
    /// or element row collapses the expanded rows at that level.
    /// </summary>
    private void HandleGroupScrollMessage(GroupScrollMessage msg)
    {
      StopProcessingTimer();
      switch (msg.ScrollingItem.ModelObject)
      {
        case KpiVm kpiVm:
          Collapse(GetKpiItemsOfScrollGroup(kpiVm.ScaleGroupId));
          return;
        case StructuresVm:
          // Scrolling content of the KPI column -> collapse structures and element if they are expanded
          Collapse(msg.ScrollingItem.GetExpandedChildren());
          return;
        case ElementsVm:
          // Scrolling content of an expanded structure column -> collapse structure after scrolling below that structure
          Collapse(msg.ScrollingItem.Parent.GetExpandedChildren());
          return;
      }
    }

    /// <summary>
    /// With a pending message the timer is restarted; otherwise the active scroll group is cleared
    /// so every row is interactive again.
    /// </summary>
    private void HandleGroupScrollFinishedMessage(GroupScrollFinishedMessage msg)
    {
      if (_structureUpdatedMessageToProcess != null || _kpiValueGroupUpdatedMessageToProcess != null)
      {
        StartProcessingTimer();
      }
      else
      {
        HandleGroupScrollGroupChangedMessage(new GroupScrollGroupChangedMessage(this, Guid.Empty));
      }
    }

    /// <summary>
    /// One-shot: stopping before starting restarts the full interval even when a countdown is
    /// running.
    /// </summary>
    private void StartProcessingTimer()
    {
      _processingTimer.AutoReset = false;
      _processingTimer.Interval = ProcessingTimerInterval;
      _processingTimer.Stop();
      _processingTimer.Start();
    }

    private void StopProcessingTimer()
    {
      _processingTimer.Stop();
    }

    /// <summary>
    /// The lambdas read the pending fields when they run on the main thread; the processing methods
    /// are async void and return at their first await, after which the field is cleared. A pending
    /// structure message first clears the active scroll group.
    /// </summary>
    private void OnProcessingTimerElapsed(object? sender, ElapsedEventArgs e)
    {
      if (_kpiValueGroupUpdatedMessageToProcess != null)
      {
        InvokeOnMainThread(() =>
        {
          ProcessKpiValueGroupUpdatedMessageAsync(_kpiValueGroupUpdatedMessageToProcess);
          _kpiValueGroupUpdatedMessageToProcess = null;
        });
      }
      else if (_structureUpdatedMessageToProcess != null)
      {
        InvokeOnMainThread(() =>
        {
          HandleGroupScrollGroupChangedMessage(new GroupScrollGroupChangedMessage(this, Guid.Empty));
          ProcessStructureUpdatedMessageAsync(_structureUpdatedMessageToProcess);
          _structureUpdatedMessageToProcess = null;
        });
      }
    }

    /// <summary>
    /// A swipe aligns every KPI of the scale group to the same value-group index and collapses
    /// them; other gestures can collapse the other KPIs of the group. Then the scale mode is
    /// reapplied and numbers rescaled, and a swipe also relays out sparklines.
    /// </summary>
    private async void ProcessKpiValueGroupUpdatedMessageAsync(KpiValueGroupUpdatedMessage msg)
    {
      var kpiItem = GetKpiItem(msg.KpiValueGroup);
      if (msg.KpiValueGroup == null || kpiItem == null) return;

      if (msg.Gesture == Gesture.Swipe)
      {
        SetKpiIndexes(kpiItem);
      }
      else if (msg.CollapseKpis)
      {
        await CollapseOtherKpisOfScrollGroup(kpiItem);
      }

      ApplyGlobalScaleMode();
      ApplyPelmerelNumbersToDashboard();

      if (msg.Gesture == Gesture.Swipe)
      {
        await LayoutSparklines();
      }
      
      if (kpiItem.HasChildren)
      {
        if (msg.Gesture == Gesture.Swipe)
        {
          // A swipe resets the structures row to its first structure. If the KPI is open, that row
          // is collapsed and its drilled rows are replaced by SetChildrenPresentButNotAvailable.
          var structuresVm = (StructuresVm)kpiItem.Children[0].ModelObject;
          structuresVm.SelectedStructure = structuresVm.Structures[0];
          kpiItem.IsSwipeSelection = false;

          var firstElementItem = kpiItem.Children.FirstOrDefault();
          if (firstElementItem != null && kpiItem.Expanded)
          {
            Collapse(firstElementItem);
            firstElementItem.Children.Clear();
            firstElementItem.SetChildrenPresentButNotAvailable();
          }

          var structuresForDrilling = (StructuresVm?)firstElementItem?.ModelObject;
          structuresForDrilling?.SetSelectedLevelWithoutMessagePublishing(structuresForDrilling.Structures.First());
        }
        else
        {
          kpiItem.IsSwipeSelection = false;
          // ProcessItemSelectionAsync toggles the KPI: an expanded one collapses and a collapsed
          // one is drilled. With CollapseKpis set, only an expanded KPI is toggled, so it ends
          // collapsed.
          if (!msg.CollapseKpis || kpiItem.Expanded)
          {
            await ProcessItemSelectionAsync(kpiItem, Gesture.Selection);
          }
        }
      }

      // CanActivateSparklines depends on the new selection, so the view is told to read it again.
      await RaisePropertyChanged(() => CanActivateSparklines);
    }

    /// <summary>
    /// Finds the structures row showing the given structure; the swipe flag set here decides the
    /// branch SelectItemAsync takes.
    /// </summary>
    private async void ProcessStructureUpdatedMessageAsync(StructureUpdatedMessage msg)
    {
      var selectedItem = _tree.VisibleItems.SingleOrDefault(i => i?.ModelObject is StructuresVm structuresVm &&
                                                                 structuresVm.SelectedStructure == msg.Structure);
      if (selectedItem == null) return;

      selectedItem.IsSwipeSelection = msg.Gesture == Gesture.Swipe;
      await ProcessItemSelectionAsync(selectedItem, msg.Gesture);
    }

    /// <summary>
    /// Works per bucket of value groups at the same column offset and scale group.
    /// </summary>
    public void ApplyPelmerelNumbersToDashboard()
    {
      GetKpiValueGroupsGroupedByColumnAndScaleGroup()!.Apply(ApplyPelmerelNumbers);
    }

    /// <summary>
    /// Within a bucket, groups are split again by ActiveScaleGroupName. The largest absolute active
    /// value of the groups not excluded from scaling is passed to every group, excluded ones
    /// included. Values 120, -300 and 80 give 300; no eligible values give 0.
    /// </summary>
    private void ApplyPelmerelNumbers(IEnumerable<KpiValueGroupVm> groups)
    {
      var groupsByScaleGroup = groups.GroupBy(g => g.ActiveScaleGroupName).ToArray();
      foreach (var scaleGroup in groupsByScaleGroup)
      {
        var values = scaleGroup.Where(g => !g.IsExcludedFromScaling).Select(g => g.ActiveValue!.Value).ToArray();
        var maxValue = values.Any() ? values.Max(v => Math.Abs(v)) : 0;

        foreach (var kpiValueGroupVm in scaleGroup)
        {
          kpiValueGroupVm.ApplyPelmerelNumbers(maxValue);
        }
      }
    }

    /// <summary>
    /// Every KPI of the leader's scale group selects the value group at the leader's index, so each
    /// needs at least that many groups. Its structures row, if any, is reset to the first
    /// structure, and all of them are then collapsed.
    /// </summary>
    private void SetKpiIndexes(TreeItem selectedItem)
    {
      if (selectedItem.ModelObject is not KpiVm kpiVm) return;

      var indexOfSelectedKpiValueGroup = kpiVm.IndexOfSelectedKpiValueGroup;
      var kpiItemsOfScaleGroup = GetKpiItemsOfScrollGroup(kpiVm.ScaleGroupId).ToArray();
      foreach (var kpiItem in kpiItemsOfScaleGroup)
      {
        if (kpiItem.ModelObject is not KpiVm kpiVmOfScrollGroup) continue;

        // Always start with the structures of each KPI collapsed (initial state).
        if (kpiItem.HasChildren)
        {
          if (kpiItem.Children[0].ModelObject is StructuresVm structuresVm)
          {
            structuresVm.SelectedStructure = structuresVm.Structures[0];
          }
        }

        kpiVmOfScrollGroup.SelectedKpiValueGroup = kpiVmOfScrollGroup.KpiValueGroups[indexOfSelectedKpiValueGroup];
      }

      Collapse(kpiItemsOfScaleGroup);
    }

    /// <summary>
    /// Copies the deviation index, limited to 0 through 2, to every other group with at least two
    /// deviation values. Groups with fewer values, or without a value at that index, are skipped.
    /// </summary>
    private void SynchronizeKpiDeviationValueSelection(TreeItem leadingKpiItem)
    {
      if (leadingKpiItem.ModelObject is not KpiVm leadingKpiVm) return;

      if (leadingKpiVm.SelectedKpiValueGroup.DeviationValues.Count < 2) return;

      var index = leadingKpiVm.SelectedKpiValueGroup.IndexOfSelectedDeviationValue;
      if (index is < 0 or > 2) return;

      foreach (var kpiValueGroup in GetAllKpiValueGroups()!.Where(g => g != leadingKpiVm.SelectedKpiValueGroup && g.DeviationValues.Count > 1 && g.DeviationValues.Count > index))
      {
        kpiValueGroup.SetSelectedDeviationValue(kpiValueGroup.DeviationValues[index], false);
      }
    }

    /// <summary>
    /// A structures row whose parent is not an element row uses the group's sort type unchanged.
    /// Under an element row, the sign of the element's own value picks the variant: a group sorted
    /// by NegativeEvaluationValue with an element evaluation value of 12 gives
    /// PositiveEvaluationValue. Non-ElementVm elements and other sort types give Structure.
    /// </summary>
    private static SortType GetCurrentSortType(TreeItem? selectedItem, KpiValueGroupVm selectedKpiValueGroupVm)
    {
      if (selectedItem?.Parent?.ModelObject is not ElementsVm elementsVm)
      {
        return selectedKpiValueGroupVm.SortType;
      }

      if (elementsVm.SelectedElement is not ElementVm elementVm)
      {
        return SortType.Structure;
      }

      var curSortType = selectedKpiValueGroupVm.SortType;
      switch (curSortType)
      {
        case SortType.PositiveEvaluationValue or SortType.NegativeEvaluationValue:
          return elementVm.DeviationValues[0].Value >= 0 ? SortType.PositiveEvaluationValue : SortType.NegativeEvaluationValue;
        case SortType.PositiveNavigationValue or SortType.NegativeNavigationValue:
          return elementVm.DeviationValues[1].Value >= 0 ? SortType.PositiveNavigationValue : SortType.NegativeNavigationValue;
        case SortType.PositiveInformationValue or SortType.NegativeInformationValue:
          return elementVm.InformationValue.Value >= 0 ? SortType.PositiveInformationValue : SortType.NegativeInformationValue;
      }

      return SortType.Structure;
    }

    /// <summary>
    /// Structure orders map straight to name or sort-id sorting. For value orders the start
    /// direction is InvertSign for regular orders and its negation for inverted ones; the two
    /// branches below amount to flipping it when the scale factor is negative. A negative or null
    /// selected value flips it again. Example: regular order, InvertSign false, factor 1, value 5
    /// gives ByValueDescending.
    /// </summary>
    private static Dashboard.Domain.QueryEngine.QueryService.Dtos.SortType GetCurrentDrillSortType(TreeItem selectedItem, KpiValueGroupVm selectedKpiValueGroupVm)
    {
      var orderType = ((StructuresVm)selectedItem.ModelObject!).OrderType;

      if (IsStructureOrderType(orderType)) return GetStructureSortType(orderType);

      var kpiScaleFactor = selectedKpiValueGroupVm.Parent.Kpi.ScaleFactor;
      var isAscending = IsRegularValueOrderType(orderType) ?
                          selectedKpiValueGroupVm.Parent.Kpi.InvertSign :
                          !selectedKpiValueGroupVm.Parent.Kpi.InvertSign;
      if (isAscending && kpiScaleFactor < 0)
      {
        isAscending = !isAscending;
      }
      else if (isAscending != kpiScaleFactor < 0)
      {
        isAscending = true;
      }

      var selectedValue = GetSelectedValue(selectedItem, selectedKpiValueGroupVm, orderType);

      return selectedValue >= 0 ?
               isAscending ?
                 Dashboard.Domain.QueryEngine.QueryService.Dtos.SortType.ByValueAscending :
                 Dashboard.Domain.QueryEngine.QueryService.Dtos.SortType.ByValueDescending :
               isAscending ?
                 Dashboard.Domain.QueryEngine.QueryService.Dtos.SortType.ByValueDescending :
                 Dashboard.Domain.QueryEngine.QueryService.Dtos.SortType.ByValueAscending;
    }

    private static bool IsStructureOrderType(OrderType orderType)
    {
      return orderType is OrderType.BySortId or OrderType.ByName or OrderType.ByNameInverted;
    }

    /// <summary>
    /// The non-inverted value orders; their inverted counterparts start from the negated
    /// InvertSign.
    /// </summary>
    private static bool IsRegularValueOrderType(OrderType orderType)
    {
      return orderType is OrderType.ByInformationValue or OrderType.ByEvaluationValue or OrderType.ByNavigationValue;
    }

    /// <summary>
    /// Value id 1 reads the information value, 2 the first deviation value and 3 the second; any
    /// other id gives 0. Under an element row the element's values are read, otherwise the value
    /// group's.
    /// </summary>
    private static double? GetSelectedValue(TreeItem selectedItem, KpiValueGroupVm selectedKpiValueGroupVm, OrderType orderType)
    {
      var valueId = selectedKpiValueGroupVm.GetActiveValueId(orderType);
      var isElement = selectedItem?.Parent?.ModelObject is ElementsVm;
      var elementVm = isElement ? ((ElementsVm)selectedItem!.Parent.ModelObject).SelectedElement as ElementVm : null;

      return valueId.ValueId switch
      {
        2 => isElement ? elementVm!.DeviationValues[0].Value : selectedKpiValueGroupVm.DeviationValues[0].Value,
        3 => isElement ? elementVm!.DeviationValues[1].Value : selectedKpiValueGroupVm.DeviationValues[1].Value,
        1 => isElement ? elementVm!.InformationValue.Value : selectedKpiValueGroupVm.InformationValue.Value,
        _ => 0.0
      };
    }

    /// <summary>
    /// ByName and ByNameInverted map to name sorting; any other order uses sort id.
    /// </summary>
    private static Dashboard.Domain.QueryEngine.QueryService.Dtos.SortType GetStructureSortType(OrderType orderType)
    {
      return orderType switch
      {
        OrderType.ByName => Dashboard.Domain.QueryEngine.QueryService.Dtos.SortType.ByNameAscending,
        OrderType.ByNameInverted => Dashboard.Domain.QueryEngine.QueryService.Dtos.SortType.ByNameDescending,
        _ => Dashboard.Domain.QueryEngine.QueryService.Dtos.SortType.BySortId
      };
    }

    /// <summary>
    /// Inserts the new rows at the old row's position in reverse so they end in their original
    /// order, then removes the old row, which has moved down by their count. Example: old row at 10
    /// with 3 new rows gives new rows at 10 to 12 and removes index 13. A missing row or a row at
    /// index 0 leaves the list unchanged.
    /// </summary>
    private void Replace(TreeItem? itemToReplace, IEnumerable<TreeItem> newItems)
    {
      if (itemToReplace == null) return;

      var items = VisibleItems;
      if (items is null) return;

      var insertionIndex = items.IndexOf(itemToReplace);
      if (insertionIndex < 1) return;

      newItems = newItems.ToArray();
      foreach (var vm in newItems.Reverse())
      {
        items.Insert(insertionIndex, vm);
      }

      items.RemoveAt(insertionIndex + newItems.Count());
    }

    /// <summary>
    /// Null when the root is missing or collapsed; otherwise a lazy sequence over the KPI rows'
    /// models.
    /// </summary>
    private IEnumerable<KpiVm>? GetKpiVms()
    {
      var rootItem = _tree?.RootItem;

      if (rootItem == null || !rootItem.Expanded) return null;

      return rootItem.Children.Where(i => i.ModelObject is KpiVm).Select(i => i.ModelObject as KpiVm);
    }

    /// <summary>
    /// The selected value group of each KPI, copied into an array; null under the same root
    /// conditions.
    /// </summary>
    internal IEnumerable<KpiValueGroupVm>? GetSelectedKpiValueGroups()
    {
      var rootItem = _tree?.RootItem;

      if (rootItem == null || !rootItem.Expanded) return null;

      return rootItem.Children.Where(i => i.ModelObject is KpiVm).Select(i => i.ModelObject).OfType<KpiVm>().Select(kpi => kpi.SelectedKpiValueGroup).ToArray();
    }

    /// <summary>
    /// Retrieves KPI value group view models, grouped first by their indexes
    /// relative to the selected group, and then by the scale group ID.
    /// </summary>
    private IEnumerable<IEnumerable<KpiValueGroupVm>>? GetKpiValueGroupsGroupedByColumnAndScaleGroup()
    {
      var rootItem = _tree?.RootItem;

      if (rootItem == null || !rootItem.Expanded) return null;

      // Key is the group's offset from its KPI's selected group paired with the KPI's scale group
      // id; two KPIs of scale group 1, each with groups at offsets -1, 0 and 1, give three buckets
      // of two groups.
      return GetKpiVms()!
        .SelectMany(kpiVm => kpiVm.KpiValueGroups)
        .GroupBy(groupVm => (groupVm.OffsetRelativeToSelectedGroup, groupVm.Parent.ScaleGroupId))
        .Select(g => g.Select(vm => vm))
        .ToArray();
    }

    /// <summary>
    /// Selected value groups of the KPIs whose ScaleGroupId matches; null under the same root
    /// conditions.
    /// </summary>
    internal IEnumerable<KpiValueGroupVm>? GetSelectedKpiValueGroupsByScaleGroup(int scaleGroupId)
    {
      var rootItem = _tree?.RootItem;

      if (rootItem == null || !rootItem.Expanded) return null;

      return rootItem.Children
                     .Where(i => i.ModelObject is KpiVm)
                     .Select(i => i.ModelObject)
                     .OfType<KpiVm>()
                     .Where(kpi => kpi.ScaleGroupId == scaleGroupId)
                     .Select(kpi => kpi.SelectedKpiValueGroup).ToArray();
    }


    /// <summary>
    /// Every value group of every KPI, not only the selected ones, copied into an array.
    /// </summary>
    private IEnumerable<KpiValueGroupVm>? GetAllKpiValueGroups()
    {
      var rootItem = _tree?.RootItem;

      if (rootItem == null || !rootItem.Expanded) return null;


      return rootItem.Children.Where(i => i.ModelObject is KpiVm)
                     .Select(i => i.ModelObject)
                     .OfType<KpiVm>()
                     .SelectMany(kpi => kpi.KpiValueGroups)
                     .ToArray();
    }

    /// <summary>
    /// KPI rows whose ScaleGroupId equals the given id, copied into an array; null when the root is
    /// missing or collapsed.
    /// </summary>
    private IEnumerable<TreeItem>? GetKpiItemsOfScrollGroup(int scrollGroupId)
    {
      var rootItem = _tree?.RootItem;

      if (rootItem == null || !rootItem.Expanded) return null;

      return rootItem.Children.Where(i => i.ModelObject is KpiVm kpiVm &&
                                          kpiVm.ScaleGroupId == scrollGroupId).ToArray();
    }

    /// <summary>
    /// SingleOrDefault throws if the same KpiVm sits on more than one row.
    /// </summary>
    private TreeItem? GetKpiItem(KpiVm kpiVm)
    {
      var rootItem = _tree?.RootItem;

      if (rootItem == null || !rootItem.Expanded) return null;


      return rootItem.Children.SingleOrDefault(i => i.ModelObject is KpiVm currentKpiVm && currentKpiVm == kpiVm);
    }

    /// <summary>
    /// Finds the KPI row owning the value group; null when no KPI contains it.
    /// </summary>
    private TreeItem? GetKpiItem(KpiValueGroupVm group)
    {
      var rootItem = _tree?.RootItem;

      if (rootItem == null || !rootItem.Expanded) return null;


      return rootItem.Children.SingleOrDefault(i => i.ModelObject is KpiVm kpiVm &&
                                                    kpiVm.KpiValueGroups.Contains(group));
    }

    /// <summary>
    /// Stores the active scroll group, then starts the walk at the first KPI row and recurses
    /// through its descendants.
    /// </summary>
    private void HandleGroupScrollGroupChangedMessage(GroupScrollGroupChangedMessage message)
    {
      _activeHorizontalScrollGroupId = message.HorizontalScrollGroupId;
      DisableItemsNotInActiveScrollGroup(_tree.RootItem.Children[0]);
    }

    /// <summary>
    /// A structures row is enabled when no group is active or its own id matches; each element
    /// compares its parent's parent's id instead.
    /// </summary>
    private void DisableItemsNotInActiveScrollGroup(TreeItem item)
    {
      switch (item.ModelObject)
      {
        case StructuresVm structuresVm:
          structuresVm.IsUserInteractionEnabled = _activeHorizontalScrollGroupId == Guid.Empty ||
                                                  structuresVm.HorizontalScrollGroupId == _activeHorizontalScrollGroupId;
          break;
        case ElementsVm elementsVm:
          foreach (var element in elementsVm.Elements)
          {
            element.IsUserInteractionEnabled = _activeHorizontalScrollGroupId == Guid.Empty ||
                                               element.Parent?.Parent.HorizontalScrollGroupId == _activeHorizontalScrollGroupId;
          }
          break;
      }

      foreach (var child in item.Children)
      {
        DisableItemsNotInActiveScrollGroup(child);
      }
    }


    /// <summary>
    /// Ignored while a swipe is pending. It toggles percentage mode for the given value on the
    /// structure shown by the matching row and rescales that structure's elements.
    /// </summary>
    private void HandleShowPercentageMessage(ShowPercentageMessage message)
    {
      if (_processingTimer.Enabled) return;

      var selectedItem = _tree.VisibleItems.SingleOrDefault(i => i.ModelObject is StructuresVm structuresVm &&
                                                                 structuresVm.SelectedStructure == message.Structure);
      if (selectedItem == null) return;

      message.Structure.TogglePercentageMode(message.KpiValueId);
      RefreshElementsPelmerelNumbersAfterPercentageModeChange(selectedItem, message.Structure);
    }

    /// <summary>
    /// Rescales with the same sort type and color interpretation that a drill of this row would
    /// use.
    /// </summary>
    private void RefreshElementsPelmerelNumbersAfterPercentageModeChange(TreeItem item, StructureVm structure)
    {
      var groupVm = item.GetSelectedKpiValueGroup();
      var sortType = GetCurrentSortType(item, groupVm);
      var colorInterpretation = groupVm.ColorInterpretation;
      structure.Elements.ApplyPelmerelNumberValues(sortType, colorInterpretation);
    }

    /// <summary>
    /// Returns a copy, and an empty array for an unknown id, so unlike most members it does not
    /// need the dashboard's entry to exist.
    /// </summary>
    public DrillStructureFilter[] GetActiveFiltersForDashboard(int dashobardId)
    {
      return _structureFiltersByDashboardId.TryGetValue(dashobardId, out var filters) ? filters.ToArray() : [];
    }

    #region IDisposable implementation

    /// <summary>
    /// Disposing the tokens ends the subscriptions; it does not detach the timer or
    /// animation-manager handlers, which ViewDestroy removes.
    /// </summary>
    public void Dispose()
    {
      _kpiValueGroupUpdatedMessage?.Dispose();
      _kpiValueGroupDeviationChangedMessage?.Dispose();
      _sortTypeUpdatedMessage?.Dispose();
      _structureUpdatedMessage?.Dispose();
      _elementSelectedMessage?.Dispose();
      _groupScrollMessage?.Dispose();
      _groupScrollFinishedMessage?.Dispose();
      _removeStructureFilterMessage?.Dispose();
      _addStructureFilterMessage?.Dispose();
      _showStructureFiltersViewMessage?.Dispose();
      _groupScrollGroupChangedMessage?.Dispose();
      _showPercentageMessage?.Dispose();
      _dashboardService?.Dispose();
      SearchVm?.Dispose();
    }

    #endregion

    /// <summary>
    /// Flat list bound to the view, holding only the rows currently shown; null when no dashboard
    /// is loaded, in which case Expand and Collapse do nothing.
    /// </summary>
    private CustomMvxObservableCollection<TreeItem>? _visibleItems;
    /// <summary>
    /// Raised to ask the view to rebuild the table layout; exposed as
    /// UpdateKpiTableLayoutInteraction.
    /// </summary>
    private readonly MvxInteraction _updateKpiTableLayoutInteraction = new();

    public CustomMvxObservableCollection<TreeItem>? VisibleItems
    {
      get { return _visibleItems; }
      set
      {
        SetProperty(ref _visibleItems, value);
      }
    }
  }
}
