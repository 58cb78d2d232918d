using MvvmCross.Plugin.Messenger;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// A horizontal group scroll came to rest.
/// </summary>
public class GroupScrollFinishedMessage : MvxMessage
{
    public GroupScrollFinishedMessage(object sender) : base(sender)
    {
    }
}
