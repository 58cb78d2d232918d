/*
 * Checks, for models older than a set version, that a structure's data table and structure table
 * have no rows with a null structure key, using a COUNT query for each table. The SQL text is
 * built from table and column names stored in the structure's additional info, and that same text
 * is the memo key. Once a query returns zero it is recorded and skipped on later calls, until
 * ClearCache empties both sets. A nonzero count or a failed query is logged and the exception
 * reaches the caller.
 */
using System.Diagnostics.CodeAnalysis;
using static Pelmerel.Dashboard.Domain.QueryEngine.Common.Tracing;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Data.SQLitePCL;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Model;

internal sealed class StructureElementReader : ModelPartReader
{
    /// <summary>
    /// These sets hold only SQL whose count came back zero, so a failing check runs again on the
    /// next call.
    /// </summary>
    private readonly HashSet<string> _checkedDataTableQueries = [];
    private readonly HashSet<string> _checkedStructureTableQueries = [];

    internal StructureElementReader(SQLiteConnection connection, ILogger logger) : base(connection, logger) { }

    internal void CheckStructureElements(Structure structure, AnalysisModel model)
    {
        // newer model versions don't need this check. as we don't know if the error was still produced by the model in lower versions, we keep the check
        if (model.Version >= SqliteModelReader.VersionWithoutElementPreCheck)
        {
            return;
        }

        // Tracing starts only after the version test, so only models that still need the check are
        // traced.
        using var _ = ActivitySource.StartActivity($"{nameof(StructureElementReader)}.{nameof(CheckStructureElements)}")!;

        CheckInDataTable(structure); // Check or re-check the data table, as the error could still occur with some models
        CheckInStructureTable(structure);
    }

    private void CheckInDataTable([NotNull] Structure structure)
    {
        var tableName = structure.Kpi.GetAdditionalInfo("SourceTableName");
        var columnName = structure.GetAdditionalInfo("StructureColumnName");

        // The data table comes from the KPI and the column from the structure, and both are put
        // into the SQL as they are.
        var sql = $"SELECT COUNT(*) FROM {tableName} WHERE {columnName} IS NULL";
        if (_checkedDataTableQueries.Contains(sql))
        {
            return; // Already checked
        }

        try
        {
            var count = Connection.ExecuteScalar<int>(sql);
            if (count > 0)
            {
                Logger.LogError("Data table {Table} contains elements without name (StructureId={StructureId}, StructureName={StructureName}).", tableName, structure.Id, structure.Name);
                // The catch below also catches this exception, so it is logged a second time
                // before being rethrown.
                throw new InvalidStructureElementException();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Could not query structure elements ({Sql}).", sql);
            throw;
        }

        _checkedDataTableQueries.Add(sql);
    }

    private void CheckInStructureTable([NotNull] Structure structure)
    {
        var tableName = structure.GetAdditionalInfo("StructureTableName");

        // A structure with no table of its own has nothing to check here. The data-table check has
        // already run at this point.
        if (string.IsNullOrEmpty(tableName))
        {
            return;
        }

        // Unlike the data-table check, this one always tests the fixed [ID] column.
        var sql = $"SELECT COUNT(*) FROM {tableName} WHERE {CommonSqlParts.StructureIdColumnName} IS NULL";
        if (_checkedStructureTableQueries.Contains(sql))
        {
            return; // Already checked
        }

        try
        {
            var count = Connection.ExecuteScalar<int>(sql);
            if (count > 0)
            {
                Logger.LogError("Structure table {Table} contains elements without name (StructureId={StructureId}, StructureName={StructureName}).", tableName, structure.Id, structure.Name);
                throw new InvalidStructureElementException();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Could not query structure elements ({Sql}).", sql);
            throw;
        }

        _checkedStructureTableQueries.Add(sql);
    }

    internal override void ClearCache()
    {
        _checkedDataTableQueries.Clear();
        _checkedStructureTableQueries.Clear();
    }
}
