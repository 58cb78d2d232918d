using System.Diagnostics.CodeAnalysis;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries
{
    /// <summary>
    /// Represents KpiQuery DTO
    /// </summary>
    public record KpiQueryDto : KpisQueryDto
    {
        /// <summary>
        /// Gets the unique Id of the KPI of interest. Serves as the root node.
        /// </summary>
        /// <value>
        /// The unique Id of the KPI.
        /// </value>
        public required int KpiId { get; init; }
    }
}
