/*
 * Three join kinds over SqliteJoinBase that differ from one another only in the keyword their
 * JoinType override returns. Each constructor passes its arguments to the base unchanged and adds
 * nothing of its own.
 */
namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql.QueryBuildInfos;

internal sealed class SqliteLeftJoinInfo : SqliteJoinBase
{
    public SqliteLeftJoinInfo(string sourceTableName, IList<string> sourceColumns, string targetTableName, IList<string> targetColumns)
        : base(sourceTableName, sourceColumns, targetTableName, targetColumns)
    {
    }

    /// <summary>
    /// Takes a built query instead of a source table, together with the alias it goes by. The right
    /// join has the same pair of constructors.
    /// </summary>
    public SqliteLeftJoinInfo(SqliteSqlBuilder sourceQuery, string sourceQueryAlias, IList<string> sourceColumns, string targetTableName, IList<string> targetColumns)
        : base(sourceQuery, sourceQueryAlias, sourceColumns, targetTableName, targetColumns)
    {
    }

    protected override string JoinType => "LEFT";
}

internal sealed class SqliteRightJoinInfo : SqliteJoinBase
{
    public SqliteRightJoinInfo(string sourceTableName, IList<string> sourceColumns, string targetTableName, IList<string> targetColumns)
        : base(sourceTableName, sourceColumns, targetTableName, targetColumns)
    {
    }

    public SqliteRightJoinInfo(SqliteSqlBuilder sourceQuery, string sourceQueryAlias, IList<string> sourceColumns, string targetTableName, IList<string> targetColumns)
        : base(sourceQuery, sourceQueryAlias, sourceColumns, targetTableName, targetColumns)
    {
    }

    protected override string JoinType => "RIGHT";
}

internal sealed class SqliteInnerJoinInfo : SqliteJoinBase
{
    /// <summary>
    /// An inner join takes only table names, since no constructor here accepts a source query.
    /// </summary>
    public SqliteInnerJoinInfo(string sourceTableName, IList<string> sourceColumns, string targetTableName, IList<string> targetColumns)
        : base(sourceTableName, sourceColumns, targetTableName, targetColumns)
    {
    }

    protected override string JoinType => "INNER";
}
