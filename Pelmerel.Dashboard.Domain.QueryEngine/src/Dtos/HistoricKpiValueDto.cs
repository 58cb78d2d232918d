namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

/// <summary>
/// Defines the data transfer object for the historic KPI values.
/// </summary>
public class HistoricKpiValueDto
{
    /// <summary>
    /// Gets or sets the KPI value.
    /// </summary>
    /// <value>The KPI value.</value>
    public double? Value { get; set; }

    /// <summary>
    /// Gets or sets the sparkline deviation value.
    /// </summary>
    /// <value>The sparkline deviation value.</value>
    public double? SparklineDeviationValue { get; set; }

    /// <summary>
    /// Gets or sets the dynamic color value.
    /// </summary>
    /// <value>The dynamic color value.</value>
    public double DynamicColorValue { get; set; } = -2;

    /// <summary>
    /// Gets or sets the period for this KPI value.
    /// </summary>
    /// <value>The period for this KPI value.</value>
    public PeriodDto? Period { get; set; }
}
