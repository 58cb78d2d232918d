using MvvmCross.Plugin.Messenger;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.NavigationBar;

namespace Core.Tests;

public class NavigationBarVmTests
{
    [Fact]
    public void Dashboard_strip_reports_each_selection_once_and_buttons_can_be_restored()
    {
        var messenger = new MvxMessengerHub();
        var bar = new NavigationBarVm(messenger);
        var selected = new List<string?>();
        var changing = 0;
        bar.DashboardSelectionChanged += (_, e) => selected.Add(e.Dashboard.Name);
        // The owner clears the selection when a drag starts, as DashboardsVm does.
        bar.DashboardSelectionChanging += (_, _) => { changing++; bar.SelectedDashboard = null; };

        var sales = new KpiDashboardDto { Id = 1, Name = "Sales" };
        var costs = new KpiDashboardDto { Id = 2, Name = "Costs" };
        messenger.Publish(new DashboardsLoadedMessage(this, [sales, costs], sales));
        Assert.True(bar.AreDashboardsAvailable);

        // One drag announces one change; the strip settling on a dashboard selects it.
        bar.DashboardDraggedCommand.Execute();
        Assert.False(bar.DashboardDraggedCommand.CanExecute());
        bar.SelectedDashboard = costs;
        Assert.Equal(["Sales", "Costs"], selected);
        Assert.Equal(1, changing);

        // A reset empties the strip without reporting a selection.
        messenger.Publish(new DashboardsLoadedMessage(this, null, null));
        Assert.False(bar.AreDashboardsAvailable);
        Assert.Equal(2, selected.Count);

        // Opening the application list shows the common buttons; closing it restores the others.
        bar.UpdateButtons(NavigationBarButtonType.DashboardButtons);
        bar.UpdateButtons(NavigationBarButtonType.CommonButtons);
        Assert.Equal(NavigationBarButtonType.DashboardButtons, bar.PreviouslyDisplayedButtons);
    }
}
