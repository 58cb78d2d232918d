using System.ComponentModel.DataAnnotations;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

/// <summary>
/// Defines the data transfer object for a period.
/// </summary>
public class PeriodDto
{
    /// <summary>
    /// Gets the unique ID of the period.
    /// </summary>
    /// <value>The unique ID of the period.</value>
    public required string Id { get; init; }

    /// <summary>
    /// Gets a human-readable string representation of the period value.
    /// </summary>
    /// <value>A human-readable string representation of the value.</value>
    public required string Value { get; init; }
}
