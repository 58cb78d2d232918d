using MvvmCross.Plugin.Messenger;
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// A horizontal scroll started in the group with this id.
/// </summary>
public class GroupScrollGroupChangedMessage : MvxMessage
{
    public Guid HorizontalScrollGroupId { get; }

    public GroupScrollGroupChangedMessage(object sender, Guid horizontalScrollGroupId) : base(sender)
    {
        HorizontalScrollGroupId = horizontalScrollGroupId;
    }
}
