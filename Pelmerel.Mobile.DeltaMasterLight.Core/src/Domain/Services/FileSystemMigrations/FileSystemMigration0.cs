/*
 * Creates the folders the app expects: Unzip and Applications in the private folder, and the
 * caches folder itself. The migrator runs it first. It keeps no state beyond the three paths
 * resolved in the constructor.
 */
using System;
using Pelmerel.Mobile.Commons.Core.File;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.FileSystemMigrations;

public class FileSystemMigration0 : IFileSystemMigration
{
    private readonly IFileStore _fileStore;
        
    private readonly string _unzipFolder;
    private readonly string _applicationsFolder;
    private readonly string _cachesFolder;
        
    public FileSystemMigration0(IFileStore fileStore)
    {
        _fileStore = fileStore ?? throw new ArgumentNullException("fileStore");

        _unzipFolder = fileStore.GetFullPath(FolderType.Private, "Unzip");
        _applicationsFolder = fileStore.GetFullPath(FolderType.Private, "Applications");
        // The empty relative name resolves to the caches folder itself, not to a subfolder.
        _cachesFolder = fileStore.GetFullPath(FolderType.Caches, "");
    }
        
    public void Execute()
    {
        _fileStore.TryCreateDirectory(_unzipFolder);
        _fileStore.TryCreateDirectory(_applicationsFolder);
        _fileStore.TryCreateDirectory(_cachesFolder);
    }
}
