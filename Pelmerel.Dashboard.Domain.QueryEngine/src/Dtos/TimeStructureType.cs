/*
 * Time granularities from year to day, with Other as zero.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

public enum TimeStructureType
{
    Other = 0,
    Year = 1,
    Quarter = 2,
    Month = 3,
    Week = 4,
    Day = 5,
}
