/*
 * Query result made of a list of rows, each pairing an element id with non-nullable double values
 * by column name.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries
{
    public class DynamicColorQueryResult : QueryResult
    {
        public IList<DynamicColorQueryResultRow> Rows { get; set; } = new List<DynamicColorQueryResultRow>();
    }

    public class DynamicColorQueryResultRow
    {
        public string StructureElementId { get; set; }
        public Dictionary<string, double> ValuesByColumnName { get; set; } = [];
    }
}
