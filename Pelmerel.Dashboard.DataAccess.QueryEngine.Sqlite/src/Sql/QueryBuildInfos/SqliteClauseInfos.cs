/*
 * Renders the trailing clauses of a SELECT. Each class keeps its parts and appends one clause to a
 * shared StringBuilder in AddStatement. Every clause starts with a space, so it joins the text
 * already written.
 */
using System.Globalization;
using System.Text;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql.QueryBuildInfos;

/// <summary>
/// " GROUP BY a, b", the columns in the order they were added.
/// </summary>
internal class SqliteGroupInfo : ISqliteInfo
{
    private readonly List<string> _columns = [];

    public SqliteGroupInfo(string columnName)
    {
        // The constructor takes the first column, so a group never renders as an empty GROUP BY.
        AddColumn(columnName);
    }

    public void AddColumn(string columnName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(columnName);
        _columns.Add(columnName);
    }

    public void AddStatement(StringBuilder builder)
    {
        builder.Append(" GROUP BY ").AppendJoin(", ", _columns);
    }
}

/// <summary>
/// " ORDER BY column ASC", or with a NULL replacement " ORDER BY IFNULL(column, 0) DESC".
/// </summary>
internal class SqliteOrderByInfo : ISqliteInfo
{
    private readonly string _columnName;
    private readonly SqliteSortType _sortType;
    private readonly string? _nullReplacementValue;

    public SqliteOrderByInfo(string columnName, SqliteSortType sortType, string? nullReplacementValue)
    {
        // Blank names are rejected here, before any SQL is written.
        ArgumentException.ThrowIfNullOrWhiteSpace(columnName);

        _columnName = columnName;
        _sortType = sortType;
        _nullReplacementValue = nullReplacementValue;
    }

    public void AddStatement(StringBuilder builder)
    {
        // Without a replacement the column is written bare, e.g. " ORDER BY [Name] ASC"; with "0"
        // it becomes " ORDER BY IFNULL([Name], 0) ASC".
        builder.Append(" ORDER BY ")
            .Append(SqliteColumn.ReplaceNull(_columnName, _nullReplacementValue))
            .Append(' ')
            .Append(SqliteColumn.SortDirection(_sortType));
    }
}

/// <summary>
/// " LIMIT n".
/// </summary>
internal class SqliteLimitInfo : ISqliteInfo
{
    private readonly int _limit;

    public SqliteLimitInfo(int limit)
    {
        _limit = limit;
    }

    public void AddStatement(StringBuilder builder)
    {
        // Invariant culture keeps the number free of culture-specific formatting.
        builder.Append(" LIMIT ").Append(_limit.ToString(CultureInfo.InvariantCulture));
    }
}

/// <summary>
/// " UNION ALL" followed by the other query.
/// </summary>
internal class SqliteUnionInfo : ISqliteInfo
{
    private readonly SqliteSqlBuilder _builder;

    public SqliteUnionInfo(SqliteSqlBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);
        _builder = builder;
    }

    public void AddStatement(StringBuilder builder)
    {
        builder.Append(" UNION ALL ");
        // The other builder writes into this same StringBuilder, so its text follows UNION ALL
        // directly.
        _builder.Build(builder);
    }
}
