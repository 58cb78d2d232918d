/*
 * Describes one search hit: a structure element together with the id, name id and display name of
 * the structure that holds it.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

public record ElementSearchResultDto
{
    public required int StructureId { get; init; }
    
    public required string StructureNameId { get; init; }

    public required string StructureDisplayName { get; init; }

    /// <summary>
    /// The hit Element
    /// </summary>
    public required StructureElementDto StructureElement { get; init; }
}
