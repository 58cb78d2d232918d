/*
 * Describes how a KPI query orders its results: a sort type plus, for value sorts, the value id
 * that decides the order. Instances come only from the three factories, which decide per sort type
 * whether a value id is needed, and nothing can change afterwards, so equality compares sort type
 * and value id by value.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public class KpiQuerySortParameter : IEquatable<KpiQuerySortParameter>
{
    /// <summary>
    /// Returned to every caller of CreateForSortBySortId; sharing one instance works because
    /// neither property has a setter.
    /// </summary>
    private static readonly KpiQuerySortParameter SortBySortId = new(SortType.BySortId, null);

    private KpiQuerySortParameter(SortType sortType, KpiQueryValueId? valueId)
    {
        SortType = sortType;
        ValueId = valueId;
    }

    public KpiQuerySortParameter(KpiQuerySortParameter parameter)
    {
        SortType = parameter.SortType;
        // The value id is copied into a new instance rather than shared; a null id stays null.
        ValueId = parameter.ValueId is null ? null : new KpiQueryValueId(parameter.ValueId);
    }

    public SortType SortType { get; }

    public KpiQueryValueId? ValueId { get; }

    public static KpiQuerySortParameter CreateForSortBySortId()
    {
        return SortBySortId;
    }

    public static KpiQuerySortParameter CreateForSortByName(SortType sortType)
    {
        if (sortType != SortType.ByName && sortType != SortType.ByExtern)
        {
            throw new ArgumentException("SortType is not for sort by name.", nameof(sortType));
        }

        return new KpiQuerySortParameter(sortType, null);
    }

    public static KpiQuerySortParameter CreateForSortByValue(SortType sortType, KpiQueryValueId valueId)
    {
        // Only BySize and ByAzsu carry a value id; name sorts and sort-by-id always leave it null.
        if (sortType is not (SortType.BySize or SortType.ByAzsu))
        {
            throw new ArgumentException("SortType is not for sort by value.", nameof(sortType));
        }

        ArgumentNullException.ThrowIfNull(valueId);

        return new KpiQuerySortParameter(sortType, valueId);
    }

    public bool Equals(KpiQuerySortParameter? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // ValueId goes through object.Equals, so two null ids match and non-null ids compare by
        // group and value id.
        return SortType == other.SortType &&
               Equals(ValueId, other.ValueId);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        return Equals(obj as KpiQuerySortParameter);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        return HashCode.Combine(SortType, ValueId);
    }

    public static bool operator ==(KpiQuerySortParameter? left, KpiQuerySortParameter? right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(KpiQuerySortParameter? left, KpiQuerySortParameter? right)
    {
        return !Equals(left, right);
    }
}
