using Pelmerel.Data.SQLitePCL;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Records;

/// <summary>
/// A row of T_APPDEF_DashboardKpiValueGroups. Property names are the column names.
/// </summary>
[Table("T_APPDEF_DashboardKpiValueGroups")]
public class AppDefDashboardKpiValueGroupsRecord
{
    public int DashboardId { get; set; }
    public int KpiId { get; set; }
    public int KpiValueGroupId { get; set; }
    public int? Visibility { get; set; }
    public string PeriodView { get; set; }
}
