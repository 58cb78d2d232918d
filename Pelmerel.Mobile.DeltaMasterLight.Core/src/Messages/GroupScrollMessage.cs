using MvvmCross.Plugin.Messenger;
using System.Drawing;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// A row of the dashboard was scrolled horizontally by the user; rows of the same group follow.
/// </summary>
public class GroupScrollMessage : MvxMessage
{
    public TreeItem ScrollingItem { get; }

    public PointF ContentOffset { get; }

    public GroupScrollMessage(object sender, TreeItem scrollingItem, PointF contentOffset) : base(sender)
    {
        ScrollingItem = scrollingItem;
        ContentOffset = contentOffset;
    }
}
