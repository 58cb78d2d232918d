/*
 * Declares partial logging methods for query execution, with their bodies supplied from the
 * LoggerMessage attributes. Information entries cover the SQL being run, its row count and
 * completion. Error entries cover SQL conversion failures, execution failures with the query type
 * and SQL, and failed connection setup.
 */
namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Logging;

using Microsoft.Extensions.Logging;

internal static partial class QueryExecutorLoggerExtensions
{
    [LoggerMessage(Level = LogLevel.Information, Message = "Executing SQL statement: {sql}")]
    internal static partial void LogQueryExecution(this ILogger logger, string sql);

    [LoggerMessage(Level = LogLevel.Information, Message = "Execution Completed: Result contains {rowCount} Row(s).")]
    internal static partial void LogQueryResultRows(this ILogger logger, int rowCount);

    [LoggerMessage(Level = LogLevel.Error, Message = "Cannot execute query because it cannot be converted to SQL.")]
    internal static partial void LogQueryConversionError(this ILogger logger);

    /// <summary>
    /// The exception parameter is attached to the log entry instead of being formatted into the
    /// message text.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Could not execute {queryType} ({sql}).")]
    internal static partial void LogQueryExecutionError(this ILogger logger, Exception exception, string queryType, string sql);

    [LoggerMessage(Level = LogLevel.Error, Message = "Could not initialize connection.")]
    internal static partial void LogConnectionInitFailed(this ILogger logger, Exception exception);

    [LoggerMessage(Level = LogLevel.Information, Message = "Execution Completed.")]
    internal static partial void LogQueryExecutionCompleted(this ILogger logger);

}
