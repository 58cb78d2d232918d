/*
 * Query result made of rows, plus two flags about row numbers beyond its lower and upper ends.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries
{
    public class KpiQueryResult : QueryResult
    {
        public bool HasMoreLowerRowNumbers { get; set; }
        public bool HasMoreUpperRowNumbers { get; set; }
        public IList<KpiQueryResultRow> Rows { get; set; } = new List<KpiQueryResultRow>();
    }

    public class KpiQueryResultRow
    {
        public string StructureElementId { get; set; } = string.Empty;
        public string ElementDisplayName { get; set; } = string.Empty;
        /// <summary>
        /// Unit has no default and may be null, unlike the two strings above.
        /// </summary>
        public string Unit { get; set; }
        public int RowNumber { get; set; }
        public int PreviousRowNumber { get; set; }
        public int NextRowNumber { get; set; }
        /// <summary>
        /// Both ids are nullable, so a row may carry neither of them.
        /// </summary>
        public int? CorrespondingDashboardId { get; set; }
        public int? CorrespondingKpiId { get; set; }
    }
}
