using MvvmCross.Plugin.Messenger;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// Asks to show the filters of a KPI.
/// </summary>
public class ShowStructureFiltersViewMessage : MvxMessage
{
    public KpiVm FilteredKpi { get; }

    public ShowStructureFiltersViewMessage(object sender, KpiVm filteredKpi) : base(sender)
    {
        FilteredKpi = filteredKpi;
    }
}
