using Pelmerel.Data.SQLitePCL;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Records;

/// <summary>
/// A row of T_D_PeriodView: the period a value group shows.
/// </summary>
[Table("T_D_PeriodView")]
public class PeriodViewRecord
{
    public string PeriodView { get; set; }
    public string TimeStructureId { get; set; }
    public string CurrentValue { get; set; }
}
