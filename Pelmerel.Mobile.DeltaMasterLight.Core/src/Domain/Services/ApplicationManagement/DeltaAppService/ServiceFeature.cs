namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService
{
    /// <summary>
    /// Features of a DeltaApp server; the server version that brings each is kept in <see cref="ServiceFeatures"/>.
    /// </summary>
    public enum ServiceFeature
    {
        Initial,
        UrlApplication,
        ChunkedDownload
    }
}
