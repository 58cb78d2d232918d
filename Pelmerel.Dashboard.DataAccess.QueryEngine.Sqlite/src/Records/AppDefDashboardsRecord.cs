using Pelmerel.Data.SQLitePCL;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Records;

/// <summary>
/// A row of T_APPDEF_Dashboards. Property names are the column names.
/// </summary>
[Table("T_APPDEF_Dashboards")]
public class AppDefDashboardsRecord
{
    public int DashboardId { get; set; }
    public string DashboardName { get; set; }
    public int DefaultNumberPresentationMode { get; set; }
    public int? Visibility { get; set; }
}
