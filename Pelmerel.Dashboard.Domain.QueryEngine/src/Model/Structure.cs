using System.ComponentModel.DataAnnotations;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

/// <summary>
/// Represents a structure of a KPI.
/// </summary>
public class Structure : EntityBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Structure"/> class.
    /// </summary>
    /// <param name="id">The identifier of the structure.</param>
    /// <param name="kpi">The KPI to which the structure belongs.</param>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="kpi"/> is null.</exception>
    public Structure(int id, Kpi kpi)
        : base(id)
    {
        // Kpi is get-only and checked here, so every Structure has a non-null owning KPI for its
        // lifetime. Only IsVisible can change later, and it starts as false.
        ArgumentNullException.ThrowIfNull(kpi);
        Kpi = kpi;
    }

    /// <summary>
    /// Gets the KPI to which the structure belongs.
    /// </summary>
    /// <value>The KPI to which the structure belongs.</value>
    public Kpi Kpi { get; }

    /// <summary>
    /// Gets or sets a value indicating whether the structure is visible.
    /// </summary>
    /// <value>True if the structure is visible; otherwise, false.</value>
    public bool IsVisible { get; set; }
}
