using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql.QueryBuildInfos;

/// <summary>
/// One column of a SELECT list: the column name or, when given, the expression, wrapped in its
/// aggregation and followed by its alias. For example ("[Sales]", Sum, alias "[_1_2_Sales]") gives
/// "SUM([Sales]) AS [_1_2_Sales]".
/// </summary>
public class SqliteColumn
{
    internal SqliteColumn(string name, SqliteAggregationType aggregationType, string? expression, string? alias, bool usesFullyQualifiedName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        Name = name;
        AggregationType = aggregationType;
        Expression = string.IsNullOrWhiteSpace(expression) ? null : expression;
        Alias = string.IsNullOrWhiteSpace(alias) ? null : alias;
        UsesFullyQualifiedName = usesFullyQualifiedName;
    }

    public string Name { get; }
    public SqliteAggregationType AggregationType { get; }
    public string? Expression { get; }
    public string? Alias { get; }

    /// <summary>
    /// Tells that the name already carries its table ("table.column"). Names are written as given
    /// either way.
    /// </summary>
    public bool UsesFullyQualifiedName { get; }

    internal void AddStatement(StringBuilder builder, Dictionary<string, HashSet<SqliteColumn>>? referenceableColumns)
    {
        builder.Append(GetValueSql(referenceableColumns));
        if (Alias != null)
        {
            builder.Append(" AS ").Append(Alias);
        }
    }

    /// <summary>
    /// The column without its alias. An expression without an aggregation of its own is computed
    /// from aggregated values: each referenceable column name in it ("[Sales]") is replaced by that
    /// column's aggregate ("SUM([Sales])"), so "[Sales]/[Quantity]" becomes
    /// "SUM([Sales])/SUM([Quantity])".
    /// </summary>
    protected virtual string GetValueSql(Dictionary<string, HashSet<SqliteColumn>>? referenceableColumns)
    {
        if (Expression == null)
        {
            return Aggregate(AggregationType, Name);
        }

        if (AggregationType != SqliteAggregationType.None || referenceableColumns == null)
        {
            return Aggregate(AggregationType, Expression);
        }

        var expression = Expression;
        foreach (var (name, columns) in referenceableColumns.OrderByDescending(c => c.Key.Length))
        {
            var referenced = columns.FirstOrDefault(c => c.Expression == null);
            if (referenced != null)
            {
                // Only whole names count: "[Sales]" is not replaced inside "[Fact].[Sales]".
                var pattern = @"(?<![\w.\]])" + Regex.Escape(name) + @"(?![\w\[])";
                var replacement = Aggregate(referenced.AggregationType, referenced.Name);
                expression = Regex.Replace(expression, pattern, _ => replacement, RegexOptions.IgnoreCase);
            }
        }

        return expression;
    }

    internal static string Aggregate(SqliteAggregationType aggregationType, string value)
    {
        return aggregationType switch
        {
            SqliteAggregationType.None => value,
            SqliteAggregationType.Sum => $"SUM({value})",
            SqliteAggregationType.Count => $"COUNT({value})",
            SqliteAggregationType.Minimum => $"MIN({value})",
            SqliteAggregationType.Maximum => $"MAX({value})",
            SqliteAggregationType.Average => $"AVG({value})",
            SqliteAggregationType.CountDistinct => $"COUNT(DISTINCT {value})",
            _ => throw new ArgumentOutOfRangeException(nameof(aggregationType))
        };
    }

    /// <summary>
    /// A value with a replacement for NULL: IFNULL(value, replacement). The replacement is SQL text,
    /// so "0" is the number 0 and a text replacement brings its own quotes.
    /// </summary>
    internal static string ReplaceNull(string value, string? nullReplacementValue)
    {
        return nullReplacementValue == null ? value : $"IFNULL({value}, {nullReplacementValue})";
    }

    internal static string SortDirection(SqliteSortType sortType)
    {
        return sortType == SqliteSortType.Descending ? "DESC" : "ASC";
    }
}

/// <summary>
/// A window function column. ROW_NUMBER numbers the rows in the order of the order column, e.g.
/// "ROW_NUMBER() OVER (ORDER BY IFNULL([_1_2_Sales], 0) DESC) AS RowNumber"; LAG and LEAD read the
/// expression of the row offset rows before or after, in the order of the expression, e.g.
/// "LAG(RowNumber, 1, -1) OVER (ORDER BY RowNumber) AS PrevRowNumber".
/// </summary>
internal sealed class SqliteColumnWindowFunction : SqliteColumn
{
    private readonly SqliteWindowFunction _function;
    private readonly string _orderColumn;
    private readonly SqliteSortType _sortType;
    private readonly string? _nullReplacementValue;
    private readonly int? _offset;
    private readonly string? _defaultReturn;

    internal SqliteColumnWindowFunction(string columnName, string alias, SqliteWindowFunction function, string orderColumn,
        SqliteSortType sortType, string? nullReplacementValue)
        : base(columnName, SqliteAggregationType.None, null, alias, false)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(orderColumn);

        _function = function;
        _orderColumn = orderColumn;
        _sortType = sortType;
        _nullReplacementValue = nullReplacementValue;
    }

    internal SqliteColumnWindowFunction(string columnName, string alias, SqliteWindowFunction function, string expression,
        int? offset, string? defaultReturn)
        : base(columnName, SqliteAggregationType.None, expression, alias, false)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(expression);

        _function = function;
        _orderColumn = expression;
        _sortType = SqliteSortType.Ascending;
        _offset = offset;
        _defaultReturn = defaultReturn;
    }

    protected override string GetValueSql(Dictionary<string, HashSet<SqliteColumn>>? referenceableColumns)
    {
        var call = _function switch
        {
            SqliteWindowFunction.RowNumber => "ROW_NUMBER()",
            SqliteWindowFunction.Lag => $"LAG({GetArguments()})",
            SqliteWindowFunction.Lead => $"LEAD({GetArguments()})",
            _ => throw new InvalidOperationException($"Unknown window function {_function}")
        };

        return $"{call} OVER (ORDER BY {ReplaceNull(_orderColumn, _nullReplacementValue)} {SortDirection(_sortType)})";
    }

    private string GetArguments()
    {
        var arguments = Expression ?? Name;
        // A default needs the offset before it, so it brings the standard offset 1 when none is given.
        if (_offset.HasValue || _defaultReturn != null)
        {
            arguments += ", " + (_offset ?? 1).ToString(CultureInfo.InvariantCulture);
        }

        if (_defaultReturn != null)
        {
            arguments += ", " + _defaultReturn;
        }

        return arguments;
    }
}

/// <summary>
/// A CASE column: the result (the expression when given, else the result column) where the compare
/// column equals the compare value, else the else column. Aggregating the whole statement gives
/// "SUM(CASE WHEN [Switch] = 0 THEN [Sales] ELSE [Plan] END) AS [_1_2_Sales]"; otherwise each branch
/// is aggregated: "CASE WHEN [Switch] = 0 THEN SUM([Sales]) ELSE SUM([Plan]) END".
/// </summary>
internal sealed class SqliteColumnCase : SqliteColumn
{
    private readonly string _compareColumnName;
    private readonly object _compareValue;
    private readonly string _resultColumnName;
    private readonly string? _elseColumnName;
    private readonly bool _aggregateWholeStatement;

    internal SqliteColumnCase(string columnName, string compareColumnName, string compareValue, string resultColumnName,
        string? elseColumnName, string alias, SqliteAggregationType aggregationType, string? expression,
        bool usesFullyQualifiedName, bool aggregateWholeStatement)
        : this(columnName, compareColumnName, (object)compareValue, resultColumnName, elseColumnName,
            alias, aggregationType, expression, usesFullyQualifiedName, aggregateWholeStatement)
    {
    }

    internal SqliteColumnCase(string columnName, string compareColumnName, double compareValue, string resultColumnName,
        string? elseColumnName, string alias, SqliteAggregationType aggregationType, string? expression,
        bool usesFullyQualifiedName, bool aggregateWholeStatement)
        : this(columnName, compareColumnName, (object)compareValue, resultColumnName, elseColumnName,
            alias, aggregationType, expression, usesFullyQualifiedName, aggregateWholeStatement)
    {
    }

    private SqliteColumnCase(string columnName, string compareColumnName, object compareValue, string resultColumnName,
        string? elseColumnName, string alias, SqliteAggregationType aggregationType, string? expression,
        bool usesFullyQualifiedName, bool aggregateWholeStatement)
        : base(columnName, aggregationType, expression, alias, usesFullyQualifiedName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(compareColumnName);
        ArgumentNullException.ThrowIfNull(compareValue);

        _compareColumnName = compareColumnName;
        _compareValue = compareValue;
        _resultColumnName = resultColumnName;
        _elseColumnName = string.IsNullOrWhiteSpace(elseColumnName) ? null : elseColumnName;
        _aggregateWholeStatement = aggregateWholeStatement;
    }

    protected override string GetValueSql(Dictionary<string, HashSet<SqliteColumn>>? referenceableColumns)
    {
        var branchAggregation = _aggregateWholeStatement ? SqliteAggregationType.None : AggregationType;
        // A text compare value is quoted, with its single quotes doubled; a number is written as is.
        var compareValue = _compareValue is double number
            ? number.ToString(CultureInfo.InvariantCulture)
            : "'" + ((string)_compareValue).Replace("'", "''") + "'";
        var statement = $"CASE WHEN {_compareColumnName} = {compareValue} THEN {Aggregate(branchAggregation, Expression ?? _resultColumnName)}";
        if (_elseColumnName != null)
        {
            statement += $" ELSE {Aggregate(branchAggregation, _elseColumnName)}";
        }

        statement += " END";
        return _aggregateWholeStatement ? Aggregate(AggregationType, statement) : statement;
    }
}
