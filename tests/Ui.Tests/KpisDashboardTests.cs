/*
 * Drives the sample model's dashboards inside the shared running app and checks what they show.
 * Each test starts with OpenSampleAsync, which creates a fresh local application from the template
 * on the main thread, loads it and waits for the first KPI's value group. Taps go through Tap,
 * which snapshots the element rows, runs the action on the main thread, then polls until the
 * dashboard is idle and the rows differ. Rows, Elements and Element read only the visible element
 * view models, so the structure checks compare "Name value" strings joined by " | ". StoredOrders
 * reads the application's SQLite file directly to see what the editor wrote.
 */
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Microsoft.Data.Sqlite;
using MvvmCross;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Ui;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Editors;
using ActivityThread = Android.App.ActivityThread;
using R = Pelmerel.Mobile.DeltaMasterLight.Ui.Resource;

namespace Ui.Tests;

/// <summary>
/// The sample model in the running app: a local application made from the bundled template and opened,
/// its dashboards driven on the main thread through the views and the commands the cells bind. Revenue's
/// Sales by region: North 150 (Apples 100, Bananas 50), South 120, East 20; its Plan: North 160, South 110,
/// East 25. Operations' Orders (19) is the value the editor stores.
/// </summary>
[Collection(nameof(RunningApp))]
public class KpisDashboardTests(RunningApp app)
{
    [Fact]
    public async Task Drilled_element_opens_and_the_structure_sorts_and_shows_percentages()
    {
        var (dashboard, revenue) = await OpenSampleAsync();

        // The first tap on Revenue's value sorts by value, the second drills it by region.
        await Tap(dashboard, revenue.InformationValueSelectionCommand.Execute, waitForRows: false);
        // The first tap is not awaited for rows, so this Tap snapshots whatever the first left and
        // waits for the drilled regions in value order: 150, 120, 20.
        Assert.Equal("North 150 | South 120 | East 20", await Tap(dashboard, revenue.InformationValueSelectionCommand.Execute));

        // Selecting North expands it in place; its products follow it, and 100 + 50 make North's
        // 150.
        Assert.Equal("North 150 | Apples 100 | Bananas 50 | South 120 | East 20",
            await Tap(dashboard, () => Element(dashboard, "North").SelectCommand.Execute()));
        // The expected rows hold no products under North any more, and the structure order puts
        // South first, so it differs from the value order.
        Assert.Equal("South 120 | North 150 | East 20",
            await Tap(dashboard, () => Element(dashboard, "South").Parent.SortByStructureCommand.Execute()));
        Assert.Equal("North 150 | South 120 | East 20",
            await Tap(dashboard, () => Element(dashboard, "South").Parent.SortByInformationValueCommand.Execute()));
        // The percentages are shares of the three regions' total 290: 150/290 = 51.7, 120/290 =
        // 41.4 and 20/290 = 6.9.
        Assert.Equal("North 51.7 | South 41.4 | East 6.9",
            await Tap(dashboard, () => Element(dashboard, "North").ShowInformationValuePercentageCommand.Execute()));
    }

    [Fact]
    public async Task Drill_after_the_plan_sort_orders_the_regions_by_plan()
    {
        var (dashboard, revenue) = await OpenSampleAsync();

        await Tap(dashboard, revenue.DeviationValueSelectionCommand.Execute, waitForRows: false);
        // The plan values 160, 110 and 25 give the same order as the values, so the drilled rows
        // match the value-sorted ones.
        Assert.Equal("North 150 | South 120 | East 20", await Tap(dashboard, revenue.DeviationValueSelectionCommand.Execute));
    }

    [Fact]
    public async Task Edited_value_is_shown_and_stored_by_OK_and_kept_by_Cancel()
    {
        // Stays empty until OpenSampleAsync hands over the application's offline file through the
        // callback.
        var file = "";
        var (dashboard, _) = await OpenSampleAsync(f => file = f);
        var view = await app.WaitOnMainThread(() => ActivityThread.CurrentActivity as DashboardsView);
        var bar = view.ViewModel.NavigationBarVm;
        // Editing happens on Operations, the dashboard holding Orders, so Revenue is left aside.
        await app.WaitOnMainThread(() => bar.SelectedDashboard = bar.Dashboards.Single(d => d.Name == "Operations"));

        // Edit, tap the KPI's title, type the value and Apply in the editor (the dashboard shows it),
        // then OK or Cancel on the bar.
        KpiValueGroupVm? Orders() => dashboard.IsBusy ? null
            : dashboard.VisibleItems?.Select(i => i.ModelObject).OfType<KpiVm>().SingleOrDefault(k => k.SelectedKpiValueGroup.Title == "Orders")?.SelectedKpiValueGroup;
        // Runs one edit round from the bar and returns the value shown once editing has ended, or
        // polls on while it has not.
        async Task<string?> EditAsync(int barButton)
        {
            // PerformClick returns true only when a click listener ran, so the probe retries until
            // Edit reacts.
            await app.WaitOnMainThread(() => Orders() != null && view.FindViewById(R.Id.NavigationBarEditButton).PerformClick());
            // A non-null DashboardEditingService marks the edit mode; the title tap only opens the
            // editor once Orders is editable.
            await app.WaitOnMainThread(() => dashboard.DashboardEditingService != null && Orders()?.IsEditable == true);
            // The probe returns true so the command runs once and the wait ends.
            await app.WaitOnMainThread(() => { Orders()!.TitleTouchCommand.Execute(); return true; });
            var editor = await app.WaitOnMainThread(() => ActivityThread.CurrentActivity as KpiValueGroupEditorView);
            await app.WaitOnMainThread(() => editor.FindViewById<EditText>(R.Id.KpiValueGroupEditor_ValueField)!.Text = "555");
            await app.WaitOnMainThread(() => editor.FindViewById(R.Id.KpiValueGroupEditor_OkButton).PerformClick());
            // The editor's Apply must have closed it and shown 555 on the dashboard before OK or
            // Cancel is tapped on the bar.
            await app.WaitOnMainThread(() => ActivityThread.CurrentActivity == view && Orders()?.InformationValue.DisplayedValue == "555");
            await app.WaitOnMainThread(() => view.FindViewById(barButton).PerformClick());
            // Returns null while the editing service is still set, so the value is read only after
            // the bar button has ended editing.
            return await app.WaitOnMainThread(() => dashboard.DashboardEditingService != null ? null : Orders()?.InformationValue.DisplayedValue);
        }

        // Cancel runs first: the display falls back to 19 and the file still holds 19; OK then
        // shows and stores 555.
        Assert.Equal(("19", 19d), (await EditAsync(R.Id.NavigationBarCancelButton), StoredOrders(file)));
        Assert.Equal(("555", 555d), (await EditAsync(R.Id.NavigationBarOkButton), StoredOrders(file)));
    }

    [Fact]
    public async Task Displayed_search_result_is_scrolled_to_and_highlighted()
    {
        var (dashboard, _) = await OpenSampleAsync();
        var view = await app.WaitOnMainThread(() => ActivityThread.CurrentActivity as DashboardsView);
        var table = view.FindViewById<RecyclerView>(R.Id.kpiTableView)!;

        // Type and submit the search, then tap the result and its Display button.
        await app.WaitOnMainThread(() =>
        {
            // The search view's text field; OnEditorAction with Done submits the typed text as the
            // keyboard would.
            var field = view.FindViewById<AutoCompleteTextView>(R.Id.search_src_text)!;
            field.Text = "Bananas";
            field.OnEditorAction(ImeAction.Done);
            return true;
        });
        // Polls the table's attached children until a result row names Bananas; rows not yet bound
        // give no match.
        var result = await app.WaitOnMainThread(() => Enumerable.Range(0, table.ChildCount).Select(table.GetChildAt).FirstOrDefault(v => v.FindViewById<TextView>(R.Id.tvElementName)?.Text?.Contains("Bananas") == true));
        await app.WaitOnMainThread(() => result.FindViewById(R.Id.btItem).PerformClick());
        await app.WaitOnMainThread(() => result.FindViewById(R.Id.btDisplayElement).PerformClick());

        // The table scrolls to Bananas' row (Revenue, the structure, Apples, Bananas); after the blink
        // its title keeps the highlight colour.
        var elements = await app.WaitOnMainThread(() => !dashboard.IsBusy && table.ScrollState == RecyclerView.ScrollStateIdle
            && Elements(dashboard) is { Length: 3 } shown && shown[1].TitleColor == System.Drawing.Color.Blue ? shown : null);
        // Both facts sit in one tuple so a failure shows the shown elements and the scroll
        // position together.
        Assert.Equal(("Apples Bananas Cherries", 3), (string.Join(" ", elements.Select(e => e.ElementName)),
            ((LinearLayoutManager)table.GetLayoutManager()).FindFirstVisibleItemPosition()));
        Assert.All(new[] { elements[0], elements[2] }, e => Assert.NotEqual(System.Drawing.Color.Blue, e.TitleColor));
    }

    private static double StoredOrders(string file)
    {
        // ReadOnly and Pooling=False keep the check from writing and leave no pooled connection
        // open on the file after disposal.
        using var connection = new SqliteConnection($"Data Source={file};Mode=ReadOnly;Pooling=False");
        connection.Open();
        // ExecuteScalar gives the first column of the first row; the cast expects the stored
        // Orders to be a REAL.
        return (double)new SqliteCommand("SELECT Orders FROM F_Orders", connection).ExecuteScalar()!;
    }

    /// <summary>As the local-applications entry does: a new application from the template, its model loaded.</summary>
    private async Task<(KpisDashboardVm, KpiValueGroupVm)> OpenSampleAsync(Action<string>? opened = null)
    {
        // Waits until the dashboards screen is on top with its view model.
        var screen = await app.WaitOnMainThread(() => (ActivityThread.CurrentActivity as DashboardsView)?.ViewModel);
        // The probe returns LoadDashboardAsync's task, started on the main thread; the outer await
        // gets that task, the inner one waits for the load.
        await await app.WaitOnMainThread(() =>
        {
            var applications = Mvx.IoCProvider.Resolve<IApplicationManagementService>();
            var template = applications.GetTemplates().Single(t => t.Name == "My KPI Dashboard");
            // A new Guid in the name keeps each test's application apart in the one app all tests
            // share.
            var id = applications.CreateLocalApplicationFromTemplate(template.Id, $"Sample {Guid.NewGuid():N}")!.Value;
            opened?.Invoke(applications.GetLocalApplication(id)!.OfflineFile);
            return screen.LoadDashboardAsync(applications.GetLocalApplication(id)!.OfflineFile);
        });
        var dashboard = screen.KpisDashboardVm;
        // Null while busy or before items exist keeps the poll going; the first visible KPI is
        // Revenue.
        var revenue = await app.WaitOnMainThread(() => dashboard.IsBusy ? null
            : dashboard.VisibleItems?.Select(i => i.ModelObject).OfType<KpiVm>().FirstOrDefault()?.SelectedKpiValueGroup);
        return (dashboard, revenue);
    }

    /// <summary>Taps on the main thread and gives the element rows once the dashboard has changed them.</summary>
    private async Task<string?> Tap(KpisDashboardVm dashboard, Action tap, bool waitForRows = true)
    {
        // The rows before the tap; the wait below needs them to differ, so a tap that leaves the
        // rows alone times out after 30 s.
        var before = await app.WaitOnMainThread(() => Rows(dashboard));
        await app.WaitOnMainThread(() => { tap(); return true; });
        // Busy counts as unchanged, so rows half rebuilt during loading are never returned.
        return waitForRows ? await app.WaitOnMainThread(() => dashboard.IsBusy || Rows(dashboard) == before ? null : Rows(dashboard)) : null;
    }

    /// <summary>
    /// Keeps only element rows whose selected element is an ElementVm; KPI, structure and other
    /// rows drop out.
    /// </summary>
    private static ElementVm[] Elements(KpisDashboardVm dashboard) =>
        dashboard.VisibleItems!.Select(i => i.ModelObject).OfType<ElementsVm>().Select(e => e.SelectedElement).OfType<ElementVm>().ToArray();

    private static ElementVm Element(KpisDashboardVm dashboard, string name) => Elements(dashboard).Single(e => e.ElementName == name);

    /// <summary>
    /// Each row reads "Name displayed value", e.g. "North 150".
    /// </summary>
    private static string Rows(KpisDashboardVm dashboard) =>
        string.Join(" | ", Elements(dashboard).Select(e => $"{e.ElementName} {e.InformationValue.DisplayedValue}"));
}
