/*
 * Identifies a KPI value by its group id and its id within that group, as an immutable pair
 * compared by value.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public class KpiQueryValueId : IEquatable<KpiQueryValueId>
{
    public KpiQueryValueId(int groupId, int valueId)
    {
        GroupId = groupId;
        ValueId = valueId;
    }

    public KpiQueryValueId(KpiQueryValueId id)
    {
        // Throws ArgumentNullException before either id is read.
        ArgumentNullException.ThrowIfNull(id);
        GroupId = id.GroupId;
        ValueId = id.ValueId;
    }

    public int GroupId { get; }

    public int ValueId { get; }

    #region -= Equals etc. =-

    public bool Equals(KpiQueryValueId? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return GroupId == other.GroupId && ValueId == other.ValueId;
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

        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((KpiQueryValueId)obj);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        unchecked
        {
            // Overflow wraps inside unchecked; for group 2 and value 5 the hash is 794 ^ 5 = 799.
            // Only the group is multiplied, so swapped ids usually hash differently.
            return (GroupId * 397) ^ ValueId;
        }
    }

    public static bool operator ==(KpiQueryValueId? left, KpiQueryValueId? right)
    {
        // Static object.Equals gives true for two nulls and false for one null; otherwise it calls
        // the Equals override.
        return Equals(left, right);
    }

    public static bool operator !=(KpiQueryValueId? left, KpiQueryValueId? right)
    {
        return !Equals(left, right);
    }

    #endregion
}
