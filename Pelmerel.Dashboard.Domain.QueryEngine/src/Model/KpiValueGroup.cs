using System.ComponentModel.DataAnnotations;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

/// <summary>
/// Represents a key performance indicator (KPI) value group, which belongs to a KPI and consists of a collection of KPI values.
/// </summary>
public class KpiValueGroup : EntityBase
{
    /// <summary>
    /// The list stays private so that values can only be added through TryAddValue. That method
    /// keeps value ids unique within this group.
    /// </summary>
    private readonly List<KpiValue> _values = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="KpiValueGroup"/> class.
    /// </summary>
    /// <param name="id">The identifier of the KPI value group.</param>
    /// <param name="kpi">The KPI to which the KPI value group belongs.</param>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="kpi"/> is null.</exception>
    public KpiValueGroup(int id, Kpi kpi)
        : base(id)
    {
        ArgumentNullException.ThrowIfNull(kpi);
        Kpi = kpi;
    }

    /// <summary>
    /// Gets the KPI to which the KPI value group belongs.
    /// </summary>
    /// <value>The KPI to which the KPI value group belongs.</value>
    public Kpi Kpi { get; }

    /// <summary>
    /// Gets or sets the period of time for which the KPI value group is applicable.
    /// </summary>
    /// <value>The period of time for which the KPI value group is applicable.</value>
    public Period? Period { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the KPI value group is visible.
    /// </summary>
    /// <value>True if the KPI value group is visible; otherwise, false.</value>
    public bool IsVisible { get; set; }

    /// <summary>
    /// Gets a collection of KPI values that belong to the KPI value group.
    /// </summary>
    /// <value>A collection of KPI values that belong to the KPI value group.</value>
    public IEnumerable<KpiValue> Values => _values;

    /// <summary>
    /// Tries to add a KPI value to the KPI value group.
    /// </summary>
    /// <param name="id">The unique identifier of the KPI value.</param>
    /// <param name="value">When the method ends, the added KPI value or null.</param>
    /// <returns>True if the KPI value was added successfully; otherwise, false.</returns>
    public bool TryAddValue(int id, out KpiValue? value)
    {
        // The out value stays null when the method returns false, so callers must check the result
        // before using it.
        value = null;

        // A duplicate id leaves the group unchanged and reports false. The check is a linear scan
        // over the existing values.
        if (_values.Any(c => c.Id == id))
        {
            return false;
        }

        // The new value is constructed with this group passed as its owner.
        value = new KpiValue(id, this);

        _values.Add(value);

        return true;
    }

    /// <summary>
    /// Gets a KPI value with the specified unique identifier.
    /// </summary>
    /// <param name="id">The unique identifier of the KPI value.</param>
    /// <returns>A KPI value with the specified unique identifier.</returns>
    public KpiValue? GetValue(int id)
    {
        // Returns null when no value has the id. Because TryAddValue rejects duplicates, at most
        // one value can match.
        return Values.FirstOrDefault(g => g.Id == id);
    }
}
