/*
 * Builds dashboard services over a SQLite model file, either for querying with optional shared
 * caching or for editing over a writeable connection. Both paths read the model first, turn any
 * reader failure into an init result with no service, and otherwise wire the base factory's
 * provider, search engine and query executor into a DashboardService. Query caches are kept per
 * cache id for the factory's lifetime and share one in-memory string store, which Dispose
 * releases. Any exception while building is logged and reported as InvalidModel.
 */
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders.Sqlite;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Data.SQLitePCL;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.Dashboard;

public sealed class DashboardServiceFactory : DashboardQueryServiceFactory, IDashboardServiceFactory
{
    #region Fields

    private readonly ILogger<DashboardServiceFactory> _logger;
    /// <summary>
    /// One store shared by every QueryCache this factory creates, so all cache ids live in the same
    /// MemoryCache and are dropped together on Dispose.
    /// </summary>
    private readonly DefaultMemoryCache _cache = new();
    /// <summary>
    /// Lets repeated calls with the same cache id reuse one QueryCache; the shown code never
    /// removes entries.
    /// </summary>
    private readonly Dictionary<string, QueryCache> _entries = new();

    #endregion

    #region Constructors

    public DashboardServiceFactory(ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        _logger = LoggerFactory.CreateLogger<DashboardServiceFactory>();
    }

    #endregion

    #region Methods

    /// <summary>
    /// With useCaching false, provider and search engine get a null cache and cacheId is not used.
    /// </summary>
    public async Task<(DashboardInitResult InitResult, IDashboardService? Service)> CreateServiceAsync(string path,
        bool useCaching, string cacheId)
    {
        try
        {
            var modelPreprocessor = new SqliteModelPreprocessor(path, LoggerFactory.CreateLogger<SqliteModelPreprocessor>());
            
            SqliteModelReaderAndWriter readerAndWriter = new(
                path, modelPreprocessor, LoggerFactory.CreateLogger<SqliteModelReaderAndWriter>());

            QueryCache? cache = null;
            if (useCaching)
            {
                // The cache is registered before the model is read, so a failed read still leaves
                // the new id in the dictionary; a null cacheId throws here and ends in the catch
                // as InvalidModel.
                if (!_entries.TryGetValue(cacheId, out var existingCache))
                {
                    cache = _entries[cacheId] = new QueryCache(cacheId, _cache, LoggerFactory);
                }
                else
                {
                    cache = existingCache;
                }
            }

            var (res, model) = await readerAndWriter.GetModelAsync();

            if (res != ModelReaderResult.Ok || model == null)
            {
                return (MapModelReaderResult(res), null);
            }

            var provider = CreateProvider(path, model, cache);
            var searchEngine = CreateSearchEngine(path, model, cache);
            var queryExecutor = CreateElementsQueryExecutor(path);

            var service =
                new global::Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.DashboardService(
                    readerAndWriter, model, provider, searchEngine, queryExecutor);
            return (DashboardInitResult.Ok, service);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while creating dashboard service.");
            return (DashboardInitResult.InvalidModel, null);
        }
    }
    
    /// <summary>
    /// Opens its own writeable connection and passes that same connection to the reader/writer and
    /// provider, so reads and edits share it; caching is off and search and element queries go to
    /// the no-op classes below.
    /// </summary>
    public async Task<(DashboardInitResult InitResult, IDashboardEditingService? Service)> CreateServiceForEditingAsync(string path)
    {
        try
        {
            var connection = new SQLiteConnection(path, isWriteable: true);
            var modelPreprocessor = new SqliteModelPreprocessor(path, LoggerFactory.CreateLogger<SqliteModelPreprocessor>());
            SqliteModelReaderAndWriter readerAndWriter = new(
                connection, modelPreprocessor, LoggerFactory.CreateLogger<SqliteModelReaderAndWriter>());

            var (res, model) = await readerAndWriter.GetModelAsync();

            if (res != ModelReaderResult.Ok || model == null)
            {
                return (MapModelReaderResult(res), null);
            }

            var provider = CreateProvider(connection, model, null);
            var searchEngine = new DummySearchEngine();
            var queryExecutor = new DummyCachingQueryExecutor<ElementsQuery, ElementsQueryResult>();

            var service =
                new global::Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.DashboardService(
                    readerAndWriter, model, provider, searchEngine, queryExecutor);
            return (DashboardInitResult.Ok, service);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while creating dashboard service.");
            return (DashboardInitResult.InvalidModel, null);
        }
    }

    /// <summary>
    /// Example: IncompatibleModelVersion becomes IncompatibleModel; any value without its own arm
    /// becomes InvalidModel, the same code used for exceptions.
    /// </summary>
    private static DashboardInitResult MapModelReaderResult(ModelReaderResult result)
    {
        return result switch
        {
            ModelReaderResult.Ok => DashboardInitResult.Ok,
            ModelReaderResult.IncompatibleModelVersion => DashboardInitResult.IncompatibleModel,
            ModelReaderResult.UnknownStructureElements => DashboardInitResult.InvalidStructureElements,
            _ => DashboardInitResult.InvalidModel
        };
    }

    #endregion

    #region IDisposable

    /// <summary>
    /// After this, any get or set on the shared store throws ObjectDisposedException.
    /// </summary>
    public void Dispose()
    {
        _cache.Dispose();
    }

    #endregion

    #region Internal Classes

    /// <summary>
    /// No-op search for editing services: searches complete without a result, suggestions are an
    /// empty list and clearing does nothing.
    /// </summary>
    private class DummySearchEngine : Pelmerel.Dashboard.Domain.QueryEngine.QueryService.ISearchEngine
    {
        public void Dispose()
        {
        }

        public Task<SearchResultDto> SearchAsync(SearchParametersDto searchParameters, CancellationToken cancellationToken)
        {
            return Task.FromResult<SearchResultDto>(null!);
        }

        public Task<IReadOnlyList<string>> GetSearchSuggestionsAsync(SearchParametersDto searchParameters,
            CancellationToken cancellationToken)
        {
            return Task.FromResult<IReadOnlyList<string>>(Array.Empty<string>());
        }

        public Task ClearCacheAsync()
        {
            return Task.CompletedTask;
        }

        public bool IsCachingEnabled { get; set; }
    }

    /// <summary>
    /// No-op executor for editing services: each query completes with a null result, and IsEnabled
    /// is stored without effect.
    /// </summary>
    private class DummyCachingQueryExecutor<TQuery, TResult> : ICachingQueryExecutor<TQuery, TResult>
        where TQuery : Query 
        where TResult : QueryResult
    {
        public Task<TResult> ExecuteAsync(TQuery query, CancellationToken cancellationToken = default)
        {
            return Task.FromResult<TResult>(null!);
        }

        public void Dispose()
        {
        }

        public bool IsEnabled { get; set; }
        public Task ClearCacheAsync()
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// ICache over a MemoryCache that holds strings; disposal sets the inner cache to null, which
    /// is how both methods detect it.
    /// </summary>
    private sealed class DefaultMemoryCache : ICache, IDisposable
    {
        private MemoryCache? _cache = new(new MemoryCacheOptions());

        /// <summary>
        /// Sliding window: an entry neither read nor written for this long is evicted, so with
        /// three hours an entry read every hour stays. Read at each set, so a change affects only
        /// entries set afterwards.
        /// </summary>
        public TimeSpan Expiration { get; set; } = TimeSpan.FromHours(3);

        public Task<string?> GetStringAsync(string key)
        {
            if (_cache == null)
            {
                throw new ObjectDisposedException(nameof(DefaultMemoryCache));
            }

            // A stored value that is not a string reads back as null, the same as a miss.
            var val = _cache.TryGetValue(key, out var v) ? v as string : null;
            return Task.FromResult(val);
        }

        public Task SetStringAsync(string key, string value)
        {
            if (_cache == null)
            {
                throw new ObjectDisposedException(nameof(DefaultMemoryCache));
            }

            var options = new MemoryCacheEntryOptions() { SlidingExpiration = Expiration };
            _cache.Set(key, value, options);
            return Task.CompletedTask;
        }

        #region IDisposable

        public void Dispose()
        {
            _cache?.Dispose();
            // Nulling the field makes repeated Dispose calls do nothing and turns later gets and
            // sets into ObjectDisposedException.
            _cache = null;
        }

        #endregion
    }

    #endregion
}
