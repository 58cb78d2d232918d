/*
 * The non-generic base lets callers clear any result cache without knowing its types. The generic
 * form takes a compute delegate that receives the query and token and produces a TResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public interface IQueryResultCache
{
    Task ClearAsync();
}

public interface IQueryResultCache<TQuery, TResult> : IQueryResultCache
    where TQuery : Query
    where TResult : QueryResult
{
    Task<TResult> GetOrComputeResultAsync(TQuery query, Func<TQuery, CancellationToken, Task<TResult>> compute, CancellationToken cancellationToken = default);
}
