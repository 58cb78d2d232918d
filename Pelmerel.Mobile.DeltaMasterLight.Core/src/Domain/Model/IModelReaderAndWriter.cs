using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Model;

/// <summary>
/// Reads a dashboard model file and writes edits of KPI values back into it, optionally inside
/// one transaction.
/// </summary>
public interface IModelReaderAndWriter : IDisposable
{
    string DatabasePath { get; }

    Task<(ModelReaderResult, AnalysisModel?)> GetModelAsync();

    Task<Period> GetPeriodAsync(int dashboardId, int kpiId, int groupId);

    Task BeginTransactionAsync();

    Task CommitTransactionAsync();

    Task RollbackTransactionAsync();

    Task UpdateKpiAsync(Kpi kpi);

    Task UpdateKpiValueGroupAsync(KpiValueGroup group);

    Task UpdateKpiValueAsync(int dashboardId, int kpiId, int groupId, int valueId, double newValue);
}
