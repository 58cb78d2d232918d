namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.FileSystemMigrations;

/// <summary>
/// Service interface to execute some code on load, in order to understand changes in the file system.
/// </summary>
/// <remarks>
/// This can be used to execute some code on application construction and update some files, or remove some changed folders.
/// </remarks>
public interface IFileSystemMigration
{
    /// <summary>
    /// Runs on application construction, so it runs before any code that relies on the changed
    /// files.
    /// </summary>
    void Execute();
}
