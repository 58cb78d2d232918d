/*
 * Aggregation kinds a query can apply, with None as zero.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

public enum AggregationType
{
    None = 0,
    Sum = 1,
    Count = 2,
    Minimum = 3,
    Maximum = 4,
    Average = 5,
    CountDistinct = 6,
}
