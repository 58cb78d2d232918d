namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

/// <summary>
/// Represents the results of multiple element queries for a given dashboard.
/// </summary>
public class ElementQueryResultsDto
{
    /// <summary>
    /// Gets the identifier of the dashboard.
    /// </summary>
    /// <value>The dashboard id.</value>
    public required int DashboardId { get; init; }

    /// <summary>
    /// Gets the elements that were returned by the element queries.
    /// </summary>
    public IReadOnlyList<ElementQueryResultDto> Elements { get; init; } = Array.Empty<ElementQueryResultDto>();
}
