/*
 * Adds writes to the SQLite dashboard model reader: a KPI's name and factor, a value group's
 * selected period, and single KPI values in their source table. It also offers manual begin,
 * commit and rollback on the shared Connection. Each public async method runs its synchronous
 * counterpart on the thread pool via Task.Run and logs any exception. Only CommitTransactionAsync
 * rethrows; the others swallow the exception, so callers see success. Each update first reads the
 * row it targets and returns silently when it is missing, then runs its write inside
 * Connection.RunInTransaction.
 */
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Model;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Records;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Data.SQLitePCL;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Model;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.Dashboard;

public class SqliteModelReaderAndWriter : SqliteModelReader, IModelReaderAndWriter
{
    public SqliteModelReaderAndWriter(SQLiteConnection connection, IModelPreprocessor preprocessor,
        ILogger<SqliteModelReaderAndWriter> logger) : base(connection, preprocessor, logger)
    {
    }

    public SqliteModelReaderAndWriter(string databasePath, IModelPreprocessor preprocessor,
        ILogger<SqliteModelReaderAndWriter> logger) :
        base(databasePath, preprocessor, logger)
    {
    }

    public async Task BeginTransactionAsync()
    {
        await Task.Run(() =>
        {
            try
            {
                BeginTransaction();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Cannot begin transaction.");
            }
        });
    }

    /// <summary>
    /// Warns and skips when a transaction is already open, so a repeated BeginTransactionAsync does
    /// not start a second one.
    /// </summary>
    void BeginTransaction()
    {
        if (Connection.IsInTransaction)
        {
            Logger.LogWarning("A transaction has been started already.");
            return;
        }

        Connection.BeginTransaction();
    }

    public async Task CommitTransactionAsync()
    {
        await Task.Run(() =>
        {
            try
            {
                CommitTransaction();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Cannot commit transaction.");
                throw;
            }
        });
    }

    /// <summary>
    /// Like RollbackTransaction, this only warns and does nothing when no transaction is open.
    /// </summary>
    void CommitTransaction()
    {
        if (!Connection.IsInTransaction)
        {
            Logger.LogWarning("Cannot commit because no transaction is active.");
            return;
        }

        Connection.Commit();
    }

    public async Task RollbackTransactionAsync()
    {
        await Task.Run(() =>
        {
            try
            {
                RollbackTransaction();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Cannot rollback transaction.");
            }
        });
    }

    void RollbackTransaction()
    {
        if (!Connection.IsInTransaction)
        {
            Logger.LogWarning("Cannot rollback because no transaction is active.");
            return;
        }

        Connection.Rollback();
    }

    public async Task UpdateKpiAsync(Kpi kpi)
    {
        await Task.Run(() =>
        {
            try
            {
                UpdateKpi(kpi);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Cannot update KPI (DashboardId={kpi.Dashboard.Id} , KpiId={kpi.Id})");
            }
        });
    }

    void UpdateKpi(Kpi kpi)
    {
        // Only the first row for this dashboard and KPI id is used, and a missing row ends the
        // update without a write.
        var kpiRecord = Connection.Query<AppDefDashboardKpisRecord>("SELECT * FROM T_APPDEF_DashboardKpis WHERE [DashboardID]=? AND [KpiID]=?",
            kpi.Dashboard.Id, kpi.Id).FirstOrDefault();

        if (kpiRecord == null)
        {
            return;
        }

        kpiRecord.KpiName = kpi.Name;
        kpiRecord.Factor = kpi.Factor;

        Connection.RunInTransaction(() =>
        {
            // The keys come from the stored record, which equal the Kpi's ids because of the query
            // above.
            Connection.Execute("UPDATE T_APPDEF_DashboardKpis SET [KpiName]=?, [Factor]=? WHERE [DashboardID]=? AND [KpiID]=?",
                kpiRecord.KpiName,
                kpiRecord.Factor,
                kpiRecord.DashboardId,
                kpiRecord.KpiId);
        });
    }

    public async Task UpdateKpiValueGroupAsync(KpiValueGroup group)
    {
        await Task.Run(() =>
        {
            try
            {
                UpdateKpiValueGroup(group);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Cannot update KPI value group (DashboardId={group.Kpi.Dashboard.Id} , KpiId={group.Kpi.Id}, Id={group.Id})");
            }
        });
    }

    /// <summary>
    /// Finds the group's PeriodView name, then sets that view's CurrentValue to the period's Name.
    /// </summary>
    void UpdateKpiValueGroup(KpiValueGroup group)
    {
        var groupRecord = Connection.Query<AppDefDashboardKpiValueGroupsRecord>(
            "SELECT * FROM T_APPDEF_DashboardKpiValueGroups WHERE [DashboardID]=? AND [KpiID]=? AND [KpiValueGroupID]=?", group.Kpi.Dashboard.Id, group.Kpi.Id, group.Id).FirstOrDefault();

        if (groupRecord == null)
        {
            return;
        }

        var periodViewName = groupRecord.PeriodView;

        UpdatePeriod(periodViewName, group.Period);
    }

    void UpdatePeriod(string id, Period period)
    {
        // A missing PeriodView row leaves the table unchanged.
        var periodRecord = Connection.Query<PeriodViewRecord>("SELECT * FROM T_D_PeriodView WHERE [PeriodView]=?", id)
            .FirstOrDefault();

        if (periodRecord == null)
        {
            return;
        }

        Connection.RunInTransaction(() =>
        {
            Connection.Execute("UPDATE T_D_PeriodView SET [CurrentValue]=? WHERE [PeriodView]=?",
                period.Name, id);
        });
    }

    public async Task UpdateKpiValueAsync(int dashboardId, int kpiId, int groupId, int valueId, double newValue)
    {
        await Task.Run(() =>
        {
            try
            {
                UpdateKpiValue(dashboardId, kpiId, groupId, valueId, newValue);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Cannot update KPI value (DashboardId={dashboardId}, KpiId={kpiId}, GroupId={groupId}, ValueId={valueId}, Value={newValue})");
            }
        });
    }

    /// <summary>
    /// Finds the target cell in two steps: the KPI row gives the source table and the value row
    /// gives the column. No write happens when either is missing or empty, or when the value row
    /// has an Expression.
    /// </summary>
    void UpdateKpiValue(int dashboardId, int kpiId, int groupId, int valueId, double newValue)
    {
        var kpiRecord = Connection.Query<AppDefDashboardKpisRecord>(
            "SELECT * FROM T_APPDEF_DashboardKpis WHERE [DashboardID]=? AND [KpiID]=?", dashboardId, kpiId).FirstOrDefault();

        if (string.IsNullOrEmpty(kpiRecord?.SourceTable))
        {
            return;
        }

        var valueRecord = Connection.Query<AppDefDashboardKpiValuesRecord>("SELECT * FROM T_APPDEF_DashboardKpiValues WHERE [DashboardID]=? AND [KpiID]=? AND [KpiValueGroupID]=? AND [KpiValueID]=?",
        dashboardId, kpiId, groupId, valueId).FirstOrDefault();

        if (string.IsNullOrEmpty(valueRecord?.Column))
        {
            return;
        }

        if (!string.IsNullOrEmpty(valueRecord.Expression))
        {
            return;
        }

        // Table and column names cannot be bound as SQL parameters, so they are quoted and spliced
        // into the text; newValue stays a parameter.
        var table = QuoteIdentifier(kpiRecord.SourceTable);
        var column = QuoteIdentifier(valueRecord.Column);

        // The source table is handled as a single-row table: 0 rows leads to an insert and 1 row
        // to an update. More rows, or a failed count (-1), means nothing is written.
        var rowCount = GetRowCount(table);

        if (rowCount > 1 || rowCount < 0)
        {
            return;
        }

        string sql;

        if (rowCount == 0)
        {
            // For an empty table this creates a row with only this column set; e.g. table Sales
            // and column Q1 give INSERT INTO [Sales]([Q1]) VALUES(?).
            sql = $"INSERT INTO {table}({column}) VALUES(?)";
        }
        else
        {
            // There is no WHERE clause, since the count above leaves exactly one row.
            sql = $"UPDATE {table} SET {column}=?";
        }

        Connection.RunInTransaction(() =>
        {
            Connection.Execute(sql, newValue);
        });
    }

    /// <summary>
    /// Wraps the name in brackets and doubles each closing bracket, e.g. a]b becomes [a]]b].
    /// </summary>
    static string QuoteIdentifier(string name)
    {
        return "[" + name.Replace("]", "]]") + "]";
    }

    /// <summary>
    /// Returns the first integer result of COUNT(rowid). It returns -1 when the query fails or
    /// yields no integer, and logs such errors instead of throwing them.
    /// </summary>
    int GetRowCount(string table)
    {
        SQLitePCL.sqlite3_stmt stmt = null;

        try
        {
            stmt = SQLite3.Prepare2(Connection.Handle, "SELECT COUNT(rowid) FROM " + table);
            while (SQLite3.Step(stmt) == SQLite3.Result.Row)
            {
                if (SQLite3.ColumnType(stmt, 0) == SQLite3.ColType.Integer)
                {
                    return SQLite3.ColumnInt(stmt, 0);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Could not determine row count of table "+table+".");
        }
        finally
        {
            // Finalizes the prepared statement on every path, including the early return inside
            // the loop.
            if (stmt != null)
            {
                SQLite3.Finalize(stmt);
            }
        }

        return -1;
    }

    /// <summary>
    /// Explicit interface member that forwards to the base reader's GetPeriodAsync.
    /// </summary>
    Task<Period> IModelReaderAndWriter.GetPeriodAsync(int dashboardId, int kpiId, int groupId)
    {
        return base.GetPeriodAsync(dashboardId, kpiId, groupId);
    }
}
