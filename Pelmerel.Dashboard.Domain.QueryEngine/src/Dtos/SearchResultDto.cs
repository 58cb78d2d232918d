/*
 * Holds a dashboard id and the element hit sets found for it, grouped by KPI.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

public record SearchResultDto
{
    public required int DashboardId { get; init; }

    public required IReadOnlyList<ElementSearchResultSetDto> ElementSets { get; init; }
}
