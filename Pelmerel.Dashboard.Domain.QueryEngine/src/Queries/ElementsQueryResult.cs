/*
 * Query result listing elements as id and display name pairs; both strings default to empty rather
 * than null.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public class ElementsQueryResult : QueryResult
{
    public IList<ElementsQueryResultRow> Elements { get; init; } = [];
}

public class ElementsQueryResultRow
{
    public string Id { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
}
