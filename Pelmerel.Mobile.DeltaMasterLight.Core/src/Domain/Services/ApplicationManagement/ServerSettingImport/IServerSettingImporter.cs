namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.ServerSettingImport;

/// <summary>
/// Service, which allows to import a server setting from a zipfile. This zip file can have any filename, only the extension is checked.
/// The import happens in two steps: First queue the setting for import. This saves only the url, but does not open the file for import.
/// Once the url could be opened, the import can happen. After the import was done or an error occured, the queue is cleared.
/// 
/// The reason for this is, that just opening the external document directly when the app is launched crashes the app, when the document 
/// is located in iOS.
/// </summary>
public interface IServerSettingImporter
{
    /// <summary>
    /// True while a url is queued. The queue holds only the url, so this says nothing about whether
    /// the file can be read.
    /// </summary>
    bool HasSettingToImport { get; }
    /// <summary>
    /// Only stores the url. The file is opened later by ImportSettingAsync, because opening it at
    /// launch crashes the app on iOS.
    /// </summary>
    void QueueSettingForImport(Uri url);
    /// <summary>
    /// Call after an import or a failed import, so the same url is not imported again.
    /// </summary>
    void ClearImportQueue();

    /// <summary>
    /// Imports theme and application settings from a zip stream. If the optional <paramref name="archivePassword"/> is set, the
    /// archive is checked to be encrypted using that password.
    /// </summary>
    /// <returns>A flag indicating if the import was ok, and a value list of imported server ids</returns>
    Task<(ImportResult result, IReadOnlyList<Guid> serverIds)> ImportSettingAsync(string? archivePassword = null);
}
