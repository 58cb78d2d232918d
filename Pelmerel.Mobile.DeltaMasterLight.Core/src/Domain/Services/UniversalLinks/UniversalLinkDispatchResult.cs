/*
 * Outcome of IUniversalLinkDispatcher.DispatchLink: Ok or InvalidData.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.UniversalLinks;

public enum UniversalLinkDispatchResult
{
    Ok,
    InvalidData,
}
