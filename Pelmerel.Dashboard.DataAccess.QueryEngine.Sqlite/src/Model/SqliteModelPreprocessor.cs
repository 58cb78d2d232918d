/*
 * Runs a one-time pass over a SQLite model database. For each dashboard KPI's source table, it
 * sets every blank or NULL structure column to a single space. It then writes a marker row so
 * later runs skip the pass. Execute reads the marker from T_APP_Info and
 * ReplaceMissingStructureElementNamesByPlaceholder walks each KPI and its structure columns.
 * SetPreprocessingExecutedEntry writes the marker last. One connection, opened in the constructor,
 * is shared by all steps and released by Dispose.
 */
using System.Diagnostics;
using Pelmerel.Dashboard.Domain.QueryEngine.Common;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Data.SQLitePCL;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Model;

public class SqliteModelPreprocessor : IModelPreprocessor, IDisposable
{
    private readonly SQLiteConnection _connection;
    private readonly ILogger<SqliteModelPreprocessor> _logger;

    public SqliteModelPreprocessor(string databasePath, ILogger<SqliteModelPreprocessor> logger)
    {
        ArgumentException.ThrowIfNullOrEmpty(databasePath);
        ArgumentNullException.ThrowIfNull(logger);

        _connection = new SQLiteConnection(databasePath, true);
        _logger = logger;
    }

    public bool Execute()
    {
        using var activity = Tracing.ActivitySource.StartActivity("SqliteModelPreprocessor", ActivityKind.Internal);

        try
        {
            // The marker counts only when its Value equals "true" in any letter case. A missing
            // row, a null value or text such as "false" all run the pass.
            var preprocessExecuted = _connection.Query<Records.AppInfoRecord>("SELECT * FROM T_APP_Info WHERE [Key]=?", "PreprocessingExecuted").FirstOrDefault();
            if (preprocessExecuted is null || preprocessExecuted.Value?.ToUpperInvariant() != "TRUE")
            {
                ReplaceMissingStructureElementNamesByPlaceholder();
            }
        }
        catch (Exception ex)
        {
            // Any failure, in the lookup or in any UPDATE, is logged and reported as false rather
            // than thrown. Updates already made stay applied.
            _logger.LogError(ex, "Replacing missing structure element names by placeholder failed.");
            return false;
        }

        return true;
    }

    private void ReplaceMissingStructureElementNamesByPlaceholder()
    {
        using var activity = Tracing.ActivitySource.StartActivity("SqliteModelPreprocessor.ReplaceMissingStructureElementNamesByPlaceholder", ActivityKind.Internal);

        var kpiRecords = GetKpiTableInfo();
        foreach (var kpiTableInfo in kpiRecords)
        {
            var structureRecords = GetStructureRecords(kpiTableInfo);
            foreach (var structureRecord in structureRecords)
            {
                // Identifiers cannot be bound as parameters, so table and column names from the
                // model tables are quoted before being spliced into the SQL.
                var table = QuoteIdentifier(kpiTableInfo.SourceTable);
                var column = QuoteIdentifier(structureRecord.Column);
                // Example: NULL or '   ' becomes ' ', while 'A ' is left alone because trimming
                // gives 'A'.
                _connection.Execute(
                        $"UPDATE {table} " +
                        $"SET {column} = ' ' " +
                        $"WHERE {column} IS NULL " +
                        $"OR trim({column}, ' ') = ''");
            }
        }

        // Runs only after every column update has succeeded, so a failure part-way leaves the
        // marker unset and the next Execute repeats the pass. Repeating is harmless because ' '
        // trims to '' and is set to ' ' again.
        SetPreprocessingExecutedEntry();
    }

    private static string QuoteIdentifier(string identifier)
    {
        // Brackets are dropped as the other readers do, then embedded double quotes are doubled, so
        // [Fact] becomes "Fact" and a"b becomes "a""b".
        return "\"" + (identifier ?? string.Empty).Trim('[', ']').Replace("\"", "\"\"") + "\"";
    }

    private List<Records.AppDefDashboardKpisRecord> GetKpiTableInfo()
    {
        using var activity = Tracing.ActivitySource.StartActivity("SqliteModelPreprocessor.GetKpiTableInfo", ActivityKind.Internal);

        return _connection.Query<Records.AppDefDashboardKpisRecord>("SELECT DashboardID, KpiID, SourceTable FROM T_APPDEF_DashboardKpis");
    }

    private List<Records.AppDefDashboardKpiStructuresRecord> GetStructureRecords(Records.AppDefDashboardKpisRecord kpiRecord)
    {
        using var activity = Tracing.ActivitySource.StartActivity("SqliteModelPreprocessor.GetStructureRecords", ActivityKind.Internal);

        return _connection.Query<Records.AppDefDashboardKpiStructuresRecord>(
            "SELECT Column FROM T_APPDEF_DashboardKpiStructures WHERE [DashboardID]=? AND [KpiID]=?",
            kpiRecord.DashboardId, kpiRecord.KpiId);
    }

    private void SetPreprocessingExecutedEntry()
    {
        using var activity = Tracing.ActivitySource.StartActivity("SqliteModelPreprocessor.SetPreprocessingExecutedEntry", ActivityKind.Internal);

        // Stores lowercase "true", which the case-insensitive check in Execute accepts.
        _connection.Query<Records.AppInfoRecord>("INSERT INTO T_APP_Info ('Key', 'Value') VALUES (?, ?)", "PreprocessingExecuted", "true");
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the managed connection is released; with disposing false nothing is done.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _connection.Dispose();
        }
    }
}
