using Pelmerel.Data.SQLitePCL;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Records;

/// <summary>
/// A row of T_APPDEF_DashboardKpiStructures. Property names are the column names.
/// </summary>
[Table("T_APPDEF_DashboardKpiStructures")]
public class AppDefDashboardKpiStructuresRecord
{
    public int DashboardId { get; set; }
    public int KpiId { get; set; }
    public int StructureId { get; set; }
    public string StructureName { get; set; }
    public string Column { get; set; }
    public string StructureTable { get; set; }
    public int? Visibility { get; set; }
    /// <summary>
    /// A bool, because the reader stores its ToString() and the converter reads it back as bool.
    /// </summary>
    public bool StructureHasTotalElement { get; set; }
    public int? IsCaseStructure { get; set; }
    public int? StructureDrill { get; set; }
}
