using System.Collections.Generic;
using System.Globalization;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries
{
    /// <summary>
    /// Represents ElementsQuery DTO
    /// </summary>
    public record ElementsQueryDto
    {
        /// <summary>
        /// Gets the dashboard identifier.
        /// </summary>
        public required int DashboardId { get; init; }

        /// <summary>
        /// Gets the language.
        /// </summary>
        public CultureInfo Language { get; init; }

        /// <summary>
        /// Gets the element queries.
        /// </summary>
        public IReadOnlyList<ElementQueryDto> ElementQueries { get; init; } = [];
    }
}
