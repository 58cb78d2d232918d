/*
 * Wraps a query executor so its results pass through a result cache while caching is switched on.
 * ExecuteAsync reads IsEnabled on each call: when true, the cache receives the executor's
 * ExecuteAsync as its compute function and decides whether to run it; when false, the executor
 * runs directly and the cache is bypassed. Caching starts enabled and can be switched at any time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public sealed class QueryExecutorCache<TQuery, TResult>
    : ICachingQueryExecutor<TQuery, TResult>
    where TQuery : Query
    where TResult : QueryResult
{
    private readonly IQueryExecutor<TQuery, TResult> _executor;
    private readonly IQueryResultCache<TQuery, TResult> _cache;

    public QueryExecutorCache(
        IQueryExecutor<TQuery, TResult> executor,
        IQueryResultCache<TQuery, TResult> cache
    )
    {
        ArgumentNullException.ThrowIfNull(executor);
        ArgumentNullException.ThrowIfNull(cache);

        _executor = executor;
        _cache = cache;

        IsEnabled = true;
    }

    public bool IsEnabled { get; set; }

    public Task ClearCacheAsync() => _cache.ClearAsync();

    public Task<TResult> ExecuteAsync(TQuery query, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);
        if (IsEnabled)
        {
            return _cache.GetOrComputeResultAsync(query, _executor.ExecuteAsync, cancellationToken);
        }
        else
        {
            return _executor.ExecuteAsync(query, cancellationToken);
        }
    }

    /// <summary>
    /// Only the executor is disposed here; the cache is not.
    /// </summary>
    public void Dispose()
    {
        _executor.Dispose();
    }
}
