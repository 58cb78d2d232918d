/*
 * Runs the file-system migrations in a fixed order: folder creation, the Templates and Workspace
 * conversion, the Themes folder, then database registration. It implements the same migration
 * interface, so one Execute call runs the whole chain. The dependencies are null-checked here and
 * passed to the individual steps.
 */
using System;
using System.Collections.Generic;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Ardalis.GuardClauses;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.FileSystemMigrations;

public class FileSystemMigrator : IFileSystemMigration
{
    private readonly List<IFileSystemMigration> _migrations;

    public FileSystemMigrator(IFileStore fileStore, IApplicationManagementService applicationManagementService, TimeProvider timeProvider, ILoggerFactory loggerFactory)
    {
        Guard.Against.Null(fileStore);
        Guard.Against.Null(applicationManagementService);
        Guard.Against.Null(timeProvider);
        Guard.Against.Null(loggerFactory);

        // The list order is the execution order. Registration runs last, after the .db files from
        // Templates have been moved into Applications, so those files are registered too.
        _migrations = [
            new FileSystemMigration0(fileStore),
            new FileSystemMigration1(fileStore, loggerFactory.CreateLogger<FileSystemMigration1>()),
            new FileSystemMigration2(fileStore),
            new FileSystemMigration3(fileStore, applicationManagementService, timeProvider)
            ];
    }

    public void Execute()
    {
        foreach (var migration in _migrations)
        {
            // An exception from a step stops the steps after it. Of the four, only the second step
            // catches its own errors.
            migration.Execute();
        }
    }
}
