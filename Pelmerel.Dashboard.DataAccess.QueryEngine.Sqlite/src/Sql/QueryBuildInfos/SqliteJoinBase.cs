/*
 * Writes one JOIN clause of a SQLite query. The joined source is either a named table or a nested
 * query wrapped in parentheses under an alias, and its columns are matched pairwise to the
 * target's columns. Subclasses supply only the join keyword through JoinType. The constructors
 * require non-blank names and equal-length, non-empty column lists. Equality and hashing compare
 * the keyword, both table names and both column sequences, so separate instances describing the
 * same join compare equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql.QueryBuildInfos;

internal abstract class SqliteJoinBase : IEquatable<SqliteJoinBase>, ISqliteInfo
{
    /// <summary>
    /// Null for a plain table join; when set, AddStatement calls Build on it every time the
    /// statement is written.
    /// </summary>
    private readonly SqliteSqlBuilder? _sourceQuery;
    private readonly string _sourceTableName;
    private readonly IList<string> _sourceColumns;
    private readonly string _targetTableName;
    private readonly IList<string> _targetColumns;

    protected abstract string JoinType { get; }

    protected SqliteJoinBase(string sourceTableName, IList<string> sourceColumns, string targetTableName, IList<string> targetColumns)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(sourceTableName);
        ArgumentException.ThrowIfNullOrWhiteSpace(targetTableName);

        ArgumentNullException.ThrowIfNull(sourceColumns);
        ArgumentNullException.ThrowIfNull(targetColumns);

        if (sourceColumns.Count <= 0)
        {
            throw new ArgumentException("The collection should not be empty",
                nameof(sourceColumns));
        }

        if (targetColumns.Count <= 0)
        {
            throw new ArgumentException("The collection should not be empty",
                nameof(targetColumns));
        }

        // Zip in AddJoinConstraint stops at the shorter list, so without this check any extra
        // columns would drop out of the ON constraint without an error.
        if (sourceColumns.Count != targetColumns.Count)
        {
            throw new ArgumentException("Number of columns does not match",
                nameof(targetColumns));
        }

        _sourceTableName = sourceTableName;
        _targetTableName = targetTableName;
        _sourceColumns = sourceColumns;
        _targetColumns = targetColumns;
    }

    /// <summary>
    /// Chaining passes the alias as the source table name, so the alias must be non-blank and is
    /// what qualifies the source columns in ON; the null check on sourceQuery runs only after that
    /// validation.
    /// </summary>
    protected SqliteJoinBase(SqliteSqlBuilder sourceQuery, string sourceQueryAlias, IList<string> sourceColumns, string targetTableName, IList<string> targetColumns)
        : this(sourceQueryAlias, sourceColumns, targetTableName, targetColumns)
    {
        ArgumentNullException.ThrowIfNull(sourceQuery);

        _sourceQuery = sourceQuery;
    }

    /// <summary>
    /// Example: source "o" with columns [a, b] and target "c" with [x, y] produce "o.a=c.x AND
    /// o.b=c.y".
    /// </summary>
    private void AddJoinConstraint(StringBuilder builder)
    {
        // Each join constraint is a comparison between two columns, one from source and one from target
        builder.AppendJoin(" AND ",
            _sourceColumns.Select(sc => _sourceTableName + '.' + sc)
                .Zip(_targetColumns.Select(tc => _targetTableName + '.' + tc),
                    (s, t) => s + "=" + t));
    }

    public void AddStatement(StringBuilder builder)
    {
        // With a nested query this yields " {JoinType} JOIN (built query) AS alias ON " followed
        // by the column comparisons.
        var sourceTable = _sourceQuery is null
            ? _sourceTableName
            : "(" + _sourceQuery.Build() + ") AS " + _sourceTableName;

        builder.Append(
            FormattableString.Invariant($" {JoinType} JOIN {sourceTable} ON "));

        AddJoinConstraint(builder);
    }

    #region IEquatable

    public bool Equals(SqliteJoinBase? other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // The nested source query object is not compared; for such joins only its alias, held in
        // _sourceTableName, takes part.
        return JoinType == other.JoinType
               && _sourceTableName == other._sourceTableName
               && _targetTableName == other._targetTableName
               && _sourceColumns.SequenceEqual(other._sourceColumns)
               && _targetColumns.SequenceEqual(other._targetColumns);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as SqliteJoinBase);
    }

    public override int GetHashCode()
    {
        // Combines the same five values that Equals compares, with each column list reduced to one
        // value by the GetSequenceHashCode extension.
        return HashCode.Combine(JoinType,
            _sourceTableName,
            _targetTableName,
            _sourceColumns.GetSequenceHashCode(),
            _targetColumns.GetSequenceHashCode());
    }
    #endregion
}
