/*
 * Turns a KpiQuery into one SQLite SELECT string by filling four nested SqliteSqlBuilder instances
 * and building only the outermost one. The innermost builder reads the KPI source table, or its
 * history table when a period is selected, and aggregates the requested value columns per element
 * of the group-by structure, with joins, WHERE and HAVING clauses taken from KPI, structure and
 * value metadata. The next builder numbers those rows for the requested sort, the next adds each
 * row's previous and next row number, and the outermost keeps one element or a row-number range.
 * ConvertInternal first reads the query and metadata into fields that every Add step relies on,
 * then runs the steps in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql;
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite
{
    /// <summary>
    /// Its fields are set during ConvertInternal, so every private Add method assumes that method
    /// has already read the query and structure metadata.
    /// </summary>
    public class KpiQueryToSqlConverter : QueryToSqlConverter<KpiQuery>
    {
        private const string NumberNullReplacementValue = "0";
        /// <summary>
        /// These aliases name columns in the generated result, and the outer builders refer to
        /// inner columns only through them.
        /// </summary>
        public const string StructureElementIdAlias = "StructureElementId";
        public const string ElementDisplayNameAlias = "ElementDisplayName";
        public const string RowNumberAlias = "RowNumber";
        public const string SortIdAlias = "SortId";
        public const string PrevRowNumberAlias = "PrevRowNumber";
        public const string NextRowNumberAlias = "NextRowNumber";
        /// <summary>
        /// The constructor nests the builders as data inside row number inside prev/next inside
        /// filter, so each outer builder works on the columns the inner one exposes.
        /// </summary>
        private readonly SqliteSqlBuilder _dataSqlBuilder;
        private readonly SqliteSqlBuilder _filterSqlBuilder;
        private readonly SqliteSqlBuilder _prevNextSqlBuilder;
        private readonly SqliteSqlBuilder _rowNumberSqlBuilder;

        /// <summary>
        /// Null when the query has no resolvable group-by structure or its metadata lacks a column
        /// name; the row number, prev/next and range steps then add nothing beyond a pass-through.
        /// </summary>
        private string _structureColumnNameToGroupBy;
        private string _structureTableName;
        private Structure _structureToGroupBy;

        /// <summary>
        /// True only when the structure asks for all elements and also names its own table, because
        /// that table then becomes the FROM source.
        /// </summary>
        private bool _shouldShowAllElements;
        private string _selectedPeriodId;

        /// <summary>
        /// Defaults to NotACaseStructure when there is no group-by structure or the metadata entry
        /// is absent.
        /// </summary>
        public CaseStructureType CaseStructureType { get; private set; }

        /// <summary>
        /// Stays null unless the group-by structure is a business case structure with a table name.
        /// </summary>
        public string UnitColumnAlias { get; private set; }

        /// <summary>
        /// Empty until ConvertInternal picks the source or history table.
        /// </summary>
        private string _tableName = string.Empty;

        /// <summary>
        /// A whitespace-only period id counts as no period, so the plain source table is used.
        /// </summary>
        private bool IsPeriodSelected => !string.IsNullOrWhiteSpace(_selectedPeriodId);

        /// <summary>
        /// Wires the builder chain once per instance; SQL is produced only later, in
        /// ConvertInternal.
        /// </summary>
        public KpiQueryToSqlConverter(KpiQuery query, ISqlScalarExecutor sqlScalarExecutor, ILogger logger)
            : base(query, sqlScalarExecutor, logger)
        {
            _dataSqlBuilder = new SqliteSqlBuilder();
            _rowNumberSqlBuilder = new SqliteSqlBuilder(_dataSqlBuilder);
            _prevNextSqlBuilder = new SqliteSqlBuilder(_rowNumberSqlBuilder);
            _filterSqlBuilder = new SqliteSqlBuilder(_prevNextSqlBuilder);
        }

        protected override string ConvertInternal()
        {
            // With no value groups there are no value columns to select, so no SQL is produced at
            // all.
            if (Query.ValueGroupIds == null || Query.ValueGroupIds.Count == 0)
            {
                return null;
            }

            _selectedPeriodId = Query.SelectedPeriodId;
            // A selected period reads the history table instead of the live source table; a
            // missing table name in the KPI metadata is treated as an error.
            if (IsPeriodSelected)
            {
                _tableName = Query.Kpi.GetAdditionalInfo("HistorySourceTableName")
                             ?? throw new InvalidOperationException();
            }
            else
            {
                _tableName = Query.Kpi.GetAdditionalInfo("SourceTableName")
                             ?? throw new InvalidOperationException();
            }

            // An unknown group-by id leaves the structure null, and the null-conditional chain
            // then leaves the column and table names null as well.
            _structureToGroupBy = Query.Kpi.GetStructure(Query.GroupByStructureId);
            _structureColumnNameToGroupBy = _structureToGroupBy?.GetAdditionalInfo("StructureColumnName");
            _structureTableName = _structureToGroupBy?.GetAdditionalInfo("StructureTableName");
            CaseStructureType = _structureToGroupBy?.GetAdditionalInfo<CaseStructureType>("StructureCaseStructureType")
                                ?? CaseStructureType.NotACaseStructure;
            _shouldShowAllElements = (_structureToGroupBy?.GetAdditionalInfo<bool>("ShowAllStructureElements") ?? false) &&
                                     !string.IsNullOrEmpty(_structureTableName);

            // The unit alias is derived from the structure table name with "_Unit" appended, so
            // each business case structure gets its own unit column name.
            if (CaseStructureType == CaseStructureType.BusinessCaseStructure &&
                !string.IsNullOrWhiteSpace(_structureTableName))
            {
                UnitColumnAlias = _structureTableName.TrimBrackets() + "_Unit";
                UnitColumnAlias = UnitColumnAlias.SurroundWithBrackets();
            }

            // AddTable must come first to set the FROM source; later steps only add to their
            // builders, and the outer steps address data columns by the aliases the earlier steps
            // defined.
            AddTable();
            AddColumns();
            AddGroupBy();
            AddDataWhere();
            AddCaseStructureJoin();
            AddFilterForRowsContainingNullValuesOnly();
            AddRowNumberColumn();
            AddRowNumberOrder();
            AddPrevNextInfo();
            AddRangeWhere();

            // Building the outermost builder yields the complete nested query.
            return _filterSqlBuilder.Build();
        }

        /// <summary>
        /// Chooses the FROM source: the structure table for show-all, otherwise the data table.
        /// </summary>
        private void AddTable()
        {
            if (_shouldShowAllElements)
            {
                // The table name is already guaranteed by _shouldShowAllElements; the column name
                // is checked because the join below cannot be formed without it.
                if (_structureTableName == null || _structureColumnNameToGroupBy == null)
                {
                    throw new InvalidOperationException();
                }

                _dataSqlBuilder.FromTable(_structureTableName);

                // Starting from the structure table and left-joining the data keeps structure
                // elements that have no matching data row.
                _dataSqlBuilder.LeftJoin(
                    _tableName, _structureColumnNameToGroupBy,
                    _structureTableName, "[ID]");
            }
            else
            {
                _dataSqlBuilder.FromTable(_tableName);
            }
        }

        /// <summary>
        /// Adds the element id, display name, optional snowflake and unit columns, plus one column
        /// per requested value.
        /// </summary>
        private void AddColumns()
        {
            // Only the value groups requested by the query are offered as referenceable columns.
            _dataSqlBuilder.ReferenceableColumns =
                GetReferenceableColumns(Query.Kpi.ValueGroups.Where(vg => (Query.ValueGroupIds ?? Array.Empty<int>()).Contains(vg.Id)));

            // In show-all mode the id comes from the structure table, because the data column is
            // null for elements without data rows.
            if (_shouldShowAllElements)
            {
                _dataSqlBuilder.WithColumn(
                    Column(_structureTableName, "[ID]"),
                    SqliteAggregationType.None,
                    alias: StructureElementIdAlias);
            }
            else if (_structureColumnNameToGroupBy != null)
            {
                _dataSqlBuilder.WithColumn(
                    Column(_tableName, _structureColumnNameToGroupBy),
                    SqliteAggregationType.None,
                    alias: StructureElementIdAlias);
            }

            // Joining the structure table first lets the display name expression read from it.
            if (_structureToGroupBy != null)
            {
                LeftJoinStructureTable();

                string elementNameColumn = GetElementNameColumn();
                if (!string.IsNullOrEmpty(elementNameColumn))
                {
                    _dataSqlBuilder.WithColumn(
                        elementNameColumn,
                        SqliteAggregationType.None,
                        alias: ElementDisplayNameAlias);
                }
            }

            // These columns come from the structure table, which AddCaseStructureJoin joins for
            // snowflake dimensions.
            if (CaseStructureType == CaseStructureType.SnowflakeDimension && !string.IsNullOrEmpty(_structureTableName))
            {
                _dataSqlBuilder.WithColumn(Column(_structureTableName, "CorrespondingDashboardID"),
                    SqliteAggregationType.None);
                _dataSqlBuilder.WithColumn(Column(_structureTableName, "CorrespondingKPIID"),
                    SqliteAggregationType.None);
            }

            IEnumerable<KpiValue> valueMembers = Query.Kpi.GetValuesByGroupIds(Query.ValueGroupIds ?? Array.Empty<int>());
            // Values without history data are dropped when the history table is queried.
            if (IsPeriodSelected)
            {
                valueMembers = valueMembers.Where(v => v.HasHistoryData);
            }

            foreach (KpiValue valueMember in valueMembers)
            {
                (string columnName, string alias) = valueMember.GetMeasureColumnNameAndAlias(false);
                string expression = valueMember.GetAdditionalInfo("Expression");
                SqliteAggregationType aggregationType =
                    valueMember.GetAdditionalInfo("AggregationType", SqliteAggregationType.Sum);

                // For business case structures each value becomes a CASE column driven by the
                // switch expression, with 0 passed as its fallback value.
                if (CaseStructureType == CaseStructureType.BusinessCaseStructure)
                {
                    string caseStructureExpression = valueMember.GetAdditionalInfo("CaseStructureExpression");
                    string switchExpression = valueMember.GetAdditionalInfo("KpiSwitchExpression");
                    string switchExpressionAlias = valueMember.GetSwitchExpressionAlias(false);

                    // An empty switch expression is replaced by the literal "0" so the CASE and
                    // the switch column still receive an expression.
                    if (string.IsNullOrEmpty(switchExpression))
                    {
                        switchExpression = NumberNullReplacementValue;
                    }

                    _dataSqlBuilder.WithColumnCase(
                        columnName,
                        switchExpression,
                        0d,
                        columnName,
                        alias,
                        aggregationType,
                        expression,
                        caseStructureExpression);
                    // The switch expression is also selected under its own alias, aggregated like
                    // the value.
                    _dataSqlBuilder.WithColumn(
                        switchExpressionAlias,
                        aggregationType,
                        switchExpression, switchExpressionAlias);
                }
                else
                {
                    // Aggregation defaults to Sum when the value's metadata names no other type.
                    _dataSqlBuilder.WithColumn(
                        columnName,
                        aggregationType,
                        expression,
                        alias);
                }
            }

            // Only business case structures need the structure join and unit column below.
            if (CaseStructureType != CaseStructureType.BusinessCaseStructure)
            {
                return;
            }

            LeftJoinStructureTable();

            // The unit comes from the structure table's Unit column under the alias computed in
            // ConvertInternal.
            if (UnitColumnAlias != null && _structureTableName != null)
            {
                _dataSqlBuilder.WithColumn(
                    Column(_structureTableName, "Unit"),
                    SqliteAggregationType.None,
                    alias: UnitColumnAlias);
            }
        }

        /// <summary>
        /// Groups by the same expression used for the element id column, so each element yields one
        /// row; without a group-by column no GROUP BY is added.
        /// </summary>
        private void AddGroupBy()
        {
            if (_shouldShowAllElements)
            {
                _dataSqlBuilder.GroupBy(Column(_structureTableName, "[ID]"));
            }
            else if (!string.IsNullOrEmpty(_structureColumnNameToGroupBy))
            {
                _dataSqlBuilder.GroupBy(
                    Column(_tableName, _structureColumnNameToGroupBy));
            }
        }

        /// <summary>
        /// Builds the data WHERE clause from total-element rules, the selected period and the
        /// structure filters, all joined with AND.
        /// </summary>
        private void AddDataWhere()
        {
            AddWhereToHandleTotalElements();

            if (IsPeriodSelected)
            {
                string periodStructureColumnName =
                    Query.Kpi.GetAdditionalInfo("TimeStructureColumnName")
                    ?? throw new InvalidOperationException();

                // The bracket keeps the optional OR inside one parenthesised condition that is
                // ANDed with the rest.
                _dataSqlBuilder.OpenWhereBracket(SqliteConditionalLogicalOperator.And);
                _dataSqlBuilder.WithWhere(
                    Column(_tableName, periodStructureColumnName),
                    _selectedPeriodId,
                    SqliteComparisonOperator.Equal,
                    SqliteConditionalLogicalOperator.And);

                // Structure elements without data rows carry a null period column after the left
                // join, so this OR keeps them in show-all mode.
                if (_shouldShowAllElements)
                {
                    _dataSqlBuilder.WithWhere(
                        Column(_tableName, periodStructureColumnName),
                        string.Empty,
                        SqliteComparisonOperator.IsNull,
                        SqliteConditionalLogicalOperator.Or);
                }

                _dataSqlBuilder.CloseWhereBracket();
            }

            // Each filter whose structure has a column name adds an equality on that column;
            // filters without one are ignored.
            if (Query.StructureFilters.Count <= 0)
            {
                return;
            }

            foreach (KpiQueryStructureFilter structureFilter in Query.StructureFilters)
            {
                Structure structure = Query.Kpi.GetStructure(structureFilter.StructureId);
                string structureColumnName = structure?.GetAdditionalInfo("StructureColumnName");

                if (structureColumnName != null)
                {
                    _dataSqlBuilder.WithWhere(
                        Column(_tableName, structureColumnName),
                        structureFilter.StructureElementId,
                        SqliteComparisonOperator.Equal,
                        SqliteConditionalLogicalOperator.And);
                }
            }
        }

        /// <summary>
        /// Adds the WHERE conditions that decide, per structure, whether rows for the total element
        /// are kept or excluded.
        /// </summary>
        private void AddWhereToHandleTotalElements()
        {
            if (_structureToGroupBy != null &&
                _structureToGroupBy.GetAdditionalInfo<bool>("StructureHasTotalElement") &&
                _structureColumnNameToGroupBy != null)
            {
                // When the group-by structure has a total element, that element is excluded; in
                // show-all mode the comparison uses the structure table id.
                _dataSqlBuilder.WithWhere(
                    _shouldShowAllElements
                        ? Column(_structureTableName, "[ID]")
                        : Column(_tableName, _structureColumnNameToGroupBy),
                    StructureTotalElementId,
                    SqliteComparisonOperator.NotEqual,
                    SqliteConditionalLogicalOperator.And);
            }

            // The remaining structures come from GetNonFilteringTotalStructures, given the filters
            // and the group-by structure id.
            IEnumerable<Structure> nonFilteringStructures =
                GetNonFilteringTotalStructures(Query.StructureFilters, _structureToGroupBy?.Id);

            foreach (Structure structure in nonFilteringStructures)
            {
                bool hasTotalElementsForActiveFilter =
                    HasStructureTotalElementsForActiveFilter(structure, Query.StructureFilters);

                string structureColumnName = structure.GetAdditionalInfo("StructureColumnName");
                if (structureColumnName != null)
                {
                    // Such a structure's column must equal the total element when
                    // HasStructureTotalElementsForActiveFilter is true, and must differ from it
                    // otherwise.
                    _dataSqlBuilder.WithWhere(
                        Column(_tableName, structureColumnName),
                        StructureTotalElementId,
                        hasTotalElementsForActiveFilter
                            ? SqliteComparisonOperator.Equal
                            : SqliteComparisonOperator.NotEqual,
                        SqliteConditionalLogicalOperator.And);
                }
            }
        }

        /// <summary>
        /// Adds HAVING conditions that drop grouped rows in which every requested value is null.
        /// </summary>
        private void AddFilterForRowsContainingNullValuesOnly()
        {
            if (Query.Kpi.GetStructure(Query.GroupByStructureId) == null ||
                Query.Kpi.GetValuesByGroupIds(Query.ValueGroupIds ?? Array.Empty<int>()).Count == 0)
            {
                return;
            }

            // Show-all mode deliberately keeps elements without values, so no HAVING is added.
            if (_shouldShowAllElements)
            {
                return;
            }

            IEnumerable<KpiValue> valueMembers = Query.Kpi.GetValuesByGroupIds(Query.ValueGroupIds ?? Array.Empty<int>());
            if (IsPeriodSelected)
            {
                valueMembers = valueMembers.Where(v => v.HasHistoryData);
            }

            foreach (KpiValue valueMember in valueMembers)
            {
                (string _, string alias) = valueMember.GetMeasureColumnNameAndAlias(false);
                // The conditions are joined with OR, so with values A and B a group survives if A
                // IS NOT NULL OR B IS NOT NULL.
                _dataSqlBuilder.WithHaving(alias, "",
                    SqliteComparisonOperator.IsNotNull,
                    SqliteConditionalLogicalOperator.Or);
            }
        }

        /// <summary>
        /// Snowflake dimensions need the structure table joined for the CorrespondingDashboardID
        /// and CorrespondingKPIID columns.
        /// </summary>
        private void AddCaseStructureJoin()
        {
            if (CaseStructureType != CaseStructureType.SnowflakeDimension)
            {
                return;
            }

            LeftJoinStructureTable();
        }

        /// <summary>
        /// Joins the structure table onto the data table; several steps may call this.
        /// </summary>
        private void LeftJoinStructureTable()
        {
            // In show-all mode the structure table is already the FROM source.
            if (_shouldShowAllElements)
            {
                return;
            }

            if (string.IsNullOrEmpty(_structureTableName) || string.IsNullOrEmpty(_structureColumnNameToGroupBy))
            {
                return;
            }

            // The join matches the structure's [ID] against the data table's group-by column.
            _dataSqlBuilder.LeftJoin(_structureTableName, "[ID]", _tableName, _structureColumnNameToGroupBy);
        }

        /// <summary>
        /// Passes every data column through and, when grouping, adds a row number chosen by the
        /// requested sort type.
        /// </summary>
        private void AddRowNumberColumn()
        {
            _rowNumberSqlBuilder.WithColumn("*", SqliteAggregationType.None);

            if (_structureColumnNameToGroupBy == null)
            {
                return;
            }

            switch (Query.SortParameter.SortType)
            {
                case SortType.ValueAsc:
                case SortType.ValueDesc:
                    AddRowNumberByValue();
                    break;
                case SortType.NameAsc:
                case SortType.NameDesc:
                    AddRowNumberByName();
                    break;
                case SortType.SortIdAsc:
                    AddRowNumberBySortId();
                    break;
            }
        }

        /// <summary>
        /// Numbers rows by the element display name in the requested direction.
        /// </summary>
        private void AddRowNumberByName()
        {
            SqliteSortType sqliteSortType = GetDbSortType(Query.SortParameter.SortType);

            _rowNumberSqlBuilder.WithWindowFunctionColumn(
                ElementDisplayNameAlias,
                RowNumberAlias, SqliteWindowFunction.RowNumber, ElementDisplayNameAlias,
                sqliteSortType);
        }

        /// <summary>
        /// Prefers the structure's own SortID ordering and falls back to element id order when
        /// there is no structure table.
        /// </summary>
        private void AddRowNumberBySortId()
        {
            if (_structureTableName != null)
            {
                LeftJoinStructureTable();

                // SortID is added to the data builder so the row-number builder can order by its
                // alias.
                _dataSqlBuilder.WithColumn(
                    Column(_structureTableName, "[SortID]"),
                    SqliteAggregationType.None,
                    alias: SortIdAlias);

                _rowNumberSqlBuilder.WithWindowFunctionColumn(
                    SortIdAlias,
                    RowNumberAlias, SqliteWindowFunction.RowNumber, SortIdAlias, SqliteSortType.Ascending);
            }
            else
            {
                AddRowNumberByElementId();
            }
        }

        /// <summary>
        /// Numbers rows by one requested value, falling back to element id order when the value id
        /// is missing or does not resolve to a group and value.
        /// </summary>
        private void AddRowNumberByValue()
        {
            // Without a resolvable sort value, the rows are numbered by element id instead.
            if (Query.SortParameter.ValueId == null)
            {
                AddRowNumberByElementId();
                return;
            }

            KpiValueGroup valueGroup = Query.Kpi.GetGroup(Query.SortParameter.ValueId.GroupId);
            KpiValue sortValue = valueGroup?.GetValue(Query.SortParameter.ValueId.ValueId);

            if (sortValue == null)
            {
                AddRowNumberByElementId();
                return;
            }

            SqliteSortType sqliteSortType = GetDbSortType(Query.SortParameter.SortType);

            (_, string sortValueAlias) = sortValue.GetMeasureColumnNameAndAlias(false);
            _rowNumberSqlBuilder.WithWindowFunctionColumn(
                sortValueAlias,
                RowNumberAlias, SqliteWindowFunction.RowNumber,
                sortValueAlias,
                sqliteSortType,
                NumberNullReplacementValue);
        }

        /// <summary>
        /// Ascending element id order, used as the fallback for sort-id and value sorts.
        /// </summary>
        private void AddRowNumberByElementId()
        {
            _rowNumberSqlBuilder.WithWindowFunctionColumn(
                StructureElementIdAlias,
                RowNumberAlias, SqliteWindowFunction.RowNumber, StructureElementIdAlias,
                SqliteSortType.Ascending);
        }

        /// <summary>
        /// Maps query sort types to SQL directions; any sort type not listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static SqliteSortType GetDbSortType(SortType sortType)
        {
            SqliteSortType sqliteSortType;

            switch (sortType)
            {
                case SortType.NameAsc:
                    sqliteSortType = SqliteSortType.Ascending;
                    break;
                case SortType.NameDesc:
                    sqliteSortType = SqliteSortType.Descending;
                    break;
                case SortType.ValueAsc:
                    sqliteSortType = SqliteSortType.Ascending;
                    break;
                case SortType.ValueDesc:
                    sqliteSortType = SqliteSortType.Descending;
                    break;
                case SortType.SortIdAsc:
                    sqliteSortType = SqliteSortType.Ascending;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sortType));
            }

            return sqliteSortType;
        }

        /// <summary>
        /// Orders the numbered rows by row number; without a group-by column no ORDER BY is added.
        /// </summary>
        private void AddRowNumberOrder()
        {
            if (_structureColumnNameToGroupBy == null)
                return;
            
            _rowNumberSqlBuilder.OrderBy(RowNumberAlias, SqliteSortType.Ascending);
        }

        /// <summary>
        /// Adds each row's previous and next row number, computed before the range filter so rows
        /// at a page edge still see their neighbours.
        /// </summary>
        private void AddPrevNextInfo()
        {
            _prevNextSqlBuilder.WithColumn("*", SqliteAggregationType.None);

            if (_structureColumnNameToGroupBy == null)
            {
                return;
            }

            // With row numbers 1, 2, 3, PrevRowNumber is -1, 1, 2 and NextRowNumber is 2, 3, -1,
            // the -1 marking no neighbour.
            _prevNextSqlBuilder.WithWindowFunctionColumn(
                PrevRowNumberAlias,
                PrevRowNumberAlias,
                SqliteWindowFunction.Lag,
                RowNumberAlias, 1, "-1");

            _prevNextSqlBuilder.WithWindowFunctionColumn(
                NextRowNumberAlias,
                NextRowNumberAlias,
                SqliteWindowFunction.Lead,
                RowNumberAlias, 1, "-1");
        }

        /// <summary>
        /// Applies the final selection in the outermost builder, after row numbers and neighbours
        /// are known.
        /// </summary>
        private void AddRangeWhere()
        {
            if (_structureColumnNameToGroupBy == null)
            {
                return;
            }

            // A single element id takes precedence and ignores the row-number range.
            if (!string.IsNullOrEmpty(Query.SingleElementId))
            {
                _filterSqlBuilder.WithWhere(
                    StructureElementIdAlias,
                    Query.SingleElementId,
                    SqliteComparisonOperator.Equal,
                    SqliteConditionalLogicalOperator.And);
            }
            else
            {
                // With LowerRowNumber 11 and UpperRowNumber 20 rows 11 to 20 are kept; without an
                // upper bound every row from 11 on is kept.
                _filterSqlBuilder.WithWhere(
                    RowNumberAlias,
                    (double)Query.LowerRowNumber,
                    SqliteComparisonOperator.GreaterThanOrEqual,
                    SqliteConditionalLogicalOperator.And);

                if (Query.UpperRowNumber.HasValue)
                {
                    _filterSqlBuilder.WithWhere(
                        RowNumberAlias,
                        (double)Query.UpperRowNumber.Value,
                        SqliteComparisonOperator.LowerThanOrEqual,
                        SqliteConditionalLogicalOperator.And);
                }
            }
        }

        /// <summary>
        /// Picks the display name source: a language-specific expression over the structure table,
        /// else the raw group-by column, else null so no name column is added.
        /// </summary>
        private string GetElementNameColumn()
        {
            if (!string.IsNullOrWhiteSpace(_structureTableName) && _structureToGroupBy != null)
            {
                return GetElementNameExpression(_structureTableName, Query.Language, _structureToGroupBy);
            }
            
            if (!string.IsNullOrEmpty(_structureColumnNameToGroupBy))
            {
                // Without a structure table the element id itself serves as the display name.
                return Column(_tableName, _structureColumnNameToGroupBy);
            }

            return null;
        }
    }
}
