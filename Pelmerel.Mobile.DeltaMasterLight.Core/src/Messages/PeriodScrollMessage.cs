using MvvmCross.Plugin.Messenger;
using System.Drawing;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// The periods of a KPI were scrolled by the user; KPIs of the same kind follow.
/// </summary>
public class PeriodScrollMessage : MvxMessage
{
    public KpiVm ActiveKpi { get; }

    public PointF ContentOffset { get; }

    public PeriodScrollMessage(object sender, KpiVm activeKpi, PointF contentOffset) : base(sender)
    {
        ActiveKpi = activeKpi;
        ContentOffset = contentOffset;
    }
}
