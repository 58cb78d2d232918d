// Stand-in for the maker's SQLite wrapper (package Pelmerel.Data.SQLitePCL): its connection class,
// handed on to sqlite-net-pcl's SQLiteConnection.
using System.Runtime.CompilerServices;

namespace Pelmerel.Data.SQLitePCL;

public class SQLiteConnection : SQLite.SQLiteConnection
{
    static SQLiteConnection()
    {
        // sqlite-net sets its bundled e_sqlite3 provider in its static constructor; run that first,
        // then switch the process to the system's libsqlite3, the provider EF Core uses too.
        RuntimeHelpers.RunClassConstructor(typeof(SQLite.SQLiteConnection).TypeHandle);
        global::SQLitePCL.Batteries_V2.Init();
    }

    /// <summary>
    /// Opens the database read-only unless <paramref name="isWriteable"/> is set; a writeable
    /// connection creates a missing file.
    /// </summary>
    public SQLiteConnection(string databasePath, bool isWriteable)
        : base(databasePath, isWriteable ? SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.Create : SQLite.SQLiteOpenFlags.ReadOnly)
    {
    }

    public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks)
        : base(databasePath, (SQLite.SQLiteOpenFlags)openFlags, storeDateTimeAsTicks)
    {
    }
}
