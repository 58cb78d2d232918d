namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

/// <summary>
/// Defines the data transfer object for the KPI value id.
/// </summary>
/// <param name="groupId">The id of the KPI value group.</param>
/// <param name="valueId">The id of the KPI value.</param>
public class KpiValueIdDto(
    int groupId,
    int valueId
) : IEquatable<KpiValueIdDto>
{
    /// <summary>
    /// Gets an instance of <see cref="KpiValueIdDto"/> whith <see cref="GroupId"/> and <see cref="ValueId"/> set to 0.
    /// Always reports equality with "empty" instabces.
    /// </summary>
    /// <value>Empty instance for the ID.</value>
    public static KpiValueIdDto Empty { get; } = new(0, 0);

    /// <summary>
    /// Gets the id of the KPI value group.
    /// </summary>
    /// <value>The id group.</value>
    public int GroupId { get; } = groupId;

    /// <summary>
    /// Gets the id of this KPI value.
    /// </summary>
    /// <value>The id of this value.</value>
    public int ValueId { get; } = valueId;

    /// <summary>
    /// Determines whether the <see cref="KpiValueIdDto" /> is equal to a specified instance of <see cref="KpiValueIdDto"/>.
    /// </summary>
    /// <param name="other">The instance to compare to this instance.</param>
    /// <returns><c>true</c> if the instances are equal, <c>false</c> otherwise.</returns>
    public bool Equals(KpiValueIdDto? other)
    {
        // The == operator is not overloaded for this class, so this is a plain reference check and
        // does not recurse into Equals.
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Equality compares both ids, so any (0, 0) instance equals Empty. It also lets instances
        // serve as dictionary keys, as in the drill result's aggregate maps.
        return GroupId == other.GroupId && ValueId == other.ValueId;
    }

    /// <summary>
    /// Determines whether the <see cref="KpiValueIdDto" /> is equal to a specified object.
    /// </summary>
    /// <param name="obj">The object to compare to this instance.</param>
    /// <returns><c>true</c> if the instances are equal, <c>false</c> otherwise.</returns>
    public override bool Equals(object? obj)
    {
        // Any object that is not a KpiValueIdDto becomes null and compares unequal.
        return Equals(obj as KpiValueIdDto);
    }

    /// <summary>
    /// Gets a hash code for this instance.
    /// </summary>
    /// <returns>The hash value for this instance.</returns>
    public override int GetHashCode()
    {
        // The hash must combine exactly the fields that Equals compares. Changing one without the
        // other breaks dictionary and set lookups.
        return HashCode.Combine(GroupId, ValueId);
    }
}
