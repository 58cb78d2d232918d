/*
 * Carries the selected element row's view model through the MvvmCross messenger to each subscriber
 * of this message type.
 */
using MvvmCross.Plugin.Messenger;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// An element row was selected.
/// </summary>
public class ElementSelectedMessage : MvxMessage
{
    /// <summary>
    /// Stored exactly as given; the constructor does not check it for null.
    /// </summary>
    public ElementVm Selection { get; }

    public ElementSelectedMessage(object sender, ElementVm selection) : base(sender)
    {
        Selection = selection;
    }
}
