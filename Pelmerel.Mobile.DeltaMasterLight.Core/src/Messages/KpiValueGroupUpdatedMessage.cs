using MvvmCross.Plugin.Messenger;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// A value group of a KPI was selected or swiped to.
/// </summary>
public class KpiValueGroupUpdatedMessage : MvxMessage
{
    public KpiValueGroupVm KpiValueGroup { get; }

    public Gesture Gesture { get; }

    public bool CollapseKpis { get; }

    public KpiValueGroupUpdatedMessage(object sender, KpiValueGroupVm kpiValueGroup, Gesture gesture, bool collapseKpis = false) : base(sender)
    {
        KpiValueGroup = kpiValueGroup;
        Gesture = gesture;
        CollapseKpis = collapseKpis;
    }
}
