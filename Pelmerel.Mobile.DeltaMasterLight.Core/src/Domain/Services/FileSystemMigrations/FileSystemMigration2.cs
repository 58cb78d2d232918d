/*
 * Makes sure a Themes folder exists under the documents folder; the theme provider reads and
 * writes the same folder.
 */
using System;
using Pelmerel.Mobile.Commons.Core.File;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.FileSystemMigrations;

public class FileSystemMigration2 : IFileSystemMigration
{
    private readonly IFileStore _fileStore;
    private readonly string _themesFolder;
        
    public FileSystemMigration2(IFileStore fileStore)
    {
        _fileStore = fileStore ?? throw new ArgumentNullException("fileStore");
            
        _themesFolder = fileStore.GetFullPath(FolderType.Documents, "Themes");
    }
        
    public void Execute()
    {
        _fileStore.TryCreateDirectory(_themesFolder);
    }
}
