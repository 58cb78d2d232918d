/*
 * Extends the dashboard query service with editing, and sends every write through the injected
 * model reader and writer. BeginTransactionAsync turns off query caching. Each later edit writes
 * its values and records the dashboard and KPI it touched in _changes. CommitTransactionAsync
 * clears the cache only if something changed. RollbackTransactionAsync reloads the model from
 * storage and raises ModelChanged again for everything recorded. Both end the transaction by
 * turning caching back on and emptying _changes.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Model;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard;

public class DashboardService : DashboardQueryService, IDashboardService, IDashboardEditingService
{
    private bool _isDisposed;

    private readonly IModelReaderAndWriter _modelReaderAndWriter;

    public DashboardService(IModelReaderAndWriter modelReaderAndWriter, AnalysisModel model, IDataProvider dataProvider, ISearchEngine searchEngine, ICachingQueryExecutor<ElementsQuery, ElementsQueryResult> elementsQueryExecutor)
        : base(model, dataProvider, searchEngine, elementsQueryExecutor)
    {
        ArgumentNullException.ThrowIfNull(modelReaderAndWriter, nameof(modelReaderAndWriter));

        _modelReaderAndWriter = modelReaderAndWriter;
    }

    /// <summary>
    /// Only a model whose template info has Id 1 and major version 1 counts as editable, and a
    /// missing TemplateInfo gives false.
    /// </summary>
    public bool IsEditable
    {
        get
        {
            var info = Model.TemplateInfo;

            return info is not null
                && info.Id == 1
                && info.Version.Major == 1;
        }
    }

    public string DefaultLanguage => Model.GetAdditionalInfo("ModelDefaultLocale");

    public string DatabasePath => _modelReaderAndWriter.DatabasePath;

    public event Func<IDashboardEditingService, ModelChangedEventArgs, Task>? ModelChanged;

    /// <summary>
    /// Caching is turned off only after the writer has opened its transaction, so queries made
    /// during edits skip cached results.
    /// </summary>
    public async Task BeginTransactionAsync()
    {
        await _modelReaderAndWriter.BeginTransactionAsync();

        IsCachingEnabled = false;
    }

    /// <summary>
    /// Stale cached query results are dropped only when at least one edit was recorded, so a
    /// transaction with no edits keeps the cache.
    /// </summary>
    public async Task CommitTransactionAsync()
    {
        await _modelReaderAndWriter.CommitTransactionAsync();

        if (_changes.Count > 0)
        {
            await ClearCache();
        }

        IsCachingEnabled = true;

        _changes.Clear();
    }

    private readonly HashSet<ModelChange> _changes = new HashSet<ModelChange>();

    /// <summary>
    /// The model is replaced only when the reload returns Ok. The recorded changes are announced
    /// again so listeners can refresh to the reverted state.
    /// </summary>
    public async Task RollbackTransactionAsync()
    {
        await _modelReaderAndWriter.RollbackTransactionAsync();

        IsCachingEnabled = true;

        var (result, model) = await _modelReaderAndWriter.GetModelAsync();

        if (result == ModelReaderResult.Ok)
        {
            Model = model;
        }

        if (_changes.Count > 0)
        {
            await RaiseModelChangedEventsAsync(_changes);

            _changes.Clear();
        }
    }

    /// <summary>
    /// Writes the KPI name and factor, then the group period, then the single value, and raises
    /// ModelChanged for this KPI at once.
    /// </summary>
    public async Task UpdateKpiValueGroupAsync(KpiValueGroupUpdate update)
    {
        ArgumentNullException.ThrowIfNull(update);

        var dashboard = Model.GetDashboard(update.DashboardId);
        var kpi = dashboard?.GetKpi(update.KpiId);
        var group = kpi?.GetGroup(update.GroupId);
        // If the dashboard, KPI or group can't be found, the method returns without writing
        // anything or raising an event.
        if (group is null)
        {
            return;
        }

        kpi.Name = update.Name;
        kpi.Factor = update.Factor;
        await _modelReaderAndWriter.UpdateKpiAsync(kpi);

        group.Period = update.Period is not null ? new Period(update.Period) : null;
        await _modelReaderAndWriter.UpdateKpiValueGroupAsync(group);
        
        // Reads each value group's period back from storage, the edited group included, so the
        // in-memory KPI matches what was stored.
        foreach (var otherValueGroup in kpi.ValueGroups)
        {
            var otherPeriod = await _modelReaderAndWriter.GetPeriodAsync(otherValueGroup.Kpi.Dashboard.Id, otherValueGroup.Kpi.Id, otherValueGroup.Id);

            otherValueGroup.Period = otherPeriod;
        }

        await _modelReaderAndWriter.UpdateKpiValueAsync(update.DashboardId, update.KpiId, update.GroupId, update.ValueId, update.Value);

        var change = new ModelChange(update.DashboardId, update.KpiId);
        _changes.Add(change);

        await RaiseModelChangedEventsAsync(new[] { change });
    }

    private async Task RaiseModelChangedEventsAsync(IEnumerable<ModelChange> changes)
    {
        await RaiseEventAsync(this, new ModelChangedEventArgs(changes), ModelChanged);
    }

    /// <summary>
    /// Awaits each subscriber in turn from the invocation list, because invoking the multicast
    /// delegate directly would return only the last handler's task. A handler that throws stops the
    /// handlers after it.
    /// </summary>
    private static async Task RaiseEventAsync<TSource, TEventArgs>(TSource sender, TEventArgs args, Func<TSource, TEventArgs, Task>? eventFunc)
    {
        var eventFuncs = eventFunc?.GetInvocationList();

        if (eventFuncs is not null)
        {
            foreach (var ev in eventFuncs)
            {
                var eventCallback = (Func<TSource, TEventArgs, Task>)ev;

                await eventCallback(sender, args);
            }
        }
    }

    /// <summary>
    /// The flag makes sure the writer is disposed only once, while the base class's Dispose runs on
    /// every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_isDisposed)
        {
            if (disposing)
            {
                _modelReaderAndWriter?.Dispose();
            }

            _isDisposed = true;
        }

        base.Dispose(disposing);
    }
}
