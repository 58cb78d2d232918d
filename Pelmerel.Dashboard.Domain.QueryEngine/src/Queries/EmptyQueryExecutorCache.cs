/*
 * Wraps an executor behind the caching interface without caching anything: each query goes
 * straight to the wrapped executor, and clearing the cache completes at once without doing
 * anything.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public sealed class EmptyQueryExecutorCache<TQuery, TResult>
    : ICachingQueryExecutor<TQuery, TResult>
    where TQuery : Query
    where TResult : QueryResult
{
    private readonly IQueryExecutor<TQuery, TResult> _executor;

    public EmptyQueryExecutorCache(IQueryExecutor<TQuery, TResult> executor)
    {
        // A null executor fails at construction, not at the first query.
        ArgumentNullException.ThrowIfNull(executor);

        _executor = executor;
    }

    public async Task<TResult> ExecuteAsync(TQuery query, CancellationToken cancellationToken)
    {
        var result = await _executor.ExecuteAsync(query, cancellationToken);

        return result;
    }

    public bool IsEnabled { get; set; }

    public Task ClearCacheAsync()
    {
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        // Disposing this wrapper also disposes the executor it was given, so the caller must not
        // reuse that executor afterwards.
        _executor.Dispose();
    }
}
