/*
 * Names one element of one structure, compared by structure id and by element id, with element ids
 * matched without regard to case.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public class KpiQueryStructureFilter
{
    public KpiQueryStructureFilter(int id, string elementId)
    {
        ArgumentNullException.ThrowIfNull(elementId);
        StructureId = id;
        StructureElementId = elementId;
    }

    public KpiQueryStructureFilter(KpiQueryStructureFilter filter)
    {
        StructureId = filter.StructureId;
        StructureElementId = filter.StructureElementId;
    }

    public int StructureId { get; }

    public string StructureElementId { get; }

    #region -= Equals etc. =-

    /// <summary>
    /// Ordinal, case-insensitive matching makes "A1" and "a1" of the same structure equal.
    /// </summary>
    protected bool Equals(KpiQueryStructureFilter other)
    {
        return StructureId == other.StructureId &&
               string.Equals(StructureElementId, other.StructureElementId, StringComparison.OrdinalIgnoreCase);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // The exact runtime type is required, so an instance of a derived class never equals a
        // base instance.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((KpiQueryStructureFilter)obj);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        var hashCode = StructureId * 397;
        // Uses the same case-insensitive comparer as Equals, so filters that are equal also get
        // equal hashes.
        hashCode ^= StringComparer.OrdinalIgnoreCase.GetHashCode(StructureElementId);

        return hashCode;
    }

    public static bool operator ==(KpiQueryStructureFilter? left, KpiQueryStructureFilter? right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(KpiQueryStructureFilter? left, KpiQueryStructureFilter? right)
    {
        return !Equals(left, right);
    }

    #endregion
}
