/*
 * Search operators with the same names and values as the DTO enum, with Contains as zero.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries.Search;

public enum SearchOperator
{
    Contains = 0,
    Match = 1,
}
