using MvvmCross.Plugin.Messenger;
using System.Collections.Generic;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// The dashboards of a model were loaded; null when none could be loaded.
/// </summary>
public class DashboardsLoadedMessage : MvxMessage
{
    public IReadOnlyList<KpiDashboardDto>? Dashboards { get; }

    public KpiDashboardDto? SelectedDashboard { get; }

    public DashboardsLoadedMessage(object sender, IReadOnlyList<KpiDashboardDto>? dashboards, KpiDashboardDto? selectedDashboard) : base(sender)
    {
        Dashboards = dashboards;
        SelectedDashboard = selectedDashboard;
    }
}
