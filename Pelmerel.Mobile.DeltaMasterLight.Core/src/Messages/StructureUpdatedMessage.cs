using MvvmCross.Plugin.Messenger;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// A structure was selected, swiped to, sorted or extended.
/// </summary>
public class StructureUpdatedMessage : MvxMessage
{
    public StructureVm Structure { get; }

    public Gesture Gesture { get; }

    public StructureUpdatedMessage(object sender, StructureVm structure, Gesture gesture) : base(sender)
    {
        Structure = structure;
        Gesture = gesture;
    }
}
