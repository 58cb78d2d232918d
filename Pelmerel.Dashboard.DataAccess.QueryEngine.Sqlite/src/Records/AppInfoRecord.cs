using Pelmerel.Data.SQLitePCL;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Records;

/// <summary>
/// A Key/Value row of T_APP_Info.
/// </summary>
[Table("T_APP_Info")]
public class AppInfoRecord
{
    public string Key { get; set; }
    public string Value { get; set; }
}
