using MvvmCross.Plugin.Messenger;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// The sort type of a value group changed; the group leads the others.
/// </summary>
public class SortTypeChangedMessage : MvxMessage
{
    public KpiValueGroupVm Group { get; }

    public SortType SortType { get; }

    public SortTypeChangedMessage(object sender, KpiValueGroupVm group, SortType sortType) : base(sender)
    {
        Group = group;
        SortType = sortType;
    }
}
