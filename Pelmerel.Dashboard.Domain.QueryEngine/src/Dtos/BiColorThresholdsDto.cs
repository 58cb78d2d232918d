using System.ComponentModel.DataAnnotations;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

/// <summary>
/// Defines the data transfer object for bi-color range thresholds.
/// </summary>
/// <param name="threshold">The threshold value.</param>
/// <param name="rangeLow">The low value of the range.</param>
/// <param name="rangeHigh">The high value of the range.</param>
public class BiColorThresholdsDto(
    double threshold,
    double rangeLow,
    double rangeHigh
)
{
    /// <summary>
    /// Gets an instance with default (0,0,0) values.
    /// </summary>
    /// <value>An instance with default (0,0,0) values.</value>
    public static readonly BiColorThresholdsDto Zero = new(0, 0, 0);

    /// <summary>
    /// Gets a value indicating whether bi-color range is active.
    /// </summary>
    /// <value><c>true</c> if bi-color range is active; otherwise, <c>false</c>.</value>
    public bool IsBiColorRangeActive => RangeLow != 0 && RangeHigh != 0;

    /// <summary>
    /// Gets the threshold value.
    /// </summary>
    /// <value>The threshold value.</value>
    public double Threshold { get; } = threshold;

    /// <summary>
    /// Gets the low value of the range.
    /// </summary>
    /// <value>The low value of the range.</value>
    public double RangeLow { get; } = rangeLow;

    /// <summary>
    /// Gets the high value of the range.
    /// </summary>
    /// <value>The high value of the range.</value>
    public double RangeHigh { get; } = rangeHigh;
}
