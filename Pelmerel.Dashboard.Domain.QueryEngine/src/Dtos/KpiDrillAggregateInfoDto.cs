namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

/// <summary>
/// Defines the data transfer object for the aggregated values of a KPI value within a drill result.
/// </summary>
public class KpiDrillAggregateInfoDto
{
    /// <summary>
    /// Gets or sets the average value.
    /// </summary>
    /// <value>The average value.</value>
    public double AverageValue { get; set; }

    /// <summary>
    /// Gets or sets the minimum value.
    /// </summary>
    /// <value>The minimum value.</value>
    public double MinValue { get; set; }

    /// <summary>
    /// Gets or sets the maximum value.
    /// </summary>
    /// <value>The maximum value.</value>
    public double MaxValue { get; set; }
}
