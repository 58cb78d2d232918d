namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService
{
    /// <summary>
    /// Outcome of a request to a DeltaApp server.
    /// </summary>
    public enum RequestResult
    {
        Ok,
        NoNetwork,
        ServiceRequestFailed,
        Unauthenticated,
        ApiVersionIncompatible,
        TenantNotFound,
        SystemNotFound,
        LoginExpired,
        Canceled
    }
}
