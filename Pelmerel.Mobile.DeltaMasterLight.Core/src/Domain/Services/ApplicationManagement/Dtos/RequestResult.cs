namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos
{
    /// <summary>
    /// Outcome of a request to a DeltaApp server; mapped by name from the service result (RequestResultMapping).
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
