using System.ComponentModel.DataAnnotations;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

/// <summary>
/// Defines the data transfer object for a key figure.
/// </summary>
public class KpiDto
{
    /// <summary>
    /// Gets or sets the dashboard id associated with this KPI.
    /// </summary>
    /// <value>The dashboard Id associated with this KPI.</value>
    public int DashboardId { get; set; }

    /// <summary>
    /// Gets or sets the KPI Id.
    /// </summary>
    /// <value>The KPI Id.</value>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the KPI name.
    /// </summary>
    /// <value>The KPI name.</value>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the factor.
    /// </summary>
    /// <value>The factor.</value>
    public int Factor { get; set; }

    /// <summary>
    /// Gets or sets the scale factor.
    /// </summary>
    /// <value>The scale factor.</value>
    public double ScaleFactor { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the sign should be inverted.
    /// </summary>
    /// <value>True if the sign should be inverted; otherwise, false.</value>
    public bool InvertSign { get; set; }

    /// <summary>
    /// Gets or sets the scale group Id.
    /// </summary>
    /// <value>The scale group Id.</value>
    public int ScaleGroupId { get; set; }

    /// <summary>
    /// Gets or sets the id of the default value group.
    /// </summary>
    /// <value>The ID of the default value group.</value>
    public int DefaultValueGroupId { get; set; }

    /// <summary>
    /// Gets or sets the time structure type.
    /// </summary>
    /// <value>The time structure type.</value>
    public TimeStructureType TimeStructureType { get; set; }

    /// <summary>
    /// Gets or sets the parent KPI ID.
    /// </summary>
    /// <value>The parent KPI ID.</value>
    public int? ParentKpiId { get; set; }

    /// <summary>
    /// Gets a list of value groups.
    /// </summary>
    /// <value>The groups.</value>
    public List<KpiValueGroupDto> ValueGroups { get; set; } = new();

    /// <summary>
    /// Gets a list of key figure structures.
    /// </summary>
    /// <value>The structures.</value>
    public List<StructureDto> Structures { get; set; } = new();

    /// <summary>
    /// Gets or sets the bi color thresholds.
    /// </summary>
    /// <value>The bi color thresholds.</value>
    public BiColorThresholdsDto BiColorThresholds { get; set; } = BiColorThresholdsDto.Zero;
}
