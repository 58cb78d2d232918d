/*
 * Data holder for one result row, keyed by an element id.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries
{
    public class CurrentDataQueryResultRow
    {
        public string StructureElementId { get; set; }
        /// <summary>
        /// Values here may be null, unlike the double values in the other results.
        /// </summary>
        public Dictionary<string, double?> ValuesByColumnName { get; set; } = [];
        public Dictionary<string, int> KpiSwitchStatusByColumnName { get; set; } = [];
    }
}
