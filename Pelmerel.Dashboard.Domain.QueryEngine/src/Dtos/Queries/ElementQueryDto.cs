using System.Diagnostics.CodeAnalysis;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries
{
    /// <summary>
    /// Represents element query DTO
    /// </summary>
    public record ElementQueryDto

    {
        /// <summary>
        /// Gets the structure name identifier.
        /// </summary>
        public required string StructureNameId { get; init; }

        /// <summary>
        /// Gets the element identifier.
        /// </summary>
        public required string ElementId { get; init; }
    }
}
