/*
 * Carries through the MvvmCross messenger the drill structure filter that the sender wants
 * removed, to each subscriber of this message type.
 */
using MvvmCross.Plugin.Messenger;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// Asks to remove a structure filter.
/// </summary>
public class RemoveStructureFilterMessage : MvxMessage
{
    public DrillStructureFilter FilterToRemove { get; }

    /// <summary>
    /// The filter is stored as given, without a null check.
    /// </summary>
    public RemoveStructureFilterMessage(object sender, DrillStructureFilter filterToRemove) : base(sender)
    {
        FilterToRemove = filterToRemove;
    }
}
