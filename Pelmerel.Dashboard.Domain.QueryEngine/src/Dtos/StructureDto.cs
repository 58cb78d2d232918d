using System.ComponentModel.DataAnnotations;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

/// <summary>
/// Defines the data transfer object for a key figure structure.
/// </summary>
public class StructureDto
{
    /// <summary>
    /// Gets or sets the dashboard ID with which the structure is associated.
    /// </summary>
    /// <value>The dashboard ID with which the structure is associated.</value>
    public int DashboardId { get; set; }

    /// <summary>
    /// Gets or sets the key figure ID with which the structure is associated.
    /// </summary>
    /// <value>The key figure ID with which the structure is associated.</value>
    public int KpiId { get; set; }

    /// <summary>
    /// Gets or sets the structure ID.
    /// </summary>
    /// <value>The structure ID.</value>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the structure name ID within the considered key figure.
    /// </summary>
    /// <value>The structure name ID within the considered key figure.</value>
    public string? NameId { get; set; }

    /// <summary>
    /// Gets or sets a human-readable name for the key figure structure.
    /// </summary>
    /// <value>A human-readable name for the structure </value>
    public string DisplayName { get; set; } = string.Empty;
}
