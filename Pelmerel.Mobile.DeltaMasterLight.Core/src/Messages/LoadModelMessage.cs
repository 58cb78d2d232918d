using MvvmCross.Plugin.Messenger;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// Asks the dashboards screen to load the model file at Path.
/// </summary>
public class LoadModelMessage : MvxMessage
{
    public string Path { get; }

    public LoadModelMessage(object sender, string path) : base(sender)
    {
        Path = path;
    }
}
