/*
 * Tells whether a sort type orders by structure, meaning by sort id or by name, rather than by
 * value.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

namespace Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;

public static class SortTypeExtensions
{
    public static bool IsStructureSortType(this SortType sortType)
    {
        return sortType is SortType.BySortId or SortType.ByNameAscending or SortType.ByNameDescending;
    }
}
