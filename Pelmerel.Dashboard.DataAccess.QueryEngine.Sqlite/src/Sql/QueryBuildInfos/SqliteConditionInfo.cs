/*
 * Turns one comparison of a column against a value into SQL text. It writes the column name, then
 * the operator's SQL token, then the value, formatted by its runtime type. Each public constructor
 * fixes the value type to a string, a double, a list of strings or a nested builder, and all of
 * them pass through one private constructor that checks and stores the parts. Text values are
 * single-quoted with inner quotes doubled, unless the string constructor turns quoting off.
 */
using System.Globalization;
using System.Text;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql.QueryBuildInfos
{
    internal class SqliteConditionInfo : SqliteConditionInfoBase
    {
        /// <summary>
        /// The symbolic tokens carry no spaces, so Equal gives "Price=3.5". The keyword tokens
        /// carry their own padding, so In gives "Country IN ('DE')". The null tokens have only a
        /// leading space because no value follows them.
        /// </summary>
        private static readonly Dictionary<SqliteComparisonOperator, string> ComparisonOperatorsByEnum = new()
        {
            { SqliteComparisonOperator.Equal, "=" },
            { SqliteComparisonOperator.NotEqual, "<>" },
            { SqliteComparisonOperator.GreaterThan, ">" },
            { SqliteComparisonOperator.GreaterThanOrEqual, ">=" },
            { SqliteComparisonOperator.LowerThan, "<" },
            { SqliteComparisonOperator.LowerThanOrEqual, "<=" },
            { SqliteComparisonOperator.NotIn, " NOT IN " },
            { SqliteComparisonOperator.IsNotNull, " IS NOT NULL" },
            { SqliteComparisonOperator.IsNull, " IS NULL" },
            { SqliteComparisonOperator.In, " IN " },
            { SqliteComparisonOperator.Like, " LIKE " }
        };

        private readonly string _columnName;
        private readonly SqliteComparisonOperator _comparisonOperator;
        private readonly object _value;
        /// <summary>
        /// Defaults to true and only the string constructor can change it. Values from the list
        /// constructor also pass through SurroundAndEscapeSingleQuotes, so list items are always
        /// quoted.
        /// </summary>
        private readonly bool _surroundWithSingleQuotes = true;

        internal SqliteConditionInfo(string columnName, string value,
            SqliteComparisonOperator comparisonOperator = SqliteComparisonOperator.Equal,
            SqliteConditionalLogicalOperator logicalOperator = SqliteConditionalLogicalOperator.And,
            bool surroundWithSingleQuotes = true)
            : this(columnName, (object)value, comparisonOperator, logicalOperator)
        {
            ArgumentNullException.ThrowIfNull(value);

            // Runs after the chained constructor, so it overrides the field initializer only for
            // string values.
            _surroundWithSingleQuotes = surroundWithSingleQuotes;
        }

        internal SqliteConditionInfo(string columnName, double value,
            SqliteComparisonOperator comparisonOperator = SqliteComparisonOperator.Equal,
            SqliteConditionalLogicalOperator logicalOperator = SqliteConditionalLogicalOperator.And) : this(columnName, (object)value, comparisonOperator, logicalOperator)
        {
        }

        internal SqliteConditionInfo(string columnName, IEnumerable<string> values,
            SqliteComparisonOperator comparisonOperator = SqliteComparisonOperator.In,
            SqliteConditionalLogicalOperator logicalOperator = SqliteConditionalLogicalOperator.And)
            : this(columnName, (object)values, comparisonOperator, logicalOperator)
        {
            ArgumentNullException.ThrowIfNull(values);
        }

        internal SqliteConditionInfo(string columnName, SqliteSqlBuilder builder, SqliteComparisonOperator comparisonOperator,
            SqliteConditionalLogicalOperator logicalOperator = SqliteConditionalLogicalOperator.And)
            : this(columnName, (object)builder, comparisonOperator, logicalOperator)
        {
            ArgumentNullException.ThrowIfNull(builder);
        }

        /// <summary>
        /// The value must be non-null even for IsNull and IsNotNull, although those operators never
        /// write it.
        /// </summary>
        private SqliteConditionInfo(string columnName, object value, SqliteComparisonOperator comparisonOperator, SqliteConditionalLogicalOperator logicalOperator)
            : base(logicalOperator)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(columnName);
            ArgumentNullException.ThrowIfNull(value);

            _columnName = columnName;
            _comparisonOperator = comparisonOperator;
            _value = value;
        }

        public override void AddStatement(StringBuilder builder)
        {
            builder.Append(_columnName);
            // The dictionary indexer throws KeyNotFoundException for any operator that has no
            // entry in the table.
            builder.Append(ComparisonOperatorsByEnum[_comparisonOperator]);
            AddValue(builder);
        }

        private void AddValue(StringBuilder builder)
        {
            // Null tests have nothing on their right-hand side, so the stored value is ignored
            // here.
            if (_comparisonOperator == SqliteComparisonOperator.IsNull || _comparisonOperator == SqliteComparisonOperator.IsNotNull)
            {
                return;
            }

            switch (_value)
            {
                case string textValue:
                    builder.Append(SurroundAndEscapeSingleQuotes(textValue));
                    break;
                case double doubleValue:
                    // Invariant culture keeps the decimal point a dot, so 1.5 is written as "1.5"
                    // even where the thread culture would give "1,5".
                    builder.Append(doubleValue.ToString(CultureInfo.InvariantCulture));
                    break;
                case SqliteSqlBuilder sqliteSqlBuilder:
                    builder.Append('(');
                    // The nested builder runs its own validation and writes into this same buffer,
                    // giving for example "Id IN (SELECT ...)".
                    sqliteSqlBuilder.Build(builder);
                    builder.Append(')');
                    break;
                case IEnumerable<string> enumerableValue:
                    // Quotes and escapes each item, then joins them with commas. For example,
                    // ["DE","FR"] becomes ('DE','FR') and an empty list becomes ().
                    builder.Append('(').AppendJoin(',', enumerableValue.Select(SurroundAndEscapeSingleQuotes)).Append(')');
                    break;
                default:
                    throw new InvalidOperationException("Type of value is not valid.");
            }
        }

        private string SurroundAndEscapeSingleQuotes(string value)
        {
            if (!_surroundWithSingleQuotes)
            {
                return value;
            }

            // Doubles every inner single quote before wrapping the value, so O'Brien becomes
            // 'O''Brien'.
            return "\'" + value.Replace("\'", "\'\'") + "\'";
        }
    }
}
