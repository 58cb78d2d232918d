/*
 * Query executor that adds a settable IsEnabled flag and an asynchronous ClearCacheAsync.
 */
using System;
using System.Threading.Tasks;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public interface ICachingQueryExecutor<in TQuery, TResult> : IQueryExecutor<TQuery, TResult>, IDisposable
    where TQuery : Query
    where TResult : QueryResult
{
    bool IsEnabled { get; set; }

    Task ClearCacheAsync();
}
