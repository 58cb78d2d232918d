/*
 * Runs one query type asynchronously to its result type; TQuery is contravariant, so an executor
 * for a base query accepts derived queries.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public interface IQueryExecutor<in TQuery, TResult> : IDisposable
    where TQuery : Query
    where TResult : QueryResult
{
    Task<TResult> ExecuteAsync(TQuery query, CancellationToken cancellationToken = default);
}
