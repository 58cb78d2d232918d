namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

/// <summary>
/// Represents the result of an element query.
/// </summary>
public class ElementQueryResultDto
{
    /// <summary>
    /// Gets the unique identifier of the structure to which <see cref="Element" /> belongs.
    /// </summary>
    /// <value>The unique identifier of the structure.</value>
    public required string StructureNameId { get; init; }

    /// <summary>
    /// Gets the structure element that was returned by the element query.
    /// </summary>
    /// <value>The fetched structure element.</value>
    public required StructureElementDto Element { get; init; }
}
