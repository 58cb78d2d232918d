/*
 * Source-generated warning log methods for query result cache read and write failures, each taking
 * the exception. With SkipEnabledCheck set, the generated method does not test IsEnabled for
 * Warning before calling the logger.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Pelmerel.Dashboard.Domain.QueryEngine.Logging;

internal static partial class QueryResultCacheLoggerExtensions
{
    [LoggerMessage(LogLevel.Warning, "Cannot save result in cache", SkipEnabledCheck = true)]
    internal static partial void LogCannotSaveCacheResult(this ILogger logger, Exception exception);

    [LoggerMessage(LogLevel.Warning, "Cannot get result from cache", SkipEnabledCheck = true)]
    internal static partial void LogCannotGetCachedResult(this ILogger logger, Exception exception);
}
