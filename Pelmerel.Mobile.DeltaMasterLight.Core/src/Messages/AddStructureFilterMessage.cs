/*
 * Carries one drill structure filter through the MvvmCross messenger, from its sender to each
 * subscriber of this message type.
 */
using MvvmCross.Plugin.Messenger;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// Asks to add a structure filter.
/// </summary>
public class AddStructureFilterMessage : MvxMessage
{
    /// <summary>
    /// Read-only, so it is fixed once the constructor has run.
    /// </summary>
    public DrillStructureFilter Filter { get; }

    public AddStructureFilterMessage(object sender, DrillStructureFilter filter) : base(sender)
    {
        Filter = filter;
    }
}
