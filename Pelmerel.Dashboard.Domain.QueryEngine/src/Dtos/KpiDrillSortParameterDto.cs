namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

/// <summary>
/// Defines the data transfer object for sorting a KPI drill.
/// </summary>
public class KpiDrillSortParameterDto
{
    /// <summary>
    /// The constructor is private, so instances come only from the two factories. As a result,
    /// ValueId is non-null exactly for value sorts and null for structure sorts.
    /// </summary>
    private KpiDrillSortParameterDto(SortType sortType, KpiValueIdDto? valueId)
    {
        SortType = sortType;
        ValueId = valueId;
    }

    /// <summary>
    /// Gets the type of the sort.
    /// </summary>
    /// <value>The type of the sort.</value>
    public SortType SortType { get; } = SortType.BySortId;

    /// <summary>
    /// Gets the value by whose column the drill result is sorted.
    /// Relevant only if <see cref="SortType" /> is one of
    /// <see cref="SortType.ByValueAscending" /> or <see cref="SortType.ByValueDescending" />.
    /// </summary>
    /// <value>KPI value id for the value by whose column the drill result is sorted; null if the drill result is not to be sorted by any value.</value>
    public KpiValueIdDto? ValueId { get; }

    /// <summary>
    /// Creates the instance of the sort parameter object for sorting by structure.
    /// </summary>
    /// <exception cref="System.ArgumentException">Thrown when <paramref name="sortType" /> is not one of supported types for structure-dependent sort.</exception>
    public static KpiDrillSortParameterDto CreateForSortByStructure(SortType sortType)
    {
        // Only the three structure sorts pass this check. Every other type, BySortId included,
        // throws.
        if (sortType is not (SortType.ByStructureAscending or SortType.ByStructureDescending or SortType.ByStructureSort))
        {
            throw new ArgumentException("SortType is not structure sort.", nameof(sortType));
        }

        return new KpiDrillSortParameterDto(
            sortType,
            null);
    }

    /// <summary>
    /// Creates the instance of the sort parameter object for sorting by value.
    /// </summary>
    /// <exception cref="System.ArgumentException">Thrown when <paramref name="sortType" /> is not one of supported types for value-dependent sort.</exception>
    public static KpiDrillSortParameterDto CreateForSortByValue(SortType sortType, KpiValueIdDto valueId)
    {
        // The sort type is validated before the id. A wrong type combined with a null id therefore
        // reports the type error.
        if (sortType is not (SortType.ByValueAscending or SortType.ByValueDescending))
        {
            throw new ArgumentException("SortType is not value sort.", nameof(sortType));
        }

        // A value sort needs the column of a specific value to sort by.
        ArgumentNullException.ThrowIfNull(valueId);
        return new KpiDrillSortParameterDto(
            sortType,
            valueId);
    }
}
