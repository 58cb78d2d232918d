using System.Text;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql.QueryBuildInfos;

/// <summary>
/// A common table expression put before the SELECT: "WITH name AS (query) ".
/// </summary>
internal class SqliteWithInfo : ISqliteInfo
{
    private readonly string _name;
    private readonly SqliteSqlBuilder _builder;

    public SqliteWithInfo(string name, SqliteSqlBuilder builder)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(builder);

        _name = name;
        _builder = builder;
    }

    public void AddStatement(StringBuilder builder)
    {
        builder.Append("WITH ").Append(_name).Append(" AS (");
        _builder.Build(builder);
        builder.Append(") ");
    }
}
