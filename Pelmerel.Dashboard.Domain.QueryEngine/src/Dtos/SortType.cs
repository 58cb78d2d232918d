namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

public enum SortType
{
    ByValueAscending = 0,
    ByValueDescending = 1,
    /// <summary>
    /// Values 2 to 4 are the ones IsStructureSortType accepts.
    /// </summary>
    BySortId = 2,
    ByNameAscending = 3,
    ByNameDescending = 4,

    /// <summary>
    /// Other names of the structure sorts 2 to 4.
    /// </summary>
    ByStructureSort = BySortId,
    ByStructureAscending = ByNameAscending,
    ByStructureDescending = ByNameDescending,
}
