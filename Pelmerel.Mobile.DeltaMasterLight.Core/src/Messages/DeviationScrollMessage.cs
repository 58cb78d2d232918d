using MvvmCross.Plugin.Messenger;
using System.Drawing;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// The deviation values of a row were scrolled by the user; rows of the same group follow.
/// </summary>
public class DeviationScrollMessage : MvxMessage
{
    public object ScrollingItemModelObject { get; }

    public PointF ContentOffset { get; }

    public DeviationScrollMessage(object sender, object scrollingItemModelObject, PointF contentOffset) : base(sender)
    {
        ScrollingItemModelObject = scrollingItemModelObject;
        ContentOffset = contentOffset;
    }
}
