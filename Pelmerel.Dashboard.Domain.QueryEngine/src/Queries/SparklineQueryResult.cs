/*
 * Holds a sparkline query's output: one row per structure element id, each carrying a list of
 * historic KPI values, where every value is paired with a period and may be null.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using System.Collections.Generic;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public class SparklineQueryHistoricKpiValue
{
    public double? Value { get; set; }
    public Period Period { get; set; }
}

public class SparklineQueryResultRow
{
    public string StructureElementId { get; set; }
    public List<SparklineQueryHistoricKpiValue> HistoricKpiValues { get; set; } = new();
}

public class SparklineQueryResult : QueryResult
{
    /// <summary>
    /// Rows starts as an empty list, so a result with no data has zero rows rather than null.
    /// </summary>
    public IList<SparklineQueryResultRow> Rows { get; set; } = new List<SparklineQueryResultRow>();
}
