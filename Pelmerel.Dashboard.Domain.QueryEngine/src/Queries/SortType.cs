namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public enum SortType
{
    /// <summary>
    /// Same numbers as the Dtos SortType, so a cast maps them.
    /// </summary>
    ByValueAscending = 0,
    ByValueDescending = 1,
    BySortId = 2,
    ByNameAscending = 3,
    ByNameDescending = 4,

    /// <summary>
    /// Other names of the same five, used by the converter and the sort parameter.
    /// </summary>
    ValueAsc = ByValueAscending,
    ValueDesc = ByValueDescending,
    SortIdAsc = BySortId,
    NameAsc = ByNameAscending,
    NameDesc = ByNameDescending,
    BySize = ByValueAscending,
    ByAzsu = ByValueDescending,
    ByName = ByNameAscending,
    ByExtern = ByNameDescending,
}
