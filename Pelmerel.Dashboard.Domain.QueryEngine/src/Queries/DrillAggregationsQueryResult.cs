/*
 * Query result that carries a total count and one double value per column name.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries
{
    public class DrillAggregationsQueryResult : QueryResult
    {
        public int TotalCount { get; set; }
        public IDictionary<string, double> ValuesByColumnName { get; set; } = new Dictionary<string, double>();
    }
}
