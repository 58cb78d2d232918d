/*
 * Converts an older private-folder layout. The Workspace folder is deleted with its content. Each
 * file in Templates is moved into Applications under the same file name, and then Templates is
 * deleted. Any exception is logged and swallowed, so Execute never throws to the migrator.
 */
using System;
using System.Linq;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.Commons.Core.File;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.FileSystemMigrations;

public class FileSystemMigration1 : IFileSystemMigration
{
    private readonly ILogger _logger;
    private readonly IFileStore _fileStore;
        
    private readonly string _templatesFolder;
    private readonly string _workspaceFolder;
    private readonly string _applicationsFolder;

    public FileSystemMigration1(IFileStore fileStore, ILogger<FileSystemMigration1> logger)
    {
        _fileStore = Guard.Against.Null(fileStore);
        _logger = Guard.Against.Null(logger);
            
        _templatesFolder = fileStore.GetFullPath(FolderType.Private, "Templates");
        _workspaceFolder = fileStore.GetFullPath(FolderType.Private, "Workspace");
        _applicationsFolder = fileStore.GetFullPath(FolderType.Private, "Applications");
    }
        
    public void Execute()
    {
        try
        {
            if (_fileStore.ExistsDirectory(_workspaceFolder))
            {
                // The deletion is recursive, so nothing in Workspace is kept.
                _fileStore.TryDeleteDirectory(_workspaceFolder, true);
            }

            if (_fileStore.ExistsDirectory(_templatesFolder))
            {
                // The file list is taken into an array before the loop, so it is complete before
                // any file is moved out of the folder.
                string[] files = _fileStore.GetFiles(_templatesFolder, null).ToArray();
                foreach (string file in files)
                {
                    // The overwrite flag is true, so a file with the same name in Applications is
                    // replaced. For example, Templates/Report.db replaces Applications/Report.db.
                    _fileStore.TryMoveFile(file, 
                        System.IO.Path.Combine(_applicationsFolder, 
                            System.IO.Path.GetFileName(file) ?? throw new InvalidOperationException()), 
                        true);
                }

                // This runs only after the move loop has finished.
                _fileStore.TryDeleteDirectory(_templatesFolder, true);
            }
        }
        catch (Exception ex)
        {
            // A failure stops the remaining steps of this migration, but the later migrations
            // still run.
            _logger.LogError(ex, ex.Message);
        }
    }
}
