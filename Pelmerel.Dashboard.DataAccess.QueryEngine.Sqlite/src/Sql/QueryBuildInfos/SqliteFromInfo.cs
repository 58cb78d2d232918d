using System.Text;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql.QueryBuildInfos;

/// <summary>
/// " FROM table", or " FROM (inner query)" for a builder.
/// </summary>
internal class SqliteFromInfo : ISqliteInfo
{
    private readonly string? _tableName;
    private readonly SqliteSqlBuilder? _innerBuilder;

    public SqliteFromInfo(string tableName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(tableName);
        _tableName = tableName;
    }

    public SqliteFromInfo(SqliteSqlBuilder innerBuilder)
    {
        ArgumentNullException.ThrowIfNull(innerBuilder);
        _innerBuilder = innerBuilder;
    }

    public void AddStatement(StringBuilder builder)
    {
        builder.Append(" FROM ");
        if (_innerBuilder is null)
        {
            builder.Append(_tableName);
            return;
        }

        // The inner query is built anew each time, so later changes to it are included.
        builder.Append('(');
        _innerBuilder.Build(builder);
        builder.Append(')');
    }
}
