/*
 * Lists the two server authentication kinds: Basic and IdentityServer.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;

public enum ServerAuthType
{
    Basic,
    IdentityServer
}
