/*
 * Immutable threshold plus a low/high range, compared by value: Equals checks all three doubles
 * and GetHashCode combines the same three, so equal instances hash alike and can key dictionaries.
 * Zero is one shared instance with all three values 0.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public class BiColorThresholds : IEquatable<BiColorThresholds>
{
    public static readonly BiColorThresholds Zero = new(0, 0, 0);
    public double Threshold { get; }
    public double RangeLow { get; }
    public double RangeHigh { get; }

    public BiColorThresholds(
        double threshold,
        double rangeLow,
        double rangeHigh)
    {
        Threshold = threshold;
        RangeLow = rangeLow;
        RangeHigh = rangeHigh;
    }

    public bool Equals(BiColorThresholds? other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Exact double comparison, so a NaN field makes two separate instances unequal.
        return Threshold == other.Threshold && RangeLow == other.RangeLow &&
               RangeHigh == other.RangeHigh;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as BiColorThresholds);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Threshold, RangeLow, RangeHigh);
    }
}
