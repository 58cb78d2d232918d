using System.Globalization;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Logging;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Extensions;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql.QueryBuildInfos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite
{
    /// <summary>
    /// Turns one query into one SQL statement. Subclasses build the statement in ConvertInternal;
    /// this base checks the query first and offers the parts the converters share.
    /// </summary>
    public abstract class QueryToSqlConverter<TQuery> where TQuery : Query
    {
        protected QueryToSqlConverter(TQuery query, ISqlScalarExecutor sqlScalarExecutor, ILogger logger)
        {
            ArgumentNullException.ThrowIfNull(query);
            ArgumentNullException.ThrowIfNull(sqlScalarExecutor);
            ArgumentNullException.ThrowIfNull(logger);

            Query = query;
            SqlScalarExecutor = sqlScalarExecutor;
            Logger = logger;
        }

        public TQuery Query { get; }

        /// <summary>
        /// Lets a converter look at the database (columns, single values) while it builds.
        /// </summary>
        protected ISqlScalarExecutor SqlScalarExecutor { get; }

        protected ILogger Logger { get; }

        /// <summary>
        /// The model's id of the total element, which structures with a total element use in the data.
        /// </summary>
        protected string StructureTotalElementId =>
            Query.Kpi.Dashboard.Model.GetAdditionalInfo(SqliteAdditionalModelInfo.StructureTotalElementId);

        /// <summary>
        /// The SQL for the query, or null when the query is not valid (logged) or asks for nothing.
        /// </summary>
        public string Convert()
        {
            if (!Query.IsValid(out var validationError))
            {
                Logger.LogQueryValidationError(typeof(TQuery).Name, validationError);
                return null;
            }

            return ConvertInternal();
        }

        protected abstract string ConvertInternal();

        /// <summary>
        /// The values for the ? placeholders of the converted SQL, in order. Values that come from
        /// users (search texts, element ids) go here rather than into the SQL text.
        /// </summary>
        public List<object> Parameters { get; } = [];

        /// <summary>
        /// Adds a value for one placeholder and returns the placeholder.
        /// </summary>
        protected string Parameter(object value)
        {
            Parameters.Add(value);
            return "?";
        }

        /// <summary>
        /// Adds the values and returns their placeholder list, e.g. "(?,?)"; "()" for none.
        /// </summary>
        protected string ParameterList(IEnumerable<object> values)
        {
            return "(" + string.Join(",", values.Select(Parameter)) + ")";
        }

        /// <summary>
        /// A builder selecting from the grouped and aggregated rows of a KPI query (see
        /// KpiQueryToSqlConverter), which the other converters build on; null when the query asks for nothing.
        /// </summary>
        protected SqliteSqlBuilder? SelectFromKpiQuery(KpiQuery kpiQuery)
        {
            var converter = new KpiQueryToSqlConverter(kpiQuery, SqlScalarExecutor, Logger);
            var sql = converter.Convert();
            Parameters.AddRange(converter.Parameters);
            return sql == null ? null : new SqliteSqlBuilder().FromTable($"({sql})");
        }

        /// <summary>
        /// Keeps the rows of the allowed elements of the grouping structure; all rows when null.
        /// </summary>
        protected void WhereStructureElementAllowed(SqliteSqlBuilder builder, IList<string>? allowedStructureElements)
        {
            if (allowedStructureElements != null)
            {
                builder.WithWhere(KpiQueryToSqlConverter.StructureElementIdAlias, ParameterList(allowedStructureElements),
                    SqliteComparisonOperator.In, SqliteConditionalLogicalOperator.And, false);
            }
        }

        public const string PeriodAlias = "Period";
        public const string ValueAlias = "Value";

        /// <summary>
        /// The value in each of its history periods (GetPeriods), one row per period and, with a
        /// grouping structure, per element among the allowed ones: Period, [StructureElementId,] Value.
        /// Null when the value has no history periods.
        /// </summary>
        protected string? ConvertHistory(KpiValue value, IReadOnlyList<KpiQueryStructureFilter> structureFilters,
            int groupByStructureId, IList<string>? allowedStructureElements)
        {
            var isGrouped = value.ValueGroup.Kpi.GetStructure(groupByStructureId) != null;
            var alias = value.GetMeasureColumnNameAndAlias().MeasureColumnAlias;
            var parts = new List<string>();
            foreach (var period in value.GetPeriods())
            {
                var periodParameter = Parameter(period.Id);
                var builder = SelectFromKpiQuery(new KpiQuery
                {
                    Kpi = value.ValueGroup.Kpi,
                    ValueGroupIds = [value.ValueGroup.Id],
                    StructureFilters = structureFilters,
                    GroupByStructureId = groupByStructureId,
                    SelectedPeriodId = period.Id
                });
                if (builder == null)
                {
                    return null;
                }

                builder.WithColumn(periodParameter, alias: PeriodAlias);
                if (isGrouped)
                {
                    builder.WithColumn(KpiQueryToSqlConverter.StructureElementIdAlias);
                    WhereStructureElementAllowed(builder, allowedStructureElements);
                }

                parts.Add(builder.WithColumn(alias, alias: ValueAlias).Build());
            }

            return parts.Count == 0 ? null : string.Join(" UNION ALL ", parts);
        }

        /// <summary>
        /// "table.column", e.g. "[Fact].[Region]".
        /// </summary>
        protected static string Column(string table, string column)
        {
            return table + "." + column;
        }

        /// <summary>
        /// The plain values (those without an expression) of the given groups, keyed by their measure
        /// column name, so that a computed value's expression can name them. A column read by several
        /// values holds them all.
        /// </summary>
        protected Dictionary<string, HashSet<SqliteColumn>> GetReferenceableColumns(IEnumerable<KpiValueGroup> valueGroups)
        {
            var columns = new Dictionary<string, HashSet<SqliteColumn>>(StringComparer.OrdinalIgnoreCase);
            foreach (var value in valueGroups.SelectMany(g => g.Values))
            {
                if (value.GetAdditionalInfo(SqliteAdditionalModelInfo.Expression) != null ||
                    value.GetAdditionalInfo(SqliteAdditionalModelInfo.MeasureColumnName) == null)
                {
                    continue;
                }

                var (columnName, alias) = value.GetMeasureColumnNameAndAlias();
                var aggregationType = value.GetAdditionalInfo(SqliteAdditionalModelInfo.AggregationType, SqliteAggregationType.Sum);
                if (!columns.TryGetValue(columnName, out var set))
                {
                    set = [];
                    columns.Add(columnName, set);
                }

                set.Add(new SqliteColumn(columnName, aggregationType, null, alias, false));
            }

            return columns;
        }

        /// <summary>
        /// The KPI's structures with a total element that neither group the rows nor are filtered.
        /// </summary>
        protected IEnumerable<Structure> GetNonFilteringTotalStructures(IEnumerable<KpiQueryStructureFilter> structureFilters, int? groupByStructureId)
        {
            return Query.Kpi.Structures.Where(s =>
                s.Id != groupByStructureId &&
                s.GetAdditionalInfo<bool>(SqliteAdditionalModelInfo.StructureHasTotalElement) &&
                structureFilters.All(f => f.StructureId != s.Id));
        }

        /// <summary>
        /// Whether the rows of the structure's total element stand for the active filter: true when the
        /// structure has a total element and no filter picks one of its elements.
        /// </summary>
        protected bool HasStructureTotalElementsForActiveFilter(Structure structure, IEnumerable<KpiQueryStructureFilter> structureFilters)
        {
            return structure.GetAdditionalInfo<bool>(SqliteAdditionalModelInfo.StructureHasTotalElement) &&
                   structureFilters.All(f => f.StructureId != structure.Id);
        }

        /// <summary>
        /// The element name of a structure table: the name column of the language when the table has
        /// one, else [Name], else the element id, e.g. "COALESCE([Region].name_de, [Region].[Name],
        /// [Region].[ID])". The model reader flags each name column the table has.
        /// </summary>
        protected string GetElementNameExpression(string structureTableName, CultureInfo? language, Structure structure)
        {
            var columns = new List<string>();
            if (language != null && structure.GetAdditionalInfo<bool>(language.GetLocalizationColumn()))
            {
                columns.Add(Column(structureTableName, language.GetLocalizationColumn()));
            }

            if (structure.GetAdditionalInfo<bool>(CommonSqlParts.StructureNameColumnNameWithoutBrackets))
            {
                columns.Add(Column(structureTableName, CommonSqlParts.StructureNameColumnName));
            }

            columns.Add(Column(structureTableName, CommonSqlParts.StructureIdColumnName));

            return columns.Count == 1 ? columns[0] : $"COALESCE({string.Join(", ", columns)})";
        }
    }
}
