// Stand-in for the maker's SQLite wrapper (package Pelmerel.Data.SQLitePCL): the table-name attribute
// of record classes, read by sqlite-net-pcl as its own TableAttribute.
namespace Pelmerel.Data.SQLitePCL;

[AttributeUsage(AttributeTargets.Class)]
public class TableAttribute(string name) : SQLite.TableAttribute(name);
