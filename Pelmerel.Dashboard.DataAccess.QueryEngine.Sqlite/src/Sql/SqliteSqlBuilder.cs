/*
 * Builds one SQLite SELECT statement through chained calls. Each With, Join, Group, Order and
 * Limit method checks its arguments, records one query part as an ISqliteInfo object and returns
 * the same builder. WHERE conditions go into whichever bracket level _whereClause currently points
 * at; Open and Close calls move that pointer down into a child subclause and back up to its
 * parent. Build first checks that a FROM source exists, that every bracket is closed and that
 * HAVING has a GROUP BY. It then has each part append its text in fixed clause order, skipping
 * parts that were never set. Other builders can be nested as a FROM subquery, a WITH query, a join
 * source, a condition value or a UNION ALL partner.
 */
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql.QueryBuildInfos;
using System.Text;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql
{
    public class SqliteSqlBuilder
    {
        /// <summary>
        /// Set only by the constructor that takes a variable name. When present it is emitted
        /// before SELECT.
        /// </summary>
        private readonly SqliteWithInfo? _withInfo;
        private readonly SqliteSelectInfo _selectInfo = new SqliteSelectInfo();
        private SqliteFromInfo? _fromInfo;
        /// <summary>
        /// Not readonly because it always points at the innermost open bracket. CloseWhereBracket
        /// walks it back up through Parent to the top-level clause.
        /// </summary>
        private SqliteConditionInfoSubClause _whereClause = SqliteConditionInfoSubClause.CreateTopLevelWhereClause();
        /// <summary>
        /// Always the top level, because no method opens a HAVING bracket. WithHaving adds its
        /// conditions here.
        /// </summary>
        private readonly SqliteConditionInfoSubClause _havingClause = SqliteConditionInfoSubClause.CreateTopLevelHavingClause();
        /// <summary>
        /// Each join kind is kept in its own set. Build emits every inner join first, then every
        /// left join, then every right join, each in the order the set enumerates.
        /// </summary>
        private readonly HashSet<SqliteLeftJoinInfo> _leftJoinInfos = new HashSet<SqliteLeftJoinInfo>();
        private readonly HashSet<SqliteRightJoinInfo> _rightJoinInfos = new HashSet<SqliteRightJoinInfo>();
        private readonly HashSet<SqliteInnerJoinInfo> _innerJoinInfos = new HashSet<SqliteInnerJoinInfo>();
        /// <summary>
        /// Each of these single parts holds at most one value, so calling its setter method again
        /// replaces the earlier value.
        /// </summary>
        private SqliteLimitInfo? _limitInfo;
        private SqliteGroupInfo? _groupInfo;
        private SqliteOrderByInfo? _orderByInfo;
        private SqliteUnionInfo? _unionInfo;

        /// <summary>
        /// Write-only. The column map is passed straight to the select part.
        /// </summary>
        public Dictionary<string, HashSet<SqliteColumn>> ReferenceableColumns
        {
            set { _selectInfo.ReferenceableColumns = value; }
        }

        public SqliteSqlBuilder() { }

        /// <summary>
        /// Makes the given builder this query's FROM source, so the result selects from a subquery.
        /// WithSelect relies on this constructor.
        /// </summary>
        public SqliteSqlBuilder(SqliteSqlBuilder innerBuilder)
        {
            ArgumentNullException.ThrowIfNull(innerBuilder);

            _fromInfo = new SqliteFromInfo(innerBuilder);
        }

        /// <summary>
        /// Puts the given builder under a WITH name. The new builder still needs FromTable before
        /// Build, because ValidateParts requires a FROM source.
        /// </summary>
        public SqliteSqlBuilder(string variableName, SqliteSqlBuilder builder)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(variableName);
            ArgumentNullException.ThrowIfNull(builder);

            _withInfo = new SqliteWithInfo(variableName, builder);
        }

        /// <summary>
        /// Only the column name is checked here. Aggregation, expression, alias and qualification
        /// are passed unchanged to the column.
        /// </summary>
        public SqliteSqlBuilder WithColumn(
            string columnName,
            SqliteAggregationType aggregationType = SqliteAggregationType.None,
            string? expression = null,
            string? alias = null,
            bool usesFullyQualifiedName = false)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(columnName);

            var column = new SqliteColumn(columnName, aggregationType, expression, alias, usesFullyQualifiedName);
            _selectInfo.AddColumn(column);
            return this;
        }

        /// <summary>
        /// Uses the window-function column constructor that takes an ordering column, a sort
        /// direction and a null replacement.
        /// </summary>
        public SqliteSqlBuilder WithWindowFunctionColumn(
            string columnName,
            string alias,
            SqliteWindowFunction function,
            string orderColumn,
            SqliteSortType sortType = SqliteSortType.Ascending,
            string? nullReplacementValue = null
        )
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(columnName);

            var column = new SqliteColumnWindowFunction(columnName, alias, function, orderColumn, sortType, nullReplacementValue);
            _selectInfo.AddColumn(column);
            return this;
        }

        /// <summary>
        /// Uses the window-function column constructor that takes an expression, an optional offset
        /// and a default return value.
        /// </summary>
        public SqliteSqlBuilder WithWindowFunctionColumn(
            string columnName,
            string alias,
            SqliteWindowFunction function,
            string expression,
            int? offset = null,
            string? defaultReturn = null
        )
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(columnName);

            var column = new SqliteColumnWindowFunction(columnName, alias, function, expression, offset, defaultReturn);
            _selectInfo.AddColumn(column);
            return this;
        }

        /// <summary>
        /// Only columnName and resultColumnName are checked here, and resultColumnName may be
        /// whitespace. compareColumnName, compareValue and alias go to the CASE column unchecked.
        /// </summary>
        public SqliteSqlBuilder WithColumnCase(
            string columnName,
            string compareColumnName,
            string compareValue,
            string resultColumnName,
            string alias,
            SqliteAggregationType aggregationType = SqliteAggregationType.None,
            string? expression = null,
            string? elseColumnName = null,
            bool usesFullyQualifiedName = false,
            bool aggregateWholeStatement = true)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(columnName);
            ArgumentException.ThrowIfNullOrEmpty(resultColumnName);

            var column = new SqliteColumnCase(columnName, compareColumnName, compareValue, resultColumnName, elseColumnName, alias,
                aggregationType, expression, usesFullyQualifiedName, aggregateWholeStatement);
            _selectInfo.AddColumn(column);
            return this;
        }

        /// <summary>
        /// Same as the string overload except that the compared value is a double.
        /// </summary>
        public SqliteSqlBuilder WithColumnCase(
            string columnName,
            string compareColumnName,
            double compareValue,
            string resultColumnName,
            string alias,
            SqliteAggregationType aggregationType = SqliteAggregationType.None,
            string? expression = null,
            string? elseColumnName = null,
            bool usesFullyQualifiedName = false,
            bool aggregateWholeStatement = true)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(columnName);
            ArgumentException.ThrowIfNullOrEmpty(resultColumnName);

            var column = new SqliteColumnCase(columnName, compareColumnName, compareValue, resultColumnName, elseColumnName, alias,
                aggregationType, expression, usesFullyQualifiedName, aggregateWholeStatement);
            _selectInfo.AddColumn(column);
            return this;
        }

        public SqliteSqlBuilder Distinct()
        {
            _selectInfo.Distinct = true;
            return this;
        }

        /// <summary>
        /// Replaces any earlier FROM, including a subquery set by the nested-builder constructor.
        /// </summary>
        public SqliteSqlBuilder FromTable(string tableName)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(tableName);

            _fromInfo = new SqliteFromInfo(tableName);
            return this;
        }

        /// <summary>
        /// Adds the condition to the bracket that is currently open. If surroundWithSingleQuotes is
        /// false, the value is written exactly as given, with no quoting or escaping.
        /// </summary>
        public SqliteSqlBuilder WithWhere(
            string columnName,
            string value,
            SqliteComparisonOperator comparisonOperator = SqliteComparisonOperator.Equal,
            SqliteConditionalLogicalOperator logicalOperator = SqliteConditionalLogicalOperator.And,
            bool surroundWithSingleQuotes = true
        )
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(columnName);
            ArgumentNullException.ThrowIfNull(value);

            _whereClause.AddInfo(new SqliteConditionInfo(columnName, value, comparisonOperator, logicalOperator, surroundWithSingleQuotes));
            return this;
        }

        /// <summary>
        /// The value is written with invariant culture, so the decimal point is always a dot.
        /// </summary>
        public SqliteSqlBuilder WithWhere(string columnName, double value,
            SqliteComparisonOperator comparisonOperator = SqliteComparisonOperator.Equal,
            SqliteConditionalLogicalOperator logicalOperator = SqliteConditionalLogicalOperator.And)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(columnName);

            _whereClause.AddInfo(new SqliteConditionInfo(columnName, value, comparisonOperator, logicalOperator));
            return this;
        }

        /// <summary>
        /// The nested builder is written inside parentheses after the operator. The default is
        /// Equal, so pass In to test a column against a result set.
        /// </summary>
        public SqliteSqlBuilder WithWhere(string columnName, SqliteSqlBuilder builder,
            SqliteComparisonOperator comparisonOperator = SqliteComparisonOperator.Equal,
            SqliteConditionalLogicalOperator logicalOperator = SqliteConditionalLogicalOperator.And)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(columnName);
            ArgumentNullException.ThrowIfNull(builder);

            _whereClause.AddInfo(new SqliteConditionInfo(columnName, builder, comparisonOperator, logicalOperator));
            return this;
        }

        /// <summary>
        /// Defaults to In; each item is quoted and escaped, and the items are joined inside
        /// parentheses.
        /// </summary>
        public SqliteSqlBuilder WithWhere(string columnName, IEnumerable<string> values,
            SqliteComparisonOperator comparisonOperator = SqliteComparisonOperator.In,
            SqliteConditionalLogicalOperator logicalOperator = SqliteConditionalLogicalOperator.And)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(columnName);
            ArgumentNullException.ThrowIfNull(values);

            _whereClause.AddInfo(new SqliteConditionInfo(columnName, values, comparisonOperator, logicalOperator));
            return this;
        }

        /// <summary>
        /// Creates a child of the current clause and makes it current, so later WithWhere calls
        /// land inside the bracket until CloseWhereBracket. The given operator is stored on the new
        /// subclause.
        /// </summary>
        public SqliteSqlBuilder OpenWhereBracket(SqliteConditionalLogicalOperator logicalOperator = SqliteConditionalLogicalOperator.And)
        {
            var subClause = SqliteConditionInfoSubClause.CreateSubClause(_whereClause, logicalOperator);
            _whereClause = subClause;
            return this;
        }

        /// <summary>
        /// Fails at the top level, which prevents the pointer from going above the root clause.
        /// </summary>
        public SqliteSqlBuilder CloseWhereBracket()
        {
            if (_whereClause.IsTopLevel)
            {
                throw new InvalidOperationException("No bracket open that can be closed");
            }

            // A clause that is not top level was created by CreateSubClause, so it has a parent to
            // return to.
            _whereClause = _whereClause.Parent!;
            return this;
        }

        /// <summary>
        /// Source and target columns are paired by position, so both lists must be non-empty and
        /// the same length. For example, [A,B] against [X] fails with "Number of columns does not
        /// match".
        /// </summary>
        public SqliteSqlBuilder InnerJoin(string sourceTableName, IList<string> sourceColumns,
            string targetTableName, IList<string> targetColumns)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(sourceTableName);
            ArgumentException.ThrowIfNullOrWhiteSpace(targetTableName);

            ArgumentNullException.ThrowIfNull(sourceColumns);
            ArgumentNullException.ThrowIfNull(targetColumns);

            if (sourceColumns.Count <= 0)
            {
                throw new ArgumentException("The collection should not be empty", nameof(sourceColumns));
            }

            if (targetColumns.Count <= 0)
            {
                throw new ArgumentException("The collection should not be empty", nameof(targetColumns));
            }

            if (sourceColumns.Count != targetColumns.Count)
            {
                throw new ArgumentException("Number of columns does not match", nameof(targetColumns));
            }

            _innerJoinInfos.Add(new SqliteInnerJoinInfo(sourceTableName, sourceColumns, targetTableName, targetColumns));
            return this;
        }

        /// <summary>
        /// Wraps each column name in a one-element list, so the count checks of the list overloads
        /// cannot fail here and are skipped.
        /// </summary>
        public SqliteSqlBuilder LeftJoin(string sourceTableName, string sourceColumnName,
            string targetTableName, string targetColumnName)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(sourceTableName);
            ArgumentException.ThrowIfNullOrWhiteSpace(sourceColumnName);
            ArgumentException.ThrowIfNullOrWhiteSpace(targetTableName);
            ArgumentException.ThrowIfNullOrWhiteSpace(targetColumnName);

            _leftJoinInfos.Add(new SqliteLeftJoinInfo(sourceTableName, [sourceColumnName], targetTableName, [targetColumnName]));
            return this;
        }

        public SqliteSqlBuilder LeftJoin(string sourceTableName, IList<string> sourceColumns,
            string targetTableName, IList<string> targetColumns)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(sourceTableName);
            ArgumentException.ThrowIfNullOrWhiteSpace(targetTableName);
            ArgumentNullException.ThrowIfNull(sourceColumns);
            ArgumentNullException.ThrowIfNull(targetColumns);

            if (sourceColumns.Count <= 0)
            {
                throw new ArgumentException("The collection should not be empty", nameof(sourceColumns));
            }

            if (targetColumns.Count <= 0)
            {
                throw new ArgumentException("The collection should not be empty", nameof(targetColumns));
            }

            if (sourceColumns.Count != targetColumns.Count)
            {
                throw new ArgumentException("Number of columns does not match", nameof(targetColumns));
            }

            _leftJoinInfos.Add(new SqliteLeftJoinInfo(sourceTableName, sourceColumns, targetTableName, targetColumns));
            return this;
        }

        /// <summary>
        /// Joins against a nested query under the given alias instead of a table name. The column
        /// rules are the same as for the table overload.
        /// </summary>
        public SqliteSqlBuilder LeftJoin(SqliteSqlBuilder sourceQuery, string sourceQueryAlias, IList<string> sourceColumns,
            string targetTableName, IList<string> targetColumns)
        {
            ArgumentNullException.ThrowIfNull(sourceQuery);
            ArgumentException.ThrowIfNullOrWhiteSpace(sourceQueryAlias);
            ArgumentException.ThrowIfNullOrWhiteSpace(targetTableName);
            ArgumentNullException.ThrowIfNull(sourceColumns);
            ArgumentNullException.ThrowIfNull(targetColumns);

            if (sourceColumns.Count <= 0)
            {
                throw new ArgumentException("The collection should not be empty", nameof(sourceColumns));
            }

            if (targetColumns.Count <= 0)
            {
                throw new ArgumentException("The collection should not be empty", nameof(targetColumns));
            }

            if (sourceColumns.Count != targetColumns.Count)
            {
                throw new ArgumentException("Number of columns does not match", nameof(targetColumns));
            }

            _leftJoinInfos.Add(new SqliteLeftJoinInfo(sourceQuery, sourceQueryAlias, sourceColumns, targetTableName, targetColumns));
            return this;
        }

        /// <summary>
        /// Same column-pairing checks as InnerJoin, recorded as a right join.
        /// </summary>
        public SqliteSqlBuilder RightJoin(string sourceTableName, IList<string> sourceColumns,
            string targetTableName, IList<string> targetColumns)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(sourceTableName);
            ArgumentException.ThrowIfNullOrWhiteSpace(targetTableName);
            ArgumentNullException.ThrowIfNull(sourceColumns);
            ArgumentNullException.ThrowIfNull(targetColumns);

            if (sourceColumns.Count <= 0)
            {
                throw new ArgumentException("The collection should not be empty", nameof(sourceColumns));
            }

            if (targetColumns.Count <= 0)
            {
                throw new ArgumentException("The collection should not be empty", nameof(targetColumns));
            }

            if (sourceColumns.Count != targetColumns.Count)
            {
                throw new ArgumentException("Number of columns does not match", nameof(targetColumns));
            }

            _rightJoinInfos.Add(new SqliteRightJoinInfo(sourceTableName, sourceColumns, targetTableName, targetColumns));
            return this;
        }

        /// <summary>
        /// Right join whose source is a nested query under an alias, with the same column-pairing
        /// checks as the other join methods.
        /// </summary>
        public SqliteSqlBuilder RightJoin(SqliteSqlBuilder sourceQuery, string sourceQueryAlias, IList<string> sourceColumns,
            string targetTableName, IList<string> targetColumns)
        {
            ArgumentNullException.ThrowIfNull(sourceQuery);
            ArgumentException.ThrowIfNullOrWhiteSpace(sourceQueryAlias);
            ArgumentException.ThrowIfNullOrWhiteSpace(targetTableName);
            ArgumentNullException.ThrowIfNull(sourceColumns);
            ArgumentNullException.ThrowIfNull(targetColumns);

            if (sourceColumns.Count <= 0)
            {
                throw new ArgumentException("The collection should not be empty", nameof(sourceColumns));
            }

            if (targetColumns.Count <= 0)
            {
                throw new ArgumentException("The collection should not be empty", nameof(targetColumns));
            }

            if (sourceColumns.Count != targetColumns.Count)
            {
                throw new ArgumentException("Number of columns does not match", nameof(targetColumns));
            }

            _rightJoinInfos.Add(new SqliteRightJoinInfo(sourceQuery, sourceQueryAlias, sourceColumns, targetTableName, targetColumns));
            return this;
        }

        /// <summary>
        /// The first call creates the GROUP BY part and later calls add columns to that same part.
        /// </summary>
        public SqliteSqlBuilder GroupBy(string columnName)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(columnName);

            if (_groupInfo is null)
            {
                _groupInfo = new SqliteGroupInfo(columnName);
            }
            else
            {
                _groupInfo.AddColumn(columnName);
            }

            return this;
        }

        /// <summary>
        /// Takes only string values and always adds them to the top-level HAVING clause. Build
        /// fails unless GroupBy was also called.
        /// </summary>
        public SqliteSqlBuilder WithHaving(
            string columnName,
            string value,
            SqliteComparisonOperator comparisonOperator = SqliteComparisonOperator.Equal,
            SqliteConditionalLogicalOperator logicalOperator = SqliteConditionalLogicalOperator.And)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(columnName);
            ArgumentNullException.ThrowIfNull(value);

            _havingClause.AddInfo(new SqliteConditionInfo(columnName, value, comparisonOperator, logicalOperator));
            return this;
        }

        /// <summary>
        /// Only one ordering part is kept, so OrderBy("a").OrderBy("b") orders by b alone.
        /// </summary>
        public SqliteSqlBuilder OrderBy(string columnName, SqliteSortType sortType = SqliteSortType.Ascending, string? nullReplacementValue = null)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(columnName);

            _orderByInfo = new SqliteOrderByInfo(columnName, sortType, nullReplacementValue);
            return this;
        }

        /// <summary>
        /// The limit value is not checked here, and a second call replaces the first.
        /// </summary>
        public SqliteSqlBuilder WithLimit(int limit)
        {
            _limitInfo = new SqliteLimitInfo(limit);
            return this;
        }

        /// <summary>
        /// Returns a new outer builder that selects from this one. Further chained calls then
        /// configure the outer query, not this one.
        /// </summary>
        public SqliteSqlBuilder WithSelect()
        {
            return new SqliteSqlBuilder(this);
        }

        /// <summary>
        /// Returns a new builder that declares this query under the given WITH name. That builder
        /// needs its own FromTable before it can be built.
        /// </summary>
        public SqliteSqlBuilder WithAs(string name)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(name);

            return new SqliteSqlBuilder(name, this);
        }

        /// <summary>
        /// Only one UNION ALL partner is kept. It is emitted last, after ORDER BY and LIMIT.
        /// </summary>
        public SqliteSqlBuilder UnionAll(SqliteSqlBuilder builder)
        {
            ArgumentNullException.ThrowIfNull(builder);

            _unionInfo = new SqliteUnionInfo(builder);

            return this;
        }

        /// <summary>
        /// Public entry point: fills a fresh buffer and returns its text. Validation errors surface
        /// here as InvalidOperationException.
        /// </summary>
        public string Build()
        {
            var builder = new StringBuilder();
            Build(builder);
            return builder.ToString();
        }

        /// <summary>
        /// Internal overload so that a nested builder, used as a condition value, appends into its
        /// parent's buffer. Each nested builder runs its own validation when it is reached.
        /// </summary>
        internal void Build(StringBuilder builder)
        {
            // Must run before GetOrderedInfos, which relies on FROM being set and on the WHERE
            // pointer being back at the root.
            ValidateParts();

            var orderedInfos = GetOrderedInfos();
            foreach (var info in orderedInfos)
            {
                // Parts that were never set are null, and the null-conditional call skips them, so
                // no text is written for them.
                info?.AddStatement(builder);
            }
        }

        /// <summary>
        /// Checks only structural rules. It does not check whether any select columns were added.
        /// </summary>
        private void ValidateParts()
        {
            if (_fromInfo is null)
            {
                throw new InvalidOperationException("Missing source (FROM) for the query");
            }

            // An open bracket would leave _whereClause pointing at a subclause, so only part of
            // the WHERE tree would be written.
            if (!_whereClause.IsTopLevel)
            {
                throw new InvalidOperationException("Not all brackets were closed (WHERE clause)");
            }

            if (!_havingClause.IsTopLevel)
            {
                throw new InvalidOperationException("Not all brackets were closed (HAVING clause)");
            }

            // Example: WithHaving("cnt", "5") with no GroupBy call throws here.
            if (_groupInfo is null && !_havingClause.IsEmpty)
            {
                throw new InvalidOperationException("For using a HAVING statement there needs to be a GROUP BY");
            }
        }

        /// <summary>
        /// Fixed clause order: WITH, SELECT, FROM, inner joins, left joins, right joins, WHERE,
        /// GROUP BY, HAVING, ORDER BY, LIMIT, UNION ALL. The null-forgiving entries may hold null,
        /// and Build skips those.
        /// </summary>
        private ISqliteInfo[] GetOrderedInfos()
        {
            var infos = new List<ISqliteInfo>();

            infos.Add(_withInfo!);
            infos.Add(_selectInfo);
            // ValidateParts has already ensured that FROM is not null by the time this runs.
            infos.Add(_fromInfo!);

            foreach (var innerJoinInfo in _innerJoinInfos)
            {
                infos.Add(innerJoinInfo);
            }

            foreach (var leftJoinInfo in _leftJoinInfos)
            {
                infos.Add(leftJoinInfo);
            }

            foreach (var rightJoinInfo in _rightJoinInfos)
            {
                infos.Add(rightJoinInfo);
            }

            infos.Add(_whereClause);
            infos.Add(_groupInfo!);
            infos.Add(_havingClause);
            infos.Add(_orderByInfo!);
            infos.Add(_limitInfo!);
            infos.Add(_unionInfo!);

            return infos.ToArray();
        }
    }
}
