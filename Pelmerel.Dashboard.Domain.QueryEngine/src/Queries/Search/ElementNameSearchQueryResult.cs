/*
 * Carries an element name search result as rows, each pairing a structure id with an element id
 * and name, with rows required at creation.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries.Search;

public class ElementNameSearchQueryResult : QueryResult
{
    public required IEnumerable<ElementNameSearchQueryResultRow> Rows { get; init; }
}

public class ElementNameSearchQueryResultRow
{
    public int StructureId { get; set; }
    public string ElementId { get; set; } = string.Empty;
    public string ElementName { get; set; } = string.Empty;
}
