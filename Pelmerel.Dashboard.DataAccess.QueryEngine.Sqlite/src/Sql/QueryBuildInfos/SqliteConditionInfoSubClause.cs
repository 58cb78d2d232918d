/*
 * Builds a tree of SQL condition groups in which a top-level WHERE or HAVING clause holds
 * conditions and nested parenthesized sub-clauses. A sub-clause adds itself to its parent when it
 * is constructed, so the order of creation fixes its place among its siblings. AddStatement
 * recurses through the tree. It writes nothing for any group that holds no leaf condition at any
 * depth, and it skips such groups among their siblings.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql.QueryBuildInfos;

internal class SqliteConditionInfoSubClause : SqliteConditionInfoBase
{
    private readonly string _keyword;

    private readonly List<SqliteConditionInfoBase> _whereInfos = [];
    public SqliteConditionInfoSubClause? Parent { get; }

    private SqliteConditionInfoSubClause(
        SqliteConditionInfoSubClause? parent,
        string keyword,
        SqliteConditionalLogicalOperator logicalOperator = SqliteConditionalLogicalOperator.And
    ) : base(logicalOperator)
    {
        Parent = parent;
        // Because registration happens here, the sub-clause is already at the end of the parent's
        // list before any conditions are added to it.
        Parent?.AddInfo(this);
        _keyword = keyword;
    }

    public bool IsTopLevel => Parent == null;

    /// <summary>
    /// IsEmpty counts direct entries only, so a clause holding only empty sub-clauses is not empty
    /// here, although AddStatement writes nothing for it.
    /// </summary>
    public bool IsEmpty => _whereInfos.Count == 0;

    public static SqliteConditionInfoSubClause CreateTopLevelWhereClause()
    {
        return new SqliteConditionInfoSubClause(null,
            " WHERE ",
            SqliteConditionalLogicalOperator.And);
    }

    public static SqliteConditionInfoSubClause CreateTopLevelHavingClause()
    {
        return new SqliteConditionInfoSubClause(null,
            " HAVING ",
            SqliteConditionalLogicalOperator.And);
    }

    public static SqliteConditionInfoSubClause CreateSubClause(
        SqliteConditionInfoSubClause parent,
        SqliteConditionalLogicalOperator
            logicalOperator = SqliteConditionalLogicalOperator.And
    )
    {
        ArgumentNullException.ThrowIfNull(parent);

        return new SqliteConditionInfoSubClause(parent,
            string.Empty,
            logicalOperator);
    }

    public void AddInfo(SqliteConditionInfoBase info)
    {
        ArgumentNullException.ThrowIfNull(info);
        _whereInfos.Add(info);
    }

    private bool HasContent()
    {
        // Returns true if any entry is a leaf condition or a sub-clause with content at some
        // depth; a clause holding only two empty sub-clauses returns false.
        return _whereInfos.Exists(i => i is not SqliteConditionInfoSubClause sub || sub.HasContent());
    }

    private static readonly Dictionary<SqliteConditionalLogicalOperator, string>
        ConditionalLogicalOperatorsByEnum
            = new()
            {
                { SqliteConditionalLogicalOperator.And, "AND" },
                { SqliteConditionalLogicalOperator.Or, "OR" }
            };

    public override void AddStatement(StringBuilder builder)
    {
        if (!HasContent())
        {
            return;
        }

        // Tracks whether the keyword or '(' has been written yet; skipped empty sub-clauses don't
        // set it, so the next real entry still opens the clause.
        var firstInfo = false;

        foreach (var info in _whereInfos)
        {
            if (info is SqliteConditionInfoSubClause sub && !sub.HasContent())
            {
                continue;
            }

            if (!firstInfo)
            {
                builder.Append(IsTopLevel
                    ? _keyword
                    : "(");
                firstInfo = true;
            }
            else
            {
                // The operator is taken from the entry being appended, so the first entry's
                // operator is never written: entries a(And) then b(Or) give " WHERE a OR b".
                builder.Append(
                    FormattableString.Invariant(
                        $" {ConditionalLogicalOperatorsByEnum[info.ConditionalLogicalOperator]} "
                    )
                );
            }

            info.AddStatement(builder);
        }

        // Only sub-clauses close with ')'; the HasContent check at the top guarantees the matching
        // '(' was written.
        if (IsTopLevel == false)
        {
            builder.Append(')');
        }
    }
}
