/*
 * Hands out one typed result cache per pair of query type and result type, and keeps their strings
 * in one ICache. Every key joins the run prefix, the caller's prefix and the type with hyphens.
 * Clear only swaps the run prefix for a new GUID, so later reads and writes use fresh keys, while
 * earlier entries stay in the store but can no longer be reached through this instance.
 */
using System.Collections.Concurrent;

using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public sealed class QueryCache
{
    private readonly ConcurrentDictionary<CacheKey, IQueryResultCache> _caches = [];
    private readonly ICache _cache;
    private readonly ILoggerFactory _loggerFactory;

    private string _prefix;

    /// <summary>
    /// With no store supplied, entries live in a private in-process dictionary under a random
    /// prefix.
    /// </summary>
    public QueryCache(ILoggerFactory loggerFactory)
        : this(Guid.NewGuid().ToString(), new MemoryCache(), loggerFactory)
    {
    }

    public QueryCache(string prefix, ICache cache, ILoggerFactory loggerFactory)
    {
        ArgumentException.ThrowIfNullOrEmpty(prefix);
        ArgumentNullException.ThrowIfNull(cache);
        ArgumentNullException.ThrowIfNull(loggerFactory);

        _prefix = prefix;
        _cache = cache;
        _loggerFactory = loggerFactory;
    }

    public void Clear()
    {
        _prefix = Guid.NewGuid().ToString();
    }

    public IQueryResultCache GetOrCreateCache(Type queryType, Type resultType)
    {
        // Under contention ConcurrentDictionary may run CreateCache more than once for one key,
        // but only one result is stored and returned to all callers.
        return _caches.GetOrAdd(new CacheKey(queryType, resultType), CreateCache);
    }

    private IQueryResultCache CreateCache(CacheKey key)
    {
        var cacheType = typeof(QueryResultCache<,>).MakeGenericType(key.QueryType, key.ResultType);
        var logger = _loggerFactory.CreateLogger(cacheType);
        // QueryResultCache<,> is closed over the requested types and receives this QueryCache and
        // a logger; if the result is not an IQueryResultCache, InvalidOperationException follows.
        var instance = Activator.CreateInstance(cacheType, this, logger) as IQueryResultCache;
        return instance ?? throw new InvalidOperationException("Cannot create query cache");
    }

    internal Task SetStringAsync(string prefix, string type, string value)
    {
        return _cache.SetStringAsync($"{_prefix}-{prefix}-{type}", value);
    }

    internal Task<string?> GetStringAsync(string prefix, string type)
    {
        return _cache.GetStringAsync($"{_prefix}-{prefix}-{type}");
    }

    private readonly record struct CacheKey(Type QueryType, Type ResultType);

    private sealed class MemoryCache : ICache
    {
        private readonly ConcurrentDictionary<string, string?> _cache = [];

        public Task<string?> GetStringAsync(string key)
        {
            // A missing key yields null; entries are never removed.
            return Task.FromResult(_cache.GetValueOrDefault(key));
        }

        public Task SetStringAsync(string key, string? value)
        {
            _cache[key] = value;
            return Task.CompletedTask;
        }
    }
}
