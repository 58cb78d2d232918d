namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.UniversalLinks;

/// <summary>
/// Keeps a universal link until the app is ready, then dispatches it. This is the same
/// queue-then-handle approach as the server setting import.
/// </summary>
public interface IUniversalLinkDispatcher
{
    /// <summary>
    /// Try to queue a universal link for dispatching. The dispatch happens for settings within the <see cref="DispatchLink"/> method.
    /// </summary>
    /// <returns>A flag indicating, if the link can be handled</returns>
    bool TryQueueLink(Uri link);

    /// <summary>
    /// Returns a flag if there is a universal link to dispatch.
    /// </summary>
    bool HasLinkToDispatch { get; }
   
    /// <summary>
    /// Handles the queued link. InvalidData reports a link whose content could not be used.
    /// </summary>
    UniversalLinkDispatchResult DispatchLink();
}
