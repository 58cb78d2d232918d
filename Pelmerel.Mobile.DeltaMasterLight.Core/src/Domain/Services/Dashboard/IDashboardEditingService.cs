using Pelmerel.Dashboard.Domain.QueryEngine.QueryService;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard;

public interface IDashboardEditingService: IDashboardQueryService, IDisposable
{
    /// <summary>
    /// Handlers return a Task, so they can react to a model change with asynchronous work.
    /// </summary>
    event Func<IDashboardEditingService, ModelChangedEventArgs, Task> ModelChanged;

    /// <summary>
    /// For batch imports on the model, enter a transaction. This makes save operations much quicker. Beware to call
    /// <see cref="CommitTransactionAsync"/> even if there were no further changes, or changes will not be saved.
    /// </summary>
    Task BeginTransactionAsync();

    /// <summary>
    /// Commit a transaction that has been started beforehand using <see cref="BeginTransactionAsync"/>. 
    /// </summary>
    Task CommitTransactionAsync();

    /// <summary>
    /// Discards the changes made since BeginTransactionAsync instead of saving them.
    /// </summary>
    Task RollbackTransactionAsync();


    /// <summary>
    /// Writes one group of kpi values. Inside a transaction it is only saved once
    /// CommitTransactionAsync is called.
    /// </summary>
    Task UpdateKpiValueGroupAsync(KpiValueGroupUpdate update);

}
