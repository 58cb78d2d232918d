/*
 * Runs read queries against a SQLite database on a chosen task scheduler and gives derived
 * executors helpers that turn statement results into .NET values. ExecuteAsync hands each query to
 * the abstract Execute on that scheduler, and implementations read data through ExecuteRows
 * (directly or via a QueryToSqlConverter), ExecuteScalarList or the scalar interface. Each of
 * these prepares a statement on the shared Db connection, binds parameters through Bind, steps the
 * rows and finalizes the statement. Row dictionaries are read back with Text, Number and
 * CopyNumbers. Errors other than cancellation are logged and become null or empty results, while
 * cancellation is checked per row and propagates.
 */
using System;
using System.Threading.Tasks;
using Pelmerel.Dashboard.Domain.QueryEngine;
using static Pelmerel.Dashboard.Domain.QueryEngine.Common.Tracing;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Extensions;
using Pelmerel.Data.SQLitePCL;
using SQLitePCL;
using Microsoft.Extensions.Logging;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite
{
    public abstract class QueryExecutor<TQuery, TResult> : IQueryExecutor<TQuery, TResult>, IDisposable, ISqlScalarExecutor where TQuery: Query where TResult: QueryResult
    {
        /// <summary>
        /// Every ExecuteAsync call is started through this factory, so all Execute calls run on the
        /// scheduler given to the constructor.
        /// </summary>
        private readonly TaskFactory _taskFactory;
        protected ILoggerFactory LoggerFactory { get; }
        /// <summary>
        /// One connection shared by every query helper here; Dispose closes it, whichever
        /// constructor supplied it.
        /// </summary>
        protected SQLiteConnection Db { get; }
        protected ILogger Logger { get; }
        
        /// <summary>
        /// Creates a new query executor using the given Sqlite database file.
        /// </summary>
        /// <param name="databasePath">path to the Sqlite database file to use for the connection. The file must exist.</param>
        /// <param name="taskScheduler">task scheduler to use for queries</param>
        /// <param name="loggerFactory">factory to create loggers from</param>
        protected QueryExecutor(string databasePath, 
            TaskScheduler taskScheduler,
            ILoggerFactory loggerFactory)
        {
            ArgumentException.ThrowIfNullOrEmpty(databasePath);
            ArgumentNullException.ThrowIfNull(loggerFactory);
            
            _taskFactory = new TaskFactory(taskScheduler);
            LoggerFactory = loggerFactory;
            Logger = loggerFactory.CreateLogger(GetType());

            try
            {
                // The database is opened read-only, so statements run through this connection can
                // only read.
                Db = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadOnly, true);
            }
            catch (Exception e)
            {
                // The failure is logged before being rethrown, so the caller still receives the
                // original exception.
                Logger.LogConnectionInitFailed(e);
                throw;
            }
        }

        /// <summary>
        /// Creates a new query executor using the given Sqlite connection.
        /// The SQLiteConnection needs not be used by other code.
        /// You are free to open the Sqlite connection in either WAL or R/O mode.
        /// </summary>
        /// <param name="connection">the Sqlite connection to use for the queries</param>
        /// <param name="taskScheduler">task scheduler to use for queries</param>
        /// <param name="loggerFactory">factory to create loggers from</param>
        protected QueryExecutor(SQLiteConnection connection, TaskScheduler taskScheduler, ILoggerFactory loggerFactory)
        {
            ArgumentNullException.ThrowIfNull(connection);
            ArgumentNullException.ThrowIfNull(loggerFactory);
            
            _taskFactory = new TaskFactory(taskScheduler);
            LoggerFactory = loggerFactory;
            Logger = loggerFactory.CreateLogger(GetType());
            
            // The executor takes ownership of this connection: Dispose will dispose it.
            Db = connection;
        }
        
        /// <summary>
        /// Implemented by each concrete executor; it runs on the scheduler's thread and receives
        /// the same token as ExecuteAsync.
        /// </summary>
        protected abstract TResult Execute(TQuery query, CancellationToken cancellationToken);
        
        public Task<TResult> ExecuteAsync(TQuery query, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(query);
            // A token that is already cancelled throws here, synchronously, instead of producing a
            // cancelled task.
            cancellationToken.ThrowIfCancellationRequested();
            
            // Passing the token to StartNew as well lets a cancellation that arrives before the
            // task starts cancel it without running Execute at all.
            return _taskFactory.StartNew(() => Execute(query, cancellationToken), cancellationToken);
        }

        bool ISqlScalarExecutor.DoesColumnExist(string tableName, string columnName)
        {
            return Db.DoesColumnExist(tableName, columnName);
        }

        object? ISqlScalarExecutor.ExecuteScalar(string sql, CancellationToken cancellationToken)
        {
            // The activity is null when nothing listens to the ActivitySource, hence the
            // null-conditional AddTag.
            using (var execActivity = ActivitySource.StartActivity($"{GetType().Name}.ExecuteScalar", System.Diagnostics.ActivityKind.Internal))
            {
                execActivity?.AddTag("db.query.text", sql);
                Logger.LogQueryExecution(sql);

                sqlite3_stmt? statement = null;

                try
                {
                    // The statement is not bound to any parameters, so the SQL must be complete as
                    // given.
                    statement = SQLite3.Prepare2(Db.Handle, sql);
                    var columns = SQLite3.ColumnCount(statement);

                    // A statement with no result columns, such as a non-query, yields null without
                    // being stepped.
                    if (columns < 1)
                    {
                        return null;
                    }

                    // The first row's value is returned from inside the switch, so at most one row
                    // is read; with no rows the loop ends and null is returned.
                    while(SQLite3.Step(statement) == SQLite3.Result.Row)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // we only need the first column and ignore the rest, because this function intends to execute scalar queries.
                        switch(SQLite3.ColumnType(statement, 0))
                        {
                            case SQLite3.ColType.Integer:
                                var integerValue = SQLite3.ColumnInt64(statement, 0);
                                // Integers that fit in 32 bits are boxed as int and larger ones
                                // stay long: 42 gives int 42, 3000000000 gives long 3000000000.
                                return integerValue >= int.MinValue && integerValue <= int.MaxValue ? (object)(int)integerValue : integerValue;
                            case SQLite3.ColType.Float:
                                return SQLite3.ColumnDouble(statement, 0);
                            case SQLite3.ColType.Null:
                                return null;
                            case SQLite3.ColType.Text:
                                return SQLite3.ColumnText(statement, 0);
                            default:
                                // A value of any other type, such as a blob, throws here; the
                                // catch below logs it and the method returns null.
                                throw new InvalidOperationException($"Unknown Sqlite column type {SQLite3.ColumnType(statement, 0)}");
                        }
                    }

                    Logger.LogQueryExecutionCompleted();

                    return null;
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    Logger.LogQueryExecutionError(e, "SQL", sql);

                    return null;
                }
                finally 
                {
                    // Finalize runs on every path, including early returns and exceptions, so no
                    // prepared statement is left open; statement stays null if Prepare2 itself
                    // threw.
                    if (statement != null)
                    {
                        SQLite3.Finalize(statement);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first column of every row as text; NULL values are skipped, so the list can
        /// be shorter than the number of rows.
        /// </summary>
        protected IList<string> ExecuteScalarList(string sql, CancellationToken cancellationToken, params object[] parameters)
        {
            using (var execActivity = ActivitySource.StartActivity($"{GetType().Name}.ExecuteScalarList", System.Diagnostics.ActivityKind.Internal))
            {
                execActivity?.AddTag("db.query.text", sql);
                Logger.LogQueryExecution(sql);

                sqlite3_stmt? statement = null;
                List<string> result = new();

                try
                {
                    statement = SQLite3.Prepare2(Db.Handle, sql);
                    // Binding happens before stepping; a bind failure throws into the catch below
                    // and gives an empty list.
                    Bind(statement, parameters);
                    var columns = SQLite3.ColumnCount(statement);

                    if (columns < 1)
                    {
                        return result;
                    }

                    while (SQLite3.Step(statement) == SQLite3.Result.Row)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // we only need the first column and ignore the rest, because this function intends to execute scalar queries.
                        switch (SQLite3.ColumnType(statement, 0))
                        {
                            case SQLite3.ColType.Integer:
                                // Numbers use the invariant culture, so 2.5 gives "2.5" whatever
                                // the thread's culture is.
                                result.Add(SQLite3.ColumnInt64(statement, 0).ToString(CultureInfo.InvariantCulture));
                                break;
                            case SQLite3.ColType.Float:
                                result.Add(SQLite3.ColumnDouble(statement, 0).ToString(CultureInfo.InvariantCulture));
                                break;
                            case SQLite3.ColType.Text:
                                result.Add(SQLite3.ColumnText(statement, 0));
                                break;
                            case SQLite3.ColType.Null:
                                break;
                            default:
                                throw new InvalidOperationException($"Unknown Sqlite column type {SQLite3.ColumnType(statement, 0)}");
                        }
                    }

                    Logger.LogQueryExecutionCompleted();

                    return result;
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    Logger.LogQueryExecutionError(e, "SQL", sql);

                    // On failure a new empty list is returned rather than the rows gathered so
                    // far, so partial results are never seen.
                    return new List<string>();
                }
                finally
                {
                    if (statement != null)
                    {
                        SQLite3.Finalize(statement);
                    }
                }
            }
        }

        /// <summary>
        /// Runs a statement with its ? parameters bound in order and returns each row as column name
        /// (as SQLite reports it, without brackets) to value: double for numbers, string for text,
        /// null for NULL. Errors are logged and give null.
        /// </summary>
        protected List<Dictionary<string, object?>>? ExecuteRows(string sql, IReadOnlyList<object> parameters, CancellationToken cancellationToken)
        {
            using (var execActivity = ActivitySource.StartActivity($"{GetType().Name}.ExecuteRows", System.Diagnostics.ActivityKind.Internal))
            {
                execActivity?.AddTag("db.query.text", sql);
                Logger.LogQueryExecution(sql);

                sqlite3_stmt? statement = null;
                var rows = new List<Dictionary<string, object?>>();

                try
                {
                    statement = SQLite3.Prepare2(Db.Handle, sql);
                    Bind(statement, parameters);
                    var columns = SQLite3.ColumnCount(statement);

                    while (SQLite3.Step(statement) == SQLite3.Result.Row)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // Keys compare case-insensitively, so Text(row, "NAME") finds a column
                        // reported as "name". If two result columns share a name, the later one
                        // overwrites the earlier.
                        var row = new Dictionary<string, object?>(columns, StringComparer.OrdinalIgnoreCase);
                        for (var i = 0; i < columns; i++)
                        {
                            row[SQLite3.ColumnName(statement, i)] = SQLite3.ColumnType(statement, i) switch
                            {
                                SQLite3.ColType.Integer or SQLite3.ColType.Float => SQLite3.ColumnDouble(statement, i),
                                SQLite3.ColType.Null => null,
                                _ => SQLite3.ColumnText(statement, i)
                            };
                        }

                        rows.Add(row);
                    }

                    Logger.LogQueryResultRows(rows.Count);

                    return rows;
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    Logger.LogQueryExecutionError(e, typeof(TQuery).Name, sql);

                    // Null on failure, as opposed to an empty list when the query matched no rows,
                    // lets callers tell the two cases apart.
                    return null;
                }
                finally
                {
                    if (statement != null)
                    {
                        SQLite3.Finalize(statement);
                    }
                }
            }
        }

        /// <summary>
        /// Converts the query and runs the SQL; null when it cannot be converted or run (both logged).
        /// </summary>
        protected List<Dictionary<string, object?>>? ExecuteRows(QueryToSqlConverter<TQuery> converter, CancellationToken cancellationToken)
        {
            var sql = converter.Convert();
            if (sql == null)
            {
                Logger.LogQueryConversionError();
                return null;
            }

            // Parameters is read only after Convert has run, and its values bind to the SQL's ?
            // placeholders in order.
            return ExecuteRows(sql, converter.Parameters, cancellationToken);
        }

        /// <summary>
        /// A row value as text: numbers in invariant culture (5 gives "5"), NULL or a missing column null.
        /// </summary>
        protected static string? Text(IReadOnlyDictionary<string, object?> row, string column)
        {
            // A missing column gives null from GetValueOrDefault, and a non-string, non-double
            // value also gives null through the as cast.
            return row.GetValueOrDefault(column) switch
            {
                double number => number.ToString(CultureInfo.InvariantCulture),
                var value => value as string
            };
        }

        /// <summary>
        /// A row value as number; NULL, text or a missing column give null.
        /// </summary>
        protected static double? Number(IReadOnlyDictionary<string, object?> row, string column)
        {
            // Only a boxed double unboxes here; a string such as "5" gives null rather than being
            // parsed.
            return row.GetValueOrDefault(column) as double?;
        }

        /// <summary>
        /// Copies the row's numbers by column name, all but exceptColumn's; NULL and text are left out.
        /// </summary>
        protected static void CopyNumbers(IReadOnlyDictionary<string, object?> row, IDictionary<string, double> valuesByColumnName,
            string? exceptColumn = null)
        {
            // Existing entries in valuesByColumnName with the same name are overwritten, and
            // entries for columns not in the row are kept.
            foreach (var (column, value) in row)
            {
                // The exceptColumn test is an ordinal, case-sensitive comparison, even when the
                // row dictionary itself ignores case.
                if (value is double number && column != exceptColumn)
                {
                    valuesByColumnName[column] = number;
                }
            }
        }

        /// <summary>
        /// Binds the values to the statement's ? parameters, the first value to the first parameter.
        /// </summary>
        private static void Bind(sqlite3_stmt statement, IReadOnlyList<object> parameters)
        {
            // SQLite numbers parameters from 1, hence i + 1: the first value binds to parameter 1.
            for (var i = 0; i < parameters.Count; i++)
            {
                var rc = parameters[i] switch
                {
                    null => raw.sqlite3_bind_null(statement, i + 1),
                    double number => raw.sqlite3_bind_double(statement, i + 1, number),
                    int number => raw.sqlite3_bind_int64(statement, i + 1, number),
                    var value => raw.sqlite3_bind_text(statement, i + 1, System.Convert.ToString(value, CultureInfo.InvariantCulture))
                };

                // A failing bind, such as more values than the statement has placeholders, throws
                // here; the calling helper logs it and returns its failure result.
                if (rc != raw.SQLITE_OK)
                {
                    throw new InvalidOperationException($"Cannot bind parameter {i + 1} ({rc}).");
                }
            }
        }

        public virtual void Dispose()
        {
            Dispose(true);
            // Callers that override Dispose(bool) keep this shape; SuppressFinalize stops a
            // finalizer in a derived class from running after explicit disposal.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The connection is disposed only on explicit disposal, not when called with false.
            if (disposing)
            {
                Db.Dispose();
            }
        }
    }
}
