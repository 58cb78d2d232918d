/*
 * Key names for additional info that model entities carry, such as source and structure tables,
 * column names, expressions, aggregation and total-element settings. Each key's string equals its
 * constant's name, so changing a string changes which stored entry a lookup finds.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public static class SqliteAdditionalModelInfo
{
    public const string SourceTableName = "SourceTableName";
    public const string MeasureColumnName = "MeasureColumnName";
    public const string Expression = "Expression";
    public const string StructureColumnName = "StructureColumnName";
    /// <summary>
    /// TableAndNameStructureEqualityComparer reads this key, and treats two structures with the
    /// same name and the same value here as equal.
    /// </summary>
    public const string StructureTableName = "StructureTableName";
    public const string StructureHasTotalElement = "StructureHasTotalElement";
    public const string StructureTotalElementId = "StructureTotalElementId";
    public const string StructureCaseStructureType = "StructureCaseStructureType";
    public const string HistorySourceTableName = "HistorySourceTableName";
    public const string TimeStructureSourceTableName = "TimeStructureSourceTableName";
    public const string TimeStructureColumnName = "TimeStructureColumnName";
    public const string StatusStructureTableName = "StatusStructureTableName";
    public const string ReplaceNullByZero = "ReplaceNullByZero";
    public const string CaseStructureExpression = "CaseStructureExpression";
    public const string AggregationType = "AggregationType";
    public const string KpiSwitchExpression = "KpiSwitchExpression";
    public const string ShowAllStructureElements = "ShowAllStructureElements";
    public const string ModelDefaultLocale = "ModelDefaultLocale";

    /// <summary>
    /// The alias keys are nested apart from the info keys, and each alias string ends in "Alias".
    /// For example, MeasureColumn here and MeasureColumnName above are different strings.
    /// </summary>
    public static class ColumnAlias
    {
        public const string MeasureColumn = "MeasureColumnAlias";
        public const string HistoricMeasureColumn = "HistoricMeasureColumnAlias";
        public const string SwitchExpression = "SwitchExpressionAlias";
        public const string AverageAggregationColumn = "AverageAggregationColumnAlias";
        public const string MinimumAggregationColumn = "MinimumAggregationColumnAlias";
        public const string MaximumAggregationColumn = "MaximumAggregationColumnAlias";
    }
}
