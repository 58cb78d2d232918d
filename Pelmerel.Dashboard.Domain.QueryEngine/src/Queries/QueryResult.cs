/*
 * Empty base type for query results; the caching types constrain TResult to it.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public class QueryResult { }
