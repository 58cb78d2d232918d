namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Diagnostic;

/// <summary>
/// Access to the app's diagnostic log file, so it can be shown in the app and sent by mail.
/// </summary>
public interface IDiagnosticService
{
    /// <summary>
    /// Clears the log file.
    /// </summary>
    void ClearLog();

    /// <summary>
    /// Gets the 1_000_000 last characters in the log file.
    /// </summary>
    /// <remarks>
    /// The path is forced to use forward slashes only.
    /// </remarks>
    Task<string> GetLogTextAsync();

    /// <summary>
    /// Get a stream of the full log file.
    /// </summary>
    /// <remarks>
    /// Important: This uses forward slashes as directory separator.
    /// </remarks>
    Stream GetLogFileStream();

    /// <summary>
    /// Get the path of the log file.
    /// </summary>
    /// <remarks>
    /// Important: This uses forward slashes as directory separator.
    /// </remarks>
    string? GetLogFilePath();
}
