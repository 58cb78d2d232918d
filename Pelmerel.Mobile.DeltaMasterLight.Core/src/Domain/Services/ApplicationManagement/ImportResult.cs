/*
 * Outcome of importing a local application from a file.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement
{
    public enum ImportResult
    {
        Ok,
        InvalidFile,
        InvalidPassword,
        NotDownloadable,
        NothingToImport
    }
}
