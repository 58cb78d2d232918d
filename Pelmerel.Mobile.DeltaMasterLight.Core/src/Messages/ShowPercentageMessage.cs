using MvvmCross.Plugin.Messenger;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// Asks to toggle the percentage mode of a value in a structure.
/// </summary>
public class ShowPercentageMessage : MvxMessage
{
    public StructureVm Structure { get; }

    public KpiValueIdDto KpiValueId { get; }

    public ShowPercentageMessage(object sender, StructureVm structure, KpiValueIdDto kpiValueId) : base(sender)
    {
        Structure = structure;
        KpiValueId = kpiValueId;
    }
}
