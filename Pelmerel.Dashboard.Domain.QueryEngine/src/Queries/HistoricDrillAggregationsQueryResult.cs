/*
 * Query result holding one double value per column name, with no count.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries
{
    public class HistoricDrillAggregationsQueryResult : QueryResult
    {
        public IDictionary<string, double> ValuesByColumnName { get; set; } = new Dictionary<string, double>();
    }
}
