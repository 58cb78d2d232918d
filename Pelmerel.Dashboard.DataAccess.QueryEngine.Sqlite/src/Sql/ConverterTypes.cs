/*
 * Defines SQLite query-building enums: aggregation functions, comparison operators (including null
 * tests, In, NotIn and Like), And and Or for joining conditions, sort direction, and the
 * RowNumber, Lag and Lead window functions.
 */
using System.Diagnostics.CodeAnalysis;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Model;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Records;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql.QueryBuildInfos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql;

public enum SqliteAggregationType
{
    None,
    Sum,
    Count,
    Minimum,
    Maximum,
    Average,
    CountDistinct
}

public enum SqliteComparisonOperator
{
    Equal,
    NotEqual,
    GreaterThan,
    GreaterThanOrEqual,
    LowerThan,
    LowerThanOrEqual,
    NotIn,
    IsNotNull,
    IsNull,
    In,
    Like
}

public enum SqliteConditionalLogicalOperator
{
    And,
    Or
}

public enum SqliteSortType { Ascending, Descending }

public enum SqliteWindowFunction { RowNumber, Lag, Lead }
