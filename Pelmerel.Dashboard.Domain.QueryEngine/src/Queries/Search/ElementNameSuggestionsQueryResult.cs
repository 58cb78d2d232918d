/*
 * Carries element name suggestions as a list of rows that each hold only an element name, empty by
 * default.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries.Search;

public class ElementNameSuggestionsQueryResult : QueryResult
{
    public IReadOnlyList<ElementNameSuggestionsQueryResultRow> Rows { get; set; } = [];
}

public class ElementNameSuggestionsQueryResultRow
{
    public string ElementName { get; set; } = string.Empty;
}
