using MvvmCross.Plugin.Messenger;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// The deviation value shown by a value group changed.
/// </summary>
public class KpiValueGroupDeviationChangedMessage : MvxMessage
{
    public KpiValueGroupVm KpiValueGroup { get; }

    public KpiValueGroupDeviationChangedMessage(object sender, KpiValueGroupVm kpiValueGroup) : base(sender)
    {
        KpiValueGroup = kpiValueGroup;
    }
}
