namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

/// <summary>
/// Defines the data transfer object for a KPI dashboard.
/// </summary>
public class KpiDashboardDto
{
    /// <summary>
    /// Gets or sets the unique identifier of the KPI dashboard.
    /// </summary>
    /// <value>The dashboard id.</value>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the name of the KPI dashboard.
    /// </summary>
    /// <value>The name of the KPI dashboard.</value>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the default number presentation mode.
    /// </summary>
    /// <value>The default number presentation mode.</value>
    public NumberPresentationMode DefaultNumberPresentationMode { get; set; }

    /// <summary>
    /// Gets or sets the default global scale mode.
    /// </summary>
    /// <value>The default global scale mode.</value>
    public ScaleMode DefaultGlobalScaleMode { get; set; }
}
