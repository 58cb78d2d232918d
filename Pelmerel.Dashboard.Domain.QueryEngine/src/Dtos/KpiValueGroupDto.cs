using System.ComponentModel.DataAnnotations;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

/// <summary>
/// Defines the data transfer object for a group of (one specific) KPI values.
/// </summary>
public class KpiValueGroupDto
{
    /// <summary>
    /// Gets or sets the id of the dashboard containing the group.
    /// </summary>
    /// <value>The id of the dashboard containing the group.</value>
    public int DashboardId { get; set; }

    /// <summary>
    /// Gets or sets the id of the KPI containing the group.
    /// </summary>
    /// <value>The id of the KPI containing the group.</value>
    public int KpiId { get; set; }

    /// <summary>
    /// Gets or sets the id of the group.
    /// </summary>
    /// <value>The id of the group.</value>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the period of the group.
    /// </summary>
    /// <value>The period of the group.</value>
    public PeriodDto? Period { get; set; }

    /// <summary>
    /// Gets or sets the list of values in this group.
    /// </summary>
    /// <value>The values in the group.</value>
    public List<KpiValueDto> Values { get; set; } = new();
}
