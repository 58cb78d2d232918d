namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos
{
    /// <summary>
    /// Cast by number to and from <see cref="Model.ServerAuthType"/>, so both keep the same numbers.
    /// </summary>
    public enum ServerAuthType
    {
        Basic = 0,
        IdentityServer = 1
    }
}
