/*
 * Declares a factory that builds a dashboard query service from an analysis model, a path and a
 * query cache.
 */
namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;

using Pelmerel.Dashboard.Domain.QueryEngine.QueryService;

public interface IDashboardQueryServiceFactory
{
    IDashboardQueryService CreateService(Domain.QueryEngine.QueryService.Model.AnalysisModel model, string path, Domain.QueryEngine.QueryService.Queries.QueryCache caches);

}
