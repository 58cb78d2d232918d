// Stand-in for the maker's SQLite wrapper (package Pelmerel.Data.SQLitePCL): its static statement
// calls, handed on to sqlite-net-pcl's SQLite3 class.
using SQLitePCL;

namespace Pelmerel.Data.SQLitePCL;

public static class SQLite3
{
    public enum Result
    {
        OK = 0,
        Row = 100,
        Done = 101,
    }

    public enum ColType
    {
        Integer = 1,
        Float = 2,
        Text = 3,
        Blob = 4,
        Null = 5,
    }

    public static sqlite3_stmt Prepare2(sqlite3 db, string query) => SQLite.SQLite3.Prepare2(db, query);

    public static Result Step(sqlite3_stmt stmt) => (Result)SQLite.SQLite3.Step(stmt);

    public static Result Finalize(sqlite3_stmt stmt) => (Result)SQLite.SQLite3.Finalize(stmt);

    public static int ColumnCount(sqlite3_stmt stmt) => SQLite.SQLite3.ColumnCount(stmt);

    public static string ColumnName(sqlite3_stmt stmt, int index) => SQLite.SQLite3.ColumnName(stmt, index);

    public static ColType ColumnType(sqlite3_stmt stmt, int index) => (ColType)SQLite.SQLite3.ColumnType(stmt, index);

    public static int ColumnInt(sqlite3_stmt stmt, int index) => SQLite.SQLite3.ColumnInt(stmt, index);

    public static long ColumnInt64(sqlite3_stmt stmt, int index) => SQLite.SQLite3.ColumnInt64(stmt, index);

    public static double ColumnDouble(sqlite3_stmt stmt, int index) => SQLite.SQLite3.ColumnDouble(stmt, index);

    public static string ColumnText(sqlite3_stmt stmt, int index) => SQLite.SQLite3.ColumnText(stmt, index);
}
