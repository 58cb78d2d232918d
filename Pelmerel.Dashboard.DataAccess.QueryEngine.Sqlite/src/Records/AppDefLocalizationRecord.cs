using Pelmerel.Data.SQLitePCL;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Records;

/// <summary>
/// A row of T_APPDEF_Localization: a localized text for a dashboard, KPI, value or structure.
/// </summary>
[Table("T_APPDEF_Localization")]
public class AppDefLocalizationRecord
{
    public string Type { get; set; }
    public int DashboardId { get; set; }
    public int? KpiId { get; set; }
    public int? KpiValueGroupId { get; set; }
    public int? KpiValueId { get; set; }
    public int? StructureId { get; set; }
    public string LanguageCode { get; set; }
    public string Text { get; set; }
}
