using System.Text;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql.QueryBuildInfos;

/// <summary>
/// The SELECT list, in the order the columns were added; "SELECT *" when there is none.
/// </summary>
internal class SqliteSelectInfo : ISqliteInfo
{
    private readonly List<SqliteColumn> _columns = [];

    /// <summary>
    /// Columns that expressions of other columns may name, keyed by that name.
    /// </summary>
    public Dictionary<string, HashSet<SqliteColumn>>? ReferenceableColumns { get; set; }

    public bool Distinct { get; set; }

    public void AddColumn(SqliteColumn column)
    {
        ArgumentNullException.ThrowIfNull(column);
        _columns.Add(column);
    }

    public void AddStatement(StringBuilder builder)
    {
        builder.Append("SELECT ");
        if (Distinct)
        {
            builder.Append("DISTINCT ");
        }

        if (_columns.Count == 0)
        {
            builder.Append('*');
            return;
        }

        for (var i = 0; i < _columns.Count; i++)
        {
            if (i > 0)
            {
                builder.Append(", ");
            }

            _columns[i].AddStatement(builder, ReferenceableColumns);
        }
    }
}
