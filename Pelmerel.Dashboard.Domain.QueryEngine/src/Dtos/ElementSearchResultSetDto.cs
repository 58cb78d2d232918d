/*
 * Groups the element hits found for one KPI, identified by id and name, in a read-only list.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

public record ElementSearchResultSetDto
{
    public required int KpiId { get; init; }
    
    public required string KpiName { get; init; }
    
    public required IReadOnlyList<ElementSearchResultDto> Elements { get; init; }
}
