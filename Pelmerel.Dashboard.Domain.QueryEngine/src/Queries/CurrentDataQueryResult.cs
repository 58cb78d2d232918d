/*
 * Holds the rows of a current-data query, starting empty.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public class CurrentDataQueryResult : QueryResult
{
    public IList<CurrentDataQueryResultRow> Rows { get; set; } = new List<CurrentDataQueryResultRow>();
}
