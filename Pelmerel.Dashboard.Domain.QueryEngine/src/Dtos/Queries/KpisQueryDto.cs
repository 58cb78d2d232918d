using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries
{
    /// <summary>
    /// Represents KpisQuery DTO
    /// </summary>
    public record KpisQueryDto
    {
        /// <summary>
        /// Gets the language.
        /// </summary>
        public CultureInfo Language { get; init; }

        /// <summary>
        /// Gets the dashboard identifier.
        /// </summary>
        public required int DashboardId { get; init; }

        /// <summary>
        /// Gets the label filters.
        /// </summary>
        public IReadOnlyList<KpiDrillStructureFilterDto> Filters { get; init; } = [];
    }
}
