using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries.Search;
using Pelmerel.Data.SQLitePCL;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders.Sqlite;

/// <summary>
/// Puts together the query service of one model file: the data providers, the search engine and the
/// elements executor, each over SQLite executors, wrapped in the query cache's result cache when a
/// cache is given, else passed straight through.
/// </summary>
public class DashboardQueryServiceFactory : IDashboardQueryServiceFactory
{
    public DashboardQueryServiceFactory(ILoggerFactory loggerFactory)
    {
        ArgumentNullException.ThrowIfNull(loggerFactory);

        LoggerFactory = loggerFactory;
    }

    protected ILoggerFactory LoggerFactory { get; }

    public IDashboardQueryService CreateService(AnalysisModel model, string path, QueryCache caches)
    {
        return new DashboardQueryService(model, CreateProvider(path, model, caches), CreateSearchEngine(path, model, caches),
            CreateElementsQueryExecutor(path));
    }

    /// <summary>
    /// Each executor opens the database file read-only on its own connection.
    /// </summary>
    public IDataProvider CreateProvider(string path, AnalysisModel model, QueryCache? cache)
    {
        return CreateProvider(model, cache,
            new KpiQueryExecutor(path, TaskScheduler.Default, LoggerFactory),
            new CurrentDataQueryExecutor(path, TaskScheduler.Default, LoggerFactory),
            new SparklineQueryExecutor(path, TaskScheduler.Default, LoggerFactory),
            new DynamicColorQueryExecutor(path, TaskScheduler.Default, LoggerFactory),
            new StatusStructureQueryExecutor(path, TaskScheduler.Default, LoggerFactory),
            new DrillAggregationsQueryExecutor(path, TaskScheduler.Default, LoggerFactory),
            new HistoricDrillAggregationsQueryExecutor(path, TaskScheduler.Default, LoggerFactory));
    }

    /// <summary>
    /// All executors share the given connection (and close it when disposed).
    /// </summary>
    public IDataProvider CreateProvider(SQLiteConnection connection, AnalysisModel model, QueryCache? cache)
    {
        return CreateProvider(model, cache,
            new KpiQueryExecutor(connection, TaskScheduler.Default, LoggerFactory),
            new CurrentDataQueryExecutor(connection, TaskScheduler.Default, LoggerFactory),
            new SparklineQueryExecutor(connection, TaskScheduler.Default, LoggerFactory),
            new DynamicColorQueryExecutor(connection, TaskScheduler.Default, LoggerFactory),
            new StatusStructureQueryExecutor(connection, TaskScheduler.Default, LoggerFactory),
            new DrillAggregationsQueryExecutor(connection, TaskScheduler.Default, LoggerFactory),
            new HistoricDrillAggregationsQueryExecutor(connection, TaskScheduler.Default, LoggerFactory));
    }

    public ISearchEngine CreateSearchEngine(string path, AnalysisModel model, QueryCache? cache)
    {
        return new SearchEngine(model,
            Wrap(new ElementNameSearchQueryExecutor(path, TaskScheduler.Default, LoggerFactory), cache),
            Wrap(new ElementNameSuggestionsQueryExecutor(path, TaskScheduler.Default, LoggerFactory), cache));
    }

    public ICachingQueryExecutor<ElementsQuery, ElementsQueryResult> CreateElementsQueryExecutor(string path)
    {
        return Wrap(new ElementsQueryExecutor(path, TaskScheduler.Default, LoggerFactory), null);
    }

    /// <summary>
    /// The order matters, as the providers fill the same DTOs one after another: the KPI provider
    /// makes the drill rows, the current data provider sets the values that the sparklines start
    /// with, and the colours need the sparklines' history.
    /// </summary>
    private IDataProvider CreateProvider(AnalysisModel model, QueryCache? cache,
        KpiQueryExecutor kpiExecutor,
        CurrentDataQueryExecutor currentDataExecutor,
        SparklineQueryExecutor sparklineExecutor,
        DynamicColorQueryExecutor dynamicColorExecutor,
        StatusStructureQueryExecutor statusStructureExecutor,
        DrillAggregationsQueryExecutor drillAggregationsExecutor,
        HistoricDrillAggregationsQueryExecutor historicDrillAggregationsExecutor)
    {
        return new CompositeDataProvider(
        [
            new KpiDataProvider(Wrap(kpiExecutor, cache), model),
            new CurrentDataProvider(Wrap(currentDataExecutor, cache), model),
            new SparklineDataProvider(Wrap(sparklineExecutor, cache), model),
            new DynamicColorDataProvider(Wrap(dynamicColorExecutor, cache), model),
            new StatusTextDataProvider(Wrap(statusStructureExecutor, cache), model),
            new DrillAggregationsProvider(Wrap(drillAggregationsExecutor, cache), model),
            new HistoricDrillAggregationsProvider(Wrap(historicDrillAggregationsExecutor, cache), model)
        ]);
    }

    private static ICachingQueryExecutor<TQuery, TResult> Wrap<TQuery, TResult>(IQueryExecutor<TQuery, TResult> executor, QueryCache? cache)
        where TQuery : Query
        where TResult : QueryResult
    {
        return cache == null
            ? new EmptyQueryExecutorCache<TQuery, TResult>(executor)
            : new QueryExecutorCache<TQuery, TResult>(executor,
                (IQueryResultCache<TQuery, TResult>)cache.GetOrCreateCache(typeof(TQuery), typeof(TResult)));
    }
}
