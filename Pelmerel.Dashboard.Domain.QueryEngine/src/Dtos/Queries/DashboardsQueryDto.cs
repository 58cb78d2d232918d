using System.Globalization;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries
{
    /// <summary>
    /// Represents DashboardsQuery DTO
    /// </summary>
    public record DashboardsQueryDto
    {
        /// <summary>
        /// Gets or sets Language
        /// </summary>
        public CultureInfo Language { get; init; }
    }
}
