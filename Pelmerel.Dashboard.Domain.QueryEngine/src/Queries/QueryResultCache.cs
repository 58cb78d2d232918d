/*
 * Caches query results as JSON strings in a shared store and lets concurrent requests for an equal
 * query share one computation. GetOrComputeResultAsync goes through QueryGuard, which runs
 * ComputeResultAsync once per in-flight query; that method reads the cache, calls the compute
 * function on a miss and stores any non-null result. Entries sit under a generation prefix kept in
 * the store, and ClearAsync replaces that prefix so earlier entries are no longer found. Read and
 * write failures are logged, and the lookup then counts as a miss.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public sealed class QueryResultCache<TQuery, TResult>
    : IQueryResultCache<TQuery, TResult>
    where TQuery : Query
    where TResult : QueryResult
{
    private sealed class QueryGuard
    {
        private readonly ConcurrentDictionary<TQuery, Lazy<Task<TResult>>> _inflight = new();

        public Task<TResult> GetOrAddAsync<TState>(
            TQuery key,
            Func<TQuery, TState, CancellationToken, Task<TResult>> factory,
            TState state,
            CancellationToken cancellationToken = default
        )
        {
            ArgumentNullException.ThrowIfNull(factory);

            var lazy = new Lazy<Task<TResult>>(
                async () =>
                {
                    try
                    {
                        // The factory gets CancellationToken.None because the task is shared, so
                        // one caller's cancellation cannot stop work that other callers still
                        // await.
                        return await factory(key, state, CancellationToken.None);
                    }
                    finally
                    {
                        // Removing the entry once the task ends, whether it succeeds or throws,
                        // makes the next request start a fresh computation instead of reusing a
                        // finished or failed task.
                        _inflight.TryRemove(key, out var _);
                    }
                },
                LazyThreadSafetyMode.ExecutionAndPublication
            );

            // A caller that loses the GetOrAdd race discards its own Lazy and awaits the winner's
            // task, stopping only its own wait when its own token is cancelled.
            return _inflight.GetOrAdd(key, lazy).Value.WaitAsync(cancellationToken);
        }
    }

    /// <summary>
    /// CachePrefixKey together with _queryTypePrefix names the store entry that holds the current
    /// generation prefix for this query type.
    /// </summary>
    private const string CachePrefixKey = "prefix";
    private readonly QueryCache _cache;
    private readonly ILogger _logger;

    private readonly string _queryTypePrefix = typeof(TQuery).Name;

    /// <summary>
    /// Each query that is not equal to an earlier one gets a key of its own, so two unequal queries
    /// never share an entry, even when their hash codes are the same.
    /// </summary>
    private readonly ConcurrentDictionary<TQuery, string> _keys = new();

    public QueryResultCache(QueryCache cache, ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(cache);
        ArgumentNullException.ThrowIfNull(logger);

        _cache = cache;
        _logger = logger;
    }

    /// <summary>
    /// Emptying the key map and writing a new prefix makes every earlier entry for this query type
    /// unreachable; the old entries are not deleted from the store here.
    /// </summary>
    public async Task ClearAsync()
    {
        _keys.Clear();
        await _cache.SetStringAsync(CachePrefixKey, _queryTypePrefix, Guid.NewGuid().ToString());
    }

    /// <summary>
    /// Returns the stored prefix, creating and saving a new one when none exists yet.
    /// </summary>
    private async ValueTask<string> GetCachePrefixAsync()
    {
        var prefix = await _cache.GetStringAsync(CachePrefixKey, _queryTypePrefix);
        if (prefix == null)
        {
            prefix = Guid.NewGuid().ToString();
            await _cache.SetStringAsync(CachePrefixKey, _queryTypePrefix, prefix);
        }

        return prefix;
    }

    private readonly QueryGuard _guard = new();

    public Task<TResult> GetOrComputeResultAsync(
        TQuery query,
        Func<TQuery, CancellationToken, Task<TResult>> compute,
        CancellationToken cancellationToken = default
    )
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(compute);

        // works if the query is record or it implements IEquatable.
        return _guard.GetOrAddAsync(query, ComputeResultAsync, compute, cancellationToken);
    }

    private async Task<TResult> ComputeResultAsync(
        TQuery query,
        Func<TQuery, CancellationToken, Task<TResult>> compute,
        CancellationToken cancellationToken
    )
    {
        TResult? result;
        if ((result = await GetResultAsync(query)) != null)
        {
            _logger.LogDebug(@"Using query result from cache");
            return result;
        }

        // QueryGuard passes CancellationToken.None here, so the computation runs to completion
        // even if the requesting caller stops waiting.
        result = await compute(query, cancellationToken);

        _logger.LogDebug(@"Updating query result to cache");
        // A null result is still returned but not stored, so the same query is computed again on
        // the next request.
        if (result != null)
        {
            await SetResultAsync(query, result);
        }

        return result;
    }

    private async Task SetResultAsync(TQuery query, TResult result)
    {
        try
        {
            var prefix = await GetCachePrefixAsync();
            // With TQuery named SalesQuery, the key takes the form SalesQuery-<guid>, and the guid
            // stays the same for equal queries until ClearAsync empties the map.
            var key = $@"{_queryTypePrefix}-{_keys.GetOrAdd(query, _ => Guid.NewGuid().ToString())}";
            var value = JsonSerializer.Serialize(result);

            await _cache.SetStringAsync(prefix, key, value);
        }
        catch (Exception ex)
        {
            _logger.LogCannotSaveCacheResult(ex);
        }
    }

    private async Task<TResult?> GetResultAsync(TQuery query)
    {
        try
        {
            var prefix = await GetCachePrefixAsync();

            var key = $@"{_queryTypePrefix}-{_keys.GetOrAdd(query, _ => Guid.NewGuid().ToString())}";
            var value = await _cache.GetStringAsync(prefix, key);
            // A missing value yields null, which ComputeResultAsync treats as a cache miss.
            return value == null ? null : JsonSerializer.Deserialize<TResult>(value);
        }
        catch (Exception ex)
        {
            _logger.LogCannotGetCachedResult(ex);
        }

        return null;
    }
}
