/*
 * Reads the periods of a KPI's time structure and keeps each list, keyed by source table and
 * column, until ClearCache. The query selects the requested name columns that exist in the table,
 * plus the time column, ordered by SortID descending. It steps through the rows with a prepared
 * statement, which is finalized in every case. Each row becomes a Period keyed by the time
 * column's value. A Name column sets the period's name, and every other column becomes a name
 * localization.
 */
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Extensions;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Records;
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;
using static Pelmerel.Dashboard.Domain.QueryEngine.Common.Tracing;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Data.SQLitePCL;
using Microsoft.Extensions.Logging;
using SQLitePCL;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Model;

internal sealed class TimeStructureReader : ModelPartReader
{
    private readonly Dictionary<string, List<Period>> _periodCache = [];

    internal TimeStructureReader(SQLiteConnection connection, ILogger logger) : base(connection, logger) { }


    internal IReadOnlyList<Period> ReadTimeStructures(AppDefDashboardKpisRecord kpiRecord, string[] nameColumns)
    {
        // A KPI with no time column or no source table gets an empty list, and that list is not
        // cached.
        if (string.IsNullOrEmpty(kpiRecord.TimeStructureColumn) || string.IsNullOrEmpty(kpiRecord.TimeStructureSourceTable))
        {
            return [];
        }

        // The two parts are joined with no separator, so table "T" with column "X" gives the key
        // "TX".
        var cacheKey = $"{kpiRecord.TimeStructureSourceTable}{kpiRecord.TimeStructureColumn}";
        if (_periodCache.TryGetValue(cacheKey, out var periods))
        {
            return periods;
        }

        using var _ = ActivitySource.StartActivity($"{nameof(TimeStructureReader)}.{nameof(ReadTimeStructures)}")!;

        // Name columns that are missing from the table are dropped by DoesColumnExist instead of
        // making the query fail. The time column is appended last and is not checked.
        var sql = $"SELECT {string.Join(',', nameColumns.Where(c => Connection.DoesColumnExist(kpiRecord.TimeStructureSourceTable!, c)).Append(kpiRecord.TimeStructureColumn))} FROM {kpiRecord.TimeStructureSourceTable} ORDER BY {CommonSqlParts.StructureSortIdColumnName} DESC";

        var result = new List<Period>();
        sqlite3_stmt? preparedStatement = null;
        try
        {
            preparedStatement = SQLite3.Prepare2(Connection.Handle, sql);
            var fieldCount = SQLite3.ColumnCount(preparedStatement);
            while (SQLite3.Step(preparedStatement) == SQLite3.Result.Row)
            {
                Period? period = null;
                string? name = null;
                var localizations = new List<LocalizationEntry>(fieldCount - 1);

                for (var i = 0; i < fieldCount; i++)
                {
                    var colName = SQLite3.ColumnName(preparedStatement, i);

                    // SQLite reports column names without the brackets used in the query, which is
                    // why the configured name is trimmed before the comparison.
                    if (colName.Equals(kpiRecord.TimeStructureColumn!.TrimBrackets(), StringComparison.OrdinalIgnoreCase))
                    {
                        var key = SQLite3.ColumnText(preparedStatement, i);
                        period = new Period(key);
                    }
                    else if (colName.Equals(CommonSqlParts.StructureNameColumnNameWithoutBrackets, StringComparison.OrdinalIgnoreCase))
                    {
                        name = SQLite3.ColumnText(preparedStatement, i);
                    }
                    else
                    {
                        var localization = SQLite3.ColumnText(preparedStatement, i);
                        // The language code is the last two characters of the column name, so
                        // "name_de" gives "de".
                        localizations.Add(new LocalizationEntry()
                        {
                             LanguageCode = colName[^2..],
                             Type = LocalizationType.Name,
                             Value = localization
                        });
                    }
                }

                // The time column is part of every SELECT, and the null-forgiving access here
                // depends on that.
                period!.Localizations = localizations;

                if (name is not null)
                {
                    period.Name = name;
                }

                result.Add(period);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Could not query time structures ({Sql})", sql);
            throw;
        }
        finally
        {
            if (preparedStatement != null)
            {
                SQLite3.Finalize(preparedStatement);
            }
        }

        // Only a list that was read in full is cached. After a failure nothing is stored, and the
        // next call queries again.
        _periodCache.Add(cacheKey, result);
        return result;
    }

    internal override void ClearCache()
    {
        _periodCache.Clear();
    }
}
