using System.ComponentModel.DataAnnotations;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

/// <summary>
/// Defines the data transfer object for a KPI drill result.
/// </summary>
public class KpiDrillRowDto
{
    /// <summary>
    /// Gets or sets the structure element.
    /// </summary>
    /// <value>The structure element.</value>
    public required StructureElementDto StructureElement { get; set; }

    /// <summary>
    /// Gets or sets the KPI values.
    /// </summary>
    public List<KpiValueDto> KpiValues { get; set; } = new();

    /// <summary>
    /// Gets or sets the unit.
    /// </summary>
    /// <value>The unit.</value>
    public string? Unit { get; set; }

    /// <summary>
    /// Gets or sets the row number for the element in the result set. Row numbers are exactly as they are computed by the MDX query.
    /// </summary>
    /// <value>The row number.</value>
    public int RowNumber { get; set; }
}
