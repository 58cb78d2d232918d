/*
 * Holds one value definition of a KPI's value group as read from the model database, identified by
 * dashboard, KPI, group and value id.
 */
using Pelmerel.Data.SQLitePCL;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Records;

/// <summary>
/// A row of T_APPDEF_DashboardKpiValues. Property names are the column names.
/// </summary>
[Table("T_APPDEF_DashboardKpiValues")]
public class AppDefDashboardKpiValuesRecord
{
    public int DashboardId { get; set; }
    public int KpiId { get; set; }
    public int KpiValueGroupId { get; set; }
    public int KpiValueId { get; set; }
    public string Name { get; set; }
    public string Format { get; set; }
    public int HistoryData { get; set; }
    public int HistoryDataLength { get; set; }
    public string Column { get; set; }
    public string Expression { get; set; }
    /// <summary>
    /// Flags such as IsStatusKpi and HistoryData are ints here, while AggregationType is int?, so a
    /// NULL stays apart from 0.
    /// </summary>
    public int IsStatusKpi { get; set; }
    public string StatusStructureTable { get; set; }
    public string CaseStructureExpression { get; set; }
    public string KpiSwitchExpression { get; set; }
    public int? AggregationType { get; set; }
}
