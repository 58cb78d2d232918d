/*
 * Holds one structure element as an identifier plus display name; record equality compares both
 * values.
 */
using System.Diagnostics.CodeAnalysis;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos
{
    /// <summary>
    /// Represents structure element DTO
    /// </summary>
    public record StructureElementDto
    {
        /// <summary>
        /// Required: an object initializer that omits it does not compile.
        /// </summary>
        public required string Id { get; init; }

        public required string DisplayName { get; init; }
    }
}
