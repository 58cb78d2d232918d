namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard;

/// <summary>
/// A changed KPI of a dashboard; compared by value, so a set holds each pair once.
/// </summary>
public record ModelChange(int DashboardId, int KpiId);
