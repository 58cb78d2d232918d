/*
 * The two ways a search term can be applied, with Contains as the default.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;

public enum SearchOperator
{
    Contains = 0,
    Match = 1,
}
