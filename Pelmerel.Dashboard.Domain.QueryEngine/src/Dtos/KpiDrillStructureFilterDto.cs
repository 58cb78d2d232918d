/*
 * Pairs an element id with a structure name id to filter a KPI drill.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

public record KpiDrillStructureFilterDto
{
    public required string ElementId { get; init; }
    
    public required string StructureNameId { get; init; }
}
