// Stand-in for the maker's SQLite wrapper (package Pelmerel.Data.SQLitePCL): its open flags, with the
// numbers of sqlite-net-pcl's SQLiteOpenFlags (SQLite's SQLITE_OPEN_* values).
namespace Pelmerel.Data.SQLitePCL;

[Flags]
public enum SQLiteOpenFlags
{
    ReadOnly = 1,
    ReadWrite = 2,
    Create = 4,
}
