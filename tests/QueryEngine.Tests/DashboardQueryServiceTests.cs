/*
 * Each test builds a SQLite file from the sample model's SQL, optionally with extra SQL appended
 * to change it. It reads the file into an AnalysisModel and, for service tests, wraps the model in
 * a DashboardQueryService built by the factory with a fresh QueryCache. ReadModelAsync builds the
 * file only when it is missing, so a test that reads a changed model deletes the file first.
 * Dispose frees the service, then deletes the file. The tests cover model version checks,
 * localized dashboards, KPI values and colours, drilling with paging, sorting and filters, element
 * lookup, search, and the preprocessor.
 */
using System.Globalization;
using Microsoft.Extensions.Logging.Abstractions;
using Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders.Sqlite;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Data.SQLitePCL;
using Dtos = Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

namespace QueryEngine.Tests;

/// <summary>
/// The query engine on a database made from the shipped sample model ("My KPI Dashboard.sql"):
/// SqliteModelReader, then DashboardQueryServiceFactory (with a query cache), then the service. The
/// expected figures are worked out from the SQL: F_Revenue holds April 2024, H_Revenue four months.
/// </summary>
public sealed class DashboardQueryServiceTests : IDisposable
{
    /// <summary>
    /// English and German, for the localized names and texts the tests expect.
    /// </summary>
    private static readonly CultureInfo En = CultureInfo.GetCultureInfo("en");
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de");

    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own database file.
    /// </summary>
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"qe-model-{Guid.NewGuid():N}.db");
    /// <summary>
    /// Held only so Dispose can free it. Each test calls CreateServiceAsync at most once.
    /// </summary>
    private DashboardQueryService? _service;

    public void Dispose()
    {
        // The service goes first, so nothing it may still hold open keeps the file in use when it
        // is deleted.
        _service?.Dispose();
        File.Delete(_path);
    }

    [Fact]
    public async Task GetModel_ReadsTheSampleAndReportsVersionAndMissingElements()
    {
        var (result, model) = await ReadModelAsync();
        Assert.Equal(ModelReaderResult.Ok, result);
        // The sample has dashboards 1 and 2 and template 1 at version 1.0.
        Assert.Equal([1, 2], model!.Dashboards.Select(d => d.Id));
        Assert.Equal((1, new Version(1, 0)), (model.TemplateInfo.Id, model.TemplateInfo.Version));

        // Deleted so that the next read rebuilds the file with the changed SQL instead of reusing
        // the unchanged one.
        File.Delete(_path);
        Assert.Equal(ModelReaderResult.ModelVersionNotSupported, (await ReadModelAsync("UPDATE T_System SET Version = '0.9.0';")).Result);

        // Below 3.0.0 the reader checks structure tables for elements without id.
        File.Delete(_path);
        // Version 2.0.0 passes the version check, but the inserted region has a NULL id.
        Assert.Equal(ModelReaderResult.ModelStructureElementIsMissing,
            (await ReadModelAsync("UPDATE T_System SET Version = '2.0.0'; INSERT INTO S_Region VALUES (NULL, 'Nowhere', 'Nowhere', 'Nirgends', 5);")).Result);
    }

    [Fact]
    public async Task GetDashboards_GivesLocalizedNamesAndModes()
    {
        var service = await CreateServiceAsync();

        var dashboards = service.GetDashboards(new DashboardsQueryDto { Language = De });

        // The same dashboards come back with German or English names depending on Language,
        // together with their default presentation modes.
        Assert.Equal(["Vertrieb", "Betrieb"], dashboards.Select(d => d.Name));
        Assert.Equal([Dtos.NumberPresentationMode.Compact, Dtos.NumberPresentationMode.Detailed], dashboards.Select(d => d.DefaultNumberPresentationMode));
        Assert.Equal(["Sales", "Operations"], service.GetDashboards(new DashboardsQueryDto { Language = En }).Select(d => d.Name));
    }

    [Fact]
    public async Task GetKpis_GivesValuesSparklinesStatusTextsAndColours()
    {
        var service = await CreateServiceAsync();

        // The result is nullable, hence the "!" on first use.
        var kpis = await service.GetKpisAsync(new KpisQueryDto { DashboardId = 1, Language = De });

        // KPI 3 (the colour KPI) is hidden.
        Assert.Equal(["Umsatz", "Qualität"], kpis!.Select(k => k.Name));
        var revenue = kpis[0];
        // The period id stays "2024-04", while its display text follows the German culture.
        Assert.Equal(("2024-04", "Apr. 2024"), (revenue.ValueGroups[0].Period!.Id, revenue.ValueGroups[0].Period!.Value));
        // Sales 100+50+80+40+20, Plan 90+70+80+30+25, Δ Plan = Sales - Plan (read by CurrentDataProvider
        // under the aliases SQLite reports, without brackets).
        Assert.Equal([290d, 295d, -5d], revenue.ValueGroups.SelectMany(g => g.Values).Select(v => v.Value));

        var sales = revenue.ValueGroups[0].Values[0];
        // History runs from the newest month back over the four months in H_Revenue.
        Assert.Equal(["2024-04", "2024-03", "2024-02", "2024-01"], sales.HistoricData!.Select(h => h.Period!.Id));
        Assert.Equal([290d, 190d, 140d, 70d], sales.HistoricData!.Select(h => h.Value));
        // Colour: average Score of KPI 3, now (1-1+0+1+0)/5 and per month; Plan has no colour value.
        Assert.Equal(0.2, sales.DynamicColorValue, 9);
        // The monthly colour values are 0.2 for April, 1/3 for March, -1 for February and 1 for
        // January. They are rounded to 9 digits because 1/3 has no exact double.
        Assert.Equal([0.2, Math.Round(1 / 3d, 9), -1, 1], sales.HistoricData!.Select(h => Math.Round(h.DynamicColorValue, 9)));
        // The service reports -2 for a value without a colour value.
        Assert.Equal(-2, revenue.ValueGroups[0].Values[1].DynamicColorValue);

        var status = kpis[1].ValueGroups[0].Values[1];
        // The status value 3 selects "Kritisch" from the texts, which are keyed by status value.
        Assert.Equal(3, status.Value);
        Assert.Equal(["Gut", "Beobachten", "Kritisch"], status.StatusTextsByValue!.OrderBy(t => t.Key).Select(t => t.Value));
        Assert.Equal("Kritisch", status.StatusTextsByValue![status.Value!.Value]);

        // The second call is answered from the query cache (results stored as JSON).
        var again = await service.GetKpisAsync(new KpisQueryDto { DashboardId = 1, Language = De });
        // Checks that the history survives the JSON round trip through the cache.
        Assert.Equal([290d, 190d, 140d, 70d], again![0].ValueGroups[0].Values[0].HistoricData!.Select(h => h.Value));
    }

    [Fact]
    public async Task DrillKpi_PagesSortsFiltersAndAggregates()
    {
        var service = await CreateServiceAsync();
        // The id of the Sales value, used both for sorting by value and as the key of the
        // aggregate dictionaries.
        var sales = new KpiValueIdDto(1, 1);

        // By English name, rows 1 to 2 of East 20, North 150, South 120.
        var page = await DrillAsync(service, KpiDrillSortParameterDto.CreateForSortByStructure(Dtos.SortType.ByNameAscending), 1, 2);
        Assert.Equal([("E", "East", 20d), ("N", "North", 150d)], page.Rows.Select(r => (r.StructureElement.Id, r.StructureElement.DisplayName, r.KpiValues[0].Value!.Value)));
        // The first page has nothing below it, and more rows above.
        Assert.Equal((false, true), (page.HasMoreLowerRowNumbers, page.HasMoreUpperRowNumbers));
        // TotalRowCount counts all rows, not only the ones on the page.
        Assert.Equal(3, page.TotalRowCount);
        var aggregates = page.AggregateInfoByValueId[sales];
        // Aggregates cover every row, not just the page: the average 290/3 includes South's 120,
        // which is not on this page.
        Assert.Equal((290 / 3d, 20d, 150d), (aggregates.AverageValue, aggregates.MinValue, aggregates.MaxValue));
        // March: North 90, South 70, East 30.
        var march = page.HistoricAggregateInfoByValueId[sales]["2024-03"];
        Assert.Equal((190 / 3d, 30d, 90d), (march.AverageValue, march.MinValue, march.MaxValue));
        // North's history and colours (average Score of its rows: North 0, East 0).
        Assert.Equal([150d, 90d, 80d, 70d], page.Rows[1].KpiValues[0].HistoricData!.Select(h => h.Value));
        Assert.Equal([0d, 0d], page.Rows.Select(r => r.KpiValues[0].DynamicColorValue));

        var last = await DrillAsync(service, KpiDrillSortParameterDto.CreateForSortByStructure(Dtos.SortType.ByNameAscending), 3, 4);
        Assert.Equal(["S"], last.Rows.Select(r => r.StructureElement.Id));
        Assert.Equal((true, false), (last.HasMoreLowerRowNumbers, last.HasMoreUpperRowNumbers));
        Assert.Equal(0.5, last.Rows[0].KpiValues[0].DynamicColorValue);

        // Sort ids South 1, North 2, East 4; by Sales descending; under the filter Product = Apples.
        Assert.Equal(["S", "N", "E"], (await DrillAsync(service, KpiDrillSortParameterDto.CreateForSortByStructure(Dtos.SortType.BySortId), 1, null)).Rows.Select(r => r.StructureElement.Id));
        var byValue = KpiDrillSortParameterDto.CreateForSortByValue(Dtos.SortType.ByValueDescending, sales);
        // By Sales descending: North 150, South 120, East 20.
        Assert.Equal(["N", "S", "E"], (await DrillAsync(service, byValue, 1, null)).Rows.Select(r => r.StructureElement.Id));
        var filtered = await DrillAsync(service, byValue, 1, null, new KpiDrillStructureFilterDto { StructureNameId = "Product", ElementId = "A" });
        // East has no Apples rows, so it drops out. The count becomes 2 and the average (100+80)/2
        // = 90.
        Assert.Equal([("N", 100d), ("S", 80d)], filtered.Rows.Select(r => (r.StructureElement.Id, r.KpiValues[0].Value!.Value)));
        Assert.Equal((2, 90d), (filtered.TotalRowCount, filtered.AggregateInfoByValueId[sales].AverageValue));
    }

    [Fact]
    public async Task DrillKpi_ShowsAllElementsOfAStructureWithATotalElement()
    {
        // Sets '#' as the total element id and marks Region (structure 1) of KPI 1 as having a
        // total element and as drillable.
        var service = await CreateServiceAsync("INSERT INTO T_APP_Info VALUES ('StructureTotalElementId', '#'); " +
            "UPDATE T_APPDEF_DashboardKpiStructures SET StructureHasTotalElement = 1, StructureDrill = 1 WHERE KpiID = 1 AND StructureID = 1;");

        var page = await DrillAsync(service, KpiDrillSortParameterDto.CreateForSortByStructure(Dtos.SortType.ByNameAscending), 1, null);

        // West has no data but is shown.
        Assert.Equal(["E", "N", "S", "W"], page.Rows.Select(r => r.StructureElement.Id));
    }

    [Fact]
    public async Task GetElements_GivesDisplayNamesForIds()
    {
        var service = await CreateServiceAsync();

        var result = await service.GetElements(new ElementsQueryDto
        {
            DashboardId = 1,
            Language = De,
            ElementQueries = [new() { StructureNameId = "Region", ElementId = "N" }, new() { StructureNameId = "Region", ElementId = "E" }, new() { StructureNameId = "Product", ElementId = "C" }]
        });

        // The result is sorted here, Region before Product and then by id, so the assertion does
        // not depend on the order the service returns.
        Assert.Equal([("Region", "E", "Ost"), ("Region", "N", "Nord"), ("Product", "C", "Kirschen")],
            result.Elements.Select(e => (e.StructureNameId, e.Element.Id, e.Element.DisplayName)).OrderBy(e => e.StructureNameId == "Product").ThenBy(e => e.Id));
    }

    [Fact]
    public async Task Search_FindsElementNamesAndSuggestions()
    {
        var service = await CreateServiceAsync();
        // Builds search parameters for dashboard 1 and KPI 1 with value group 1 selected. Callers
        // vary the term, the operator and the language, and with an expression can change the
        // rest.
        SearchParametersDto Search(string term, SearchOperator searchOperator, CultureInfo language) => new()
        {
            DashboardId = 1, KpiId = 1, SelectedValueGroupIdPerKpi = new Dictionary<int, int> { [1] = 1 },
            SearchTerm = term, SearchOperator = searchOperator, Language = language
        };

        // "n" finds "Nord", whose only n is a capital, so Contains ignores case.
        var contains = await service.SearchAsync(Search("n", SearchOperator.Contains, De));
        // German names with an "n" among KPI 1's rows (by structure, then name): Nord; Bananen, Kirschen.
        Assert.Equal([(1, "N", "Nord"), (2, "B", "Bananen"), (2, "C", "Kirschen")],
            contains.ElementSets.Single().Elements.Select(e => (e.StructureId, e.StructureElement.Id, e.StructureElement.DisplayName)));
        Assert.Equal("Produkt", contains.ElementSets[0].Elements[1].StructureDisplayName);

        var match = await service.SearchAsync(Search("bananas", SearchOperator.Match, En));
        Assert.Equal(["B"], match.ElementSets.Single().Elements.Select(e => e.StructureElement.Id));
        // Match needs the whole name: "bananas" finds B, while "banana" finds nothing.
        Assert.Empty((await service.SearchAsync(Search("banana", SearchOperator.Match, En))).ElementSets.Single().Elements);
        // Without a KpiId the visible KPIs are searched, not the hidden colour KPI 3.
        Assert.Equal([1, 2], (await service.SearchAsync(Search("north", SearchOperator.Match, En) with { KpiId = null })).ElementSets.Select(s => s.KpiId));

        // Suggestions come from the structure tables (West has no data but is suggested).
        var suggestions = await service.GetSearchSuggestions(Search("e", SearchOperator.Contains, En) with { KpiId = null, Limit = 5 });
        // Five are allowed but only four element names contain an "e". They come back in
        // alphabetical order.
        Assert.Equal(["Apples", "Cherries", "East", "West"], suggestions);
    }

    [Fact]
    public async Task Preprocessor_ReplacesMissingElementIdsInBracketedTables()
    {
        // The model names its tables and columns in brackets, e.g. [F_Revenue] and [Region].
        var (result, _) = await ReadModelAsync("INSERT INTO F_Revenue VALUES (NULL, 'A', 1, 1, 1);");

        Assert.Equal(ModelReaderResult.Ok, result);
        using var db = new SQLiteConnection(_path, isWriteable: false);
        // The preprocessor replaced the NULL Region with a single space. The file is read through
        // the wrapper's read-only connection.
        Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM F_Revenue WHERE Region = ' '"));
    }

    private async Task<KpiDrillResultDto> DrillAsync(DashboardQueryService service, KpiDrillSortParameterDto sort, int lower, int? upper,
        params KpiDrillStructureFilterDto[] filters)
    {
        // The query shared by the drill tests: dashboard 1, KPI 1 grouped by Region (structure 1),
        // value group 1, English names. The caller gives the sort, the row range and the filters.
        return (await service.DrillKpiAsync(new KpiDrillQueryDto
        {
            DashboardId = 1, KpiId = 1, GroupByStructureId = 1, ValueGroupIds = [1], SortParameter = sort, Language = En,
            LowerRowNumber = lower, UpperRowNumber = upper, StructureFilters = filters
        }))!;
    }

    private async Task<DashboardQueryService> CreateServiceAsync(string changes = "")
    {
        var (result, model) = await ReadModelAsync(changes);
        Assert.Equal(ModelReaderResult.Ok, result);
        // The factory's service is cast to the concrete type, which the tests use and Dispose
        // frees.
        _service = (DashboardQueryService)new DashboardQueryServiceFactory(NullLoggerFactory.Instance)
            .CreateService(model!, _path, new QueryCache(NullLoggerFactory.Instance));
        return _service;
    }

    /// <summary>
    /// Makes the database from the shipped SQL (plus changes) and reads it.
    /// </summary>
    private async Task<(ModelReaderResult Result, AnalysisModel? Model)> ReadModelAsync(string changes = "")
    {
        // The file is built only when missing, so a changed model needs the file deleted first.
        if (!File.Exists(_path))
        {
            using var db = new SQLiteConnection(_path, isWriteable: true);
            // The whole sample script and the appended changes run in one exec call, so the
            // changes act on the sample's data. SQLite's error message becomes the assertion's
            // failure text.
            var rc = SQLitePCL.raw.sqlite3_exec(db.Handle, File.ReadAllText(ModelSqlPath()) + changes, null, null, out var error);
            Assert.True(rc == SQLitePCL.raw.SQLITE_OK, error);
        }

        // Reader and preprocessor work on the same file. The reader is disposed once the model is
        // read.
        using var reader = new SqliteModelReader(_path, new SqliteModelPreprocessor(_path, NullLogger<SqliteModelPreprocessor>.Instance), NullLogger<SqliteModelReader>.Instance);
        return await reader.GetModelAsync();
    }

    private static string ModelSqlPath()
    {
        // Walks up from the test binaries' folder to the first folder holding the Ui project's
        // template SQL. If there is none, it throws FileNotFoundException.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var path = Path.Combine(dir.FullName, "Pelmerel.Mobile.DeltaMasterLight.Ui", "Assets", "Templates", "My KPI Dashboard.sql");
            if (File.Exists(path))
            {
                return path;
            }
        }

        throw new FileNotFoundException("My KPI Dashboard.sql");
    }
}
