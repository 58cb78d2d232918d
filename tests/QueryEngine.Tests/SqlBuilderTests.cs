/*
 * Builds a throwaway SQLite model database, runs the SQL that the model reader, the KPI-query
 * converter and the fluent builder produce against it, and checks the rows that come back. The
 * constructor runs every ModelSql statement in order on a fresh file. Rows executes any SQL text
 * and turns each result row into a column-name dictionary. RunKpiQueryAsync reads the model,
 * builds a KpiQuery and converts it. Dispose closes the connection and removes the file.
 */
using System.Globalization;
using Microsoft.Extensions.Logging.Abstractions;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Model;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Sql;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Data.SQLitePCL;

namespace QueryEngine.Tests;

/// <summary>
/// SQL from SqliteSqlBuilder and KpiQueryToSqlConverter, run on a small model database made here:
/// one KPI on fact table F_Sales with structures Region and Product and the values Sales, Cost and
/// Margin (= Sales - Cost, computed from the aggregates).
/// </summary>
public sealed class SqlBuilderTests : IDisposable
{
    /// <summary>
    /// The constructor runs these top to bottom, so each CREATE TABLE comes before its INSERT. The
    /// fact rows give these region sums: Sales N 10+20=30, S 10, E NULL (its only Sales is NULL), W
    /// -5; Cost N 1+2=3, S 3, E 4, W 1. Every expected number below comes from them.
    /// </summary>
    private static readonly string[] ModelSql =
    [
        "CREATE TABLE T_System (Version TEXT)",
        "INSERT INTO T_System VALUES ('3.0.0')",
        "CREATE TABLE T_APP_Info ([Key] TEXT, [Value] TEXT)",
        "INSERT INTO T_APP_Info VALUES ('PreprocessingExecuted', 'true')",
        "CREATE TABLE T_APPDEF_Localization (Type TEXT, DashboardID INT, KpiID INT, KpiValueGroupID INT, KpiValueID INT, StructureID INT, LanguageCode TEXT, Text TEXT)",
        "INSERT INTO T_APPDEF_Localization VALUES ('Name', 1, NULL, NULL, NULL, NULL, 'de', 'Vertrieb')",
        "CREATE TABLE T_APPDEF_Dashboards (DashboardID INT, DashboardName TEXT, DefaultNumberPresentationMode INT, Visibility INT)",
        "INSERT INTO T_APPDEF_Dashboards VALUES (1, 'Sales', 1, 1)",
        "CREATE TABLE T_APPDEF_DashboardKpis (DashboardID INT, KpiID INT, SortID INT, KpiName TEXT, Factor INT, SourceTable TEXT, DefaultKpiValueGroupId INT)",
        "INSERT INTO T_APPDEF_DashboardKpis VALUES (1, 1, 1, 'Sales', 1, '[F_Sales]', 1)",
        "CREATE TABLE T_APPDEF_DashboardKpiValueGroups (DashboardID INT, KpiID INT, KpiValueGroupID INT, SortID INT, Visibility INT)",
        "INSERT INTO T_APPDEF_DashboardKpiValueGroups VALUES (1, 1, 1, 1, 1)",
        "CREATE TABLE T_APPDEF_DashboardKpiValues (DashboardID INT, KpiID INT, KpiValueGroupID INT, KpiValueID INT, Name TEXT, [Column] TEXT, Expression TEXT, AggregationType INT)",
        "INSERT INTO T_APPDEF_DashboardKpiValues VALUES (1, 1, 1, 1, 'Sales', '[Sales]', NULL, 1), (1, 1, 1, 2, 'Cost', '[Cost]', NULL, 1), (1, 1, 1, 3, 'Margin', '[Margin]', '[Sales]-[Cost]', 0)",
        "CREATE TABLE T_APPDEF_DashboardKpiStructures (DashboardID INT, KpiID INT, StructureID INT, SortID INT, StructureName TEXT, [Column] TEXT, StructureTable TEXT, StructureHasTotalElement INT)",
        "INSERT INTO T_APPDEF_DashboardKpiStructures VALUES (1, 1, 1, 1, 'Region', '[Region]', '[S_Region]', 0), (1, 1, 2, 2, 'Product', '[Product]', '[S_Product]', 0)",
        "CREATE TABLE S_Region (ID TEXT, Name TEXT, name_de TEXT, SortID INT)",
        "INSERT INTO S_Region VALUES ('N', 'North', 'Nord', 2), ('S', 'South', 'Süd', 1), ('E', 'East', NULL, 3), ('W', 'West', 'West', 4)",
        "CREATE TABLE S_Product (ID TEXT, Name TEXT, SortID INT)",
        "INSERT INTO S_Product VALUES ('A', 'Alpha', 1), ('B', 'Beta', 2)",
        "CREATE TABLE F_Sales (Region TEXT, Product TEXT, Sales REAL, Cost REAL)",
        "INSERT INTO F_Sales VALUES ('N', 'A', 10, 1), ('N', 'B', 20, 2), ('S', 'A', 10, 3), ('E', 'A', NULL, 4), ('W', 'B', -5, 1)",
    ];

    /// <summary>
    /// A new GUID per instance keeps each test's database file apart from every other test's.
    /// </summary>
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"qe-{Guid.NewGuid():N}.db");
    private readonly SQLiteConnection _db;

    public SqlBuilderTests()
    {
        // Opened writeable because the constructor creates and fills the tables through this
        // connection.
        _db = new SQLiteConnection(_path, isWriteable: true);
        foreach (var sql in ModelSql)
        {
            _db.Execute(sql);
        }
    }

    public void Dispose()
    {
        // Closed before the delete so this connection no longer holds the file open.
        _db.Dispose();
        File.Delete(_path);
    }

    [Fact]
    public async Task KpiQuery_ByName_GroupsByStructureAndTakesNamesFromStructureTable()
    {
        var rows = await RunKpiQueryAsync(KpiQuerySortParameter.CreateForSortByName(SortType.ByNameAscending), 1, null);

        // Names come from name_de, else Name ("East"); numbered by name, neighbours -1 at the ends.
        Assert.Equal(["E", "N", "S", "W"], rows.Select(r => r["StructureElementId"]));
        Assert.Equal(["East", "Nord", "Süd", "West"], rows.Select(r => r["ElementDisplayName"]));
        Assert.Equal([null, 30d, 10d, -5d], rows.Select(r => r["_1_1_Sales"]));
        Assert.Equal([4d, 3d, 3d, 1d], rows.Select(r => r["_1_2_Cost"]));
        // Margin is taken from the sums: N 30-3=27, S 10-3=7, W -5-1=-6. East stays NULL because
        // NULL minus 4 is NULL.
        Assert.Equal([null, 27d, 7d, -6d], rows.Select(r => r["_1_3_Margin"]));
        Assert.Equal([-1d, 1d, 2d, 3d], rows.Select(r => r["PrevRowNumber"]));
        Assert.Equal([2d, 3d, 4d, -1d], rows.Select(r => r["NextRowNumber"]));
    }

    [Fact]
    public async Task KpiQuery_ByValue_RanksNullAsZeroAndReturnsOnlyThePageWindow()
    {
        var sort = KpiQuerySortParameter.CreateForSortByValue(SortType.ByValueDescending, new KpiQueryValueId(1, 1));

        var rows = await RunKpiQueryAsync(sort, 2, 3);

        // Sales descending N 30, S 10, E NULL (as 0), W -5; rows 2 to 3 keep their neighbours.
        Assert.Equal(["S", "E"], rows.Select(r => r["StructureElementId"]));
        Assert.Equal([2d, 3d], rows.Select(r => r["RowNumber"]));
        Assert.Equal([1d, 2d], rows.Select(r => r["PrevRowNumber"]));
        // Row 3's next neighbour is 4 (West) although West lies outside the window, so rows are
        // numbered over all rows before the window is cut.
        Assert.Equal([3d, 4d], rows.Select(r => r["NextRowNumber"]));
    }

    [Fact]
    public void Builder_JoinsGroupsAndOrdersWithNullReplacement()
    {
        // The product filter A, B keeps all five fact rows, and grouping gives the totals W -5, E
        // NULL, S 10, N 30. Ascending with NULL read as 0 orders them W, E, S, N, and the limit of
        // 2 keeps West and East.
        var sql = new SqliteSqlBuilder()
            .FromTable("[F_Sales]")
            .WithColumn("[S_Region].[Name]", alias: "Region")
            .WithColumn("[F_Sales].[Sales]", SqliteAggregationType.Sum, alias: "Total")
            .LeftJoin("[S_Region]", "[ID]", "[F_Sales]", "[Region]")
            .WithWhere("[F_Sales].[Product]", ["A", "B"])
            .GroupBy("[F_Sales].[Region]")
            .OrderBy("Total", SqliteSortType.Ascending, "0")
            .WithLimit(2)
            .Build();

        // Region comes from S_Region.Name, so the English names come back here, not the name_de
        // values.
        var rows = Rows(sql);

        // West -5, then East whose NULL total sorts as 0 (plain NULLs would come first).
        Assert.Equal(["West", "East"], rows.Select(r => r["Region"]));
        // The replacement applies only to sorting: East's Total column still comes back NULL.
        Assert.Equal([-5d, null], rows.Select(r => r["Total"]));
    }

    private async Task<List<Dictionary<string, object?>>> RunKpiQueryAsync(KpiQuerySortParameter sort, int lower, int? upper)
    {
        // The reader and its preprocessor open the same file by its path rather than using _db.
        using var reader = new SqliteModelReader(_path, new SqliteModelPreprocessor(_path, NullLogger<SqliteModelPreprocessor>.Instance), NullLogger<SqliteModelReader>.Instance);
        var (result, model) = await reader.GetModelAsync();
        // Checked first, so a failed read fails here rather than at the dereferences of model
        // below.
        Assert.Equal(ModelReaderResult.Ok, result);

        var query = new KpiQuery
        {
            Kpi = model!.GetDashboard(1)!.GetKpi(1)!,
            ValueGroupIds = [1],
            GroupByStructureId = 1,
            SortParameter = sort,
            Language = CultureInfo.GetCultureInfo("de"),
            LowerRowNumber = lower,
            UpperRowNumber = upper,
        };
        var sql = new KpiQueryToSqlConverter(query, new NoScalarExecutor(), NullLogger.Instance).Convert();

        // Sorted on RowNumber so the assertions do not depend on the order SQLite returns rows in.
        // The cast holds because Rows returns every numeric column as double.
        return [.. Rows(sql).OrderBy(r => (double)r["RowNumber"]!)];
    }

    private List<Dictionary<string, object?>> Rows(string sql)
    {
        var rows = new List<Dictionary<string, object?>>();
        var statement = SQLite3.Prepare2(_db.Handle, sql);
        try
        {
            while (SQLite3.Step(statement) == SQLite3.Result.Row)
            {
                var row = new Dictionary<string, object?>();
                for (var i = 0; i < SQLite3.ColumnCount(statement); i++)
                {
                    // Integer and Float both become double, which is why the tests compare with d
                    // literals. NULL and any other type become null. If a column name repeats, the
                    // last value wins.
                    row[SQLite3.ColumnName(statement, i)] = SQLite3.ColumnType(statement, i) switch
                    {
                        SQLite3.ColType.Integer or SQLite3.ColType.Float => SQLite3.ColumnDouble(statement, i),
                        SQLite3.ColType.Text => SQLite3.ColumnText(statement, i),
                        _ => null
                    };
                }

                rows.Add(row);
            }
        }
        finally
        {
            // Runs in finally, so the prepared statement is released even when a step throws.
            SQLite3.Finalize(statement);
        }

        return rows;
    }

    /// <summary>
    /// The KPI converter asks the database nothing while it builds.
    /// </summary>
    private sealed class NoScalarExecutor : ISqlScalarExecutor
    {
        /// <summary>
        /// Throwing makes any call the converter did make fail the test instead of quietly
        /// returning a value.
        /// </summary>
        public bool DoesColumnExist(string tableName, string columnName) => throw new NotSupportedException();
        public object ExecuteScalar(string sql, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }
}
