using System.Drawing;
using Microsoft.Data.Sqlite;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.Dashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Language;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Editors;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using ITimer = Pelmerel.Mobile.Commons.Core.Net.ITimer;
using Timer = Pelmerel.Mobile.Commons.Net.Timer;

namespace Core.Tests;

public class KpiEditingTests
{
    [Fact]
    public async Task A_value_edited_in_an_application_made_from_the_template_is_shown_and_stored_and_cancel_keeps_it()
    {
        var applications = Harness.ApplicationManagement(Harness.CreateDatabase());
        var template = applications.GetTemplates().Single(t => t.Name == "My KPI Dashboard");
        var file = applications.GetLocalApplication(applications.CreateLocalApplicationFromTemplate(template.Id, "Editing")!.Value)!.OfflineFile;

        // The dashboard's services registered as the app's setup registers them; the views' parts
        // (data culture from the file, sparkline sizes, the presenter) are small stand-ins.
        var ioc = Mvx.IoCProvider;
        var messenger = new MvxMessengerHub();
        var presenter = new Presenter();
        ioc.RegisterSingleton<IMvxMessenger>(messenger);
        ioc.RegisterType<ITimer, Timer>();
        ioc.RegisterSingleton<IDashboardServiceFactory>(new DashboardServiceFactory(Harness.LoggerFactory));
        ioc.RegisterSingleton(TimeProvider.System);
        ioc.RegisterSingleton<IDataCultureService>(new FileCulture());
        ioc.RegisterSingleton<IAnimationManager>(new AnimationManager());
        ioc.RegisterSingleton<ISparklineDimensions>(new SparklineDimensions());
        ioc.RegisterSingleton<IMvxViewPresenter>(presenter);
        ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(ioc));
        IReadOnlyList<KpiDashboardDto>? dashboards = null;
        using var loaded = messenger.Subscribe<DashboardsLoadedMessage>(m => dashboards = m.Dashboards);

        var dashboard = ioc.IoCConstruct<KpisDashboardVm>();
        await dashboard.LoadDashboardAsync(file);
        await dashboard.SwitchToDashboardAsync(dashboards!.Single(d => d.Name == "Operations"));

        // Edit, tap the KPI's title, type the value, Apply; then OK or Cancel on the dashboard.
        async Task<string> EditAsync(string value, bool ok)
        {
            await dashboard.BeginEditingAsync();
            var orders = ((KpiVm)dashboard.VisibleItems.First().ModelObject).SelectedKpiValueGroup;
            await orders.TitleTouchCommand.ExecuteAsync();
            var editor = (KpiValueGroupEditorVm)presenter.Shown!;
            editor.Value = value;
            await editor.OkCommand.ExecuteAsync();
            await (ok ? dashboard.CompleteEditingAsync() : dashboard.CancelEditingAsync());
            return orders.InformationValue.DisplayedValue;
        }

        Assert.Equal(("19", 19d), (await EditAsync("555", false), StoredOrders(file)));
        Assert.Equal(("555", 555d), (await EditAsync("555", true), StoredOrders(file)));
    }

    private static double StoredOrders(string file)
    {
        using var connection = new SqliteConnection($"Data Source={file};Mode=ReadOnly;Pooling=False");
        connection.Open();
        return (double)new SqliteCommand("SELECT Orders FROM F_Orders", connection).ExecuteScalar()!;
    }

    private sealed class FileCulture : IDataCultureService
    {
        public System.Globalization.CultureInfo GetDataCulture() => null!;

        public bool IsLanguageSupported(System.Globalization.CultureInfo culture) => true;
    }

    private sealed class SparklineDimensions : ISparklineDimensions
    {
        public int SpaceBetweenBars => 2;
        public int MaximumBarWidth => 20;
        public Size GetAvailableSize(KpiValueBaseVm parentValue) => new(300, 50);
    }

    private sealed class Presenter : IMvxViewPresenter
    {
        public IMvxViewModel? Shown { get; private set; }

        public bool CanShow(Type viewModelType) => true;

        public Task<bool> Show(MvxViewModelRequest request)
        {
            Shown = request.ViewModel;
            return Task.FromResult(true);
        }

        public Task<bool> Close(IMvxViewModel viewModel) => Task.FromResult(true);
    }
}
