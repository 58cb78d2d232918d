namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model.Extensions;

/// <summary>
/// Provides extension methods for the <see cref="AnalysisModel"/> class.
/// </summary>
public static class AnalysisModelExtensions
{
    /// <summary>
    /// Finds a KPI within the given analysis model.
    /// </summary>
    /// <param name="model">The analysis model to search in.</param>
    /// <param name="kpiId">The KPI ID to search for.</param>
    /// <returns>The KPI with the specified ID; or null, if the KPI cannot be found.</returns>
    /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="model"/> is null.</exception>
    /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="kpiId"/> is null.</exception>
    public static Kpi? FindKpi(this AnalysisModel model, KpiId kpiId)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(kpiId);

        // Returns null if the dashboard is missing. Otherwise it returns whatever the dashboard's
        // GetKpi returns, so callers cannot tell which lookup failed.
        return model.GetDashboard(kpiId.DashboardId)?.GetKpi(kpiId.Id);
    }
}
