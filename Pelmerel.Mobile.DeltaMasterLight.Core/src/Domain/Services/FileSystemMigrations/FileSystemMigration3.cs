/*
 * Registers database files found directly in the Applications folder as local applications. Each
 * .db file is renamed to a new GUID name. It is then recorded through the application management
 * service, with its old file name as the display name and its file times as the access and update
 * times. The Temp folder serves as the completion marker. It is created only after the loop, and
 * once it exists, later runs return at once.
 */
using System;
using System.Linq;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.Commons.Core.File;
using Microsoft.Extensions.Logging;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.FileSystemMigrations;

public class FileSystemMigration3 : IFileSystemMigration
{
    private const string DbFileExtension = ".db";

    private readonly IFileStore _fileStore;
    private readonly IApplicationManagementService _applicationManagementService;
    private readonly TimeProvider _timeProvider;

    private readonly string _tempFolder;
    private readonly string _applicationsFolder;

    public FileSystemMigration3(IFileStore fileStore, IApplicationManagementService applicationManagementService, TimeProvider timeProvider)
    {
        _fileStore = Guard.Against.Null(fileStore);
        _applicationManagementService = Guard.Against.Null(applicationManagementService);
        _timeProvider = Guard.Against.Null(timeProvider);

        _tempFolder = fileStore.GetFullPath(FolderType.Private, "Temp");
        _applicationsFolder = fileStore.GetFullPath(FolderType.Private, "Applications");
    }

    public void Execute()
    {
        // If Temp exists, this migration has already finished. Running it again would rename the
        // GUID-named files and register them a second time.
        if (_fileStore.ExistsDirectory(_tempFolder))
        {
            return;
        }

        string[] oldDatabases = _fileStore.GetFiles(_applicationsFolder, DbFileExtension).ToArray();

        foreach (var oldPath in oldDatabases)
        {
            // id becomes both the new file name and the record id. applicationId is generated
            // separately.
            var id = Guid.NewGuid();
            var applicationId = Guid.NewGuid();

            // We need this for identifying databases with old names
            var newPath = System.IO.Path.Combine(_applicationsFolder, $"{id}{DbFileExtension}");

            // For example, Applications/Sales.db gives the name Sales, and the file is moved to
            // Applications/<id>.db.
            var databaseName = System.IO.Path.GetFileNameWithoutExtension(oldPath);

            // Both times are read before the move, while the old path still exists. A time that
            // stays null is replaced by the current UTC time from the time provider.
            _fileStore.TryGetCreationTimeUtc(oldPath, out DateTime? creationTime);
            _fileStore.TryGetLastAccessTime(oldPath, out DateTime? lastUpdatedTime);

            _fileStore.TryMoveFile(oldPath, newPath, true);

            _applicationManagementService.CreateOrUpdateLocalApplication(new LocalApplicationUpdate
            {
                Id = id,
                ApplicationId = applicationId,
                Name = databaseName,
                LastAccessUtc = lastUpdatedTime ?? _timeProvider.GetUtcNow().UtcDateTime,
                LastUpdateUtc = creationTime ?? _timeProvider.GetUtcNow().UtcDateTime
            });
        }

        // The marker is created last. An exception inside the loop therefore leaves no marker, and
        // the migration runs again on the next start.
        _fileStore.TryCreateDirectory(_tempFolder);
    }
}
