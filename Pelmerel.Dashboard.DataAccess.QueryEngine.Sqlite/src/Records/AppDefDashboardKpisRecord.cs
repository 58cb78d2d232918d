/*
 * Holds one KPI definition from the model database: its source tables, time structure, scaling and
 * color settings, identified by dashboard and KPI id.
 */
using Pelmerel.Data.SQLitePCL;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Records;

/// <summary>
/// A row of T_APPDEF_DashboardKpis. Property names are the column names.
/// </summary>
[Table("T_APPDEF_DashboardKpis")]
public class AppDefDashboardKpisRecord
{
    public int DashboardId { get; set; }
    public int KpiId { get; set; }
    public string KpiName { get; set; }
    public int Factor { get; set; }
    /// <summary>
    /// Factor is an int while ScaleFactor is a nullable double, so a missing scale reads as null
    /// rather than 0.
    /// </summary>
    public double? ScaleFactor { get; set; }
    public int InvertSign { get; set; }
    public int ScaleGroupId { get; set; }
    public int DefaultKpiValueGroupId { get; set; }
    public string SourceTable { get; set; }
    public string HistorySourceTable { get; set; }
    public string TimeStructureSourceTable { get; set; }
    public string TimeStructureColumn { get; set; }
    public int TimeStructureSemanticTypeId { get; set; }
    public double? BIColorThreshold { get; set; }
    public double? BIColorRangeLow { get; set; }
    public double? BIColorRangeHigh { get; set; }
    public int BIColorDashboardID { get; set; }
    public int BIColorKpiID { get; set; }
    /// <summary>
    /// Visibility, ReplaceNullByZero and ParentKpiId are int?, so NULL columns stay distinguishable
    /// from 0.
    /// </summary>
    public int? Visibility { get; set; }
    public int? ReplaceNullByZero { get; set; }
    public int? ParentKpiId { get; set; }
}
