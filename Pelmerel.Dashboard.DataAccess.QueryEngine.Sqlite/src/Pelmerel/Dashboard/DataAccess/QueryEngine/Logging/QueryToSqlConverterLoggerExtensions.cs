/*
 * Declares error log methods for turning queries into SQL: an invalid query with its name and
 * validation error, and a missing time structure column.
 */
namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Logging;

using Microsoft.Extensions.Logging;

internal static partial class QueryToSqlConverterLoggerExtensions
{
    [LoggerMessage(Level = LogLevel.Error, Message = "Cannot convert invalid {queryName} to SQL statement ({validationError}).")]
    internal static partial void LogQueryValidationError(this ILogger logger, string queryName, string validationError);

    [LoggerMessage(Level = LogLevel.Error, Message = "No time structure column provided")]
    internal static partial void LogMissingTimeStructureColumn(this ILogger logger);
}
