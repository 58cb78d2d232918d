/*
 * Input for UpdateKpiValueGroupAsync: the ids locating a dashboard, KPI, value group and value,
 * plus the new name, factor, period and value.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;

public class KpiValueGroupUpdate
{
    public int DashboardId { get; set; }

    public int KpiId { get; set; }
    
    public string? Name { get; set; }

    public int Factor { get; set; }

    public int GroupId { get; set; }

    public string? Period { get; set; }

    public int ValueId { get; set; }

    public double Value { get; set; }
}
