using Pelmerel.Data.SQLitePCL;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Records;

/// <summary>
/// A row of T_System, holding the model version.
/// </summary>
[Table("T_System")]
public class SystemRecord
{
    public string Version { get; set; }
}
