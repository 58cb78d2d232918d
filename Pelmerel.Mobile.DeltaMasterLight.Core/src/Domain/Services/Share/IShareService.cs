namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Share;

/// <summary>
/// Service interface for platform to select an email client, and transfer data to it.
/// </summary>
public interface IShareService
{
    /// <summary>
    /// Allow the user to select an email client, that handles an email with the supplied attachment (should be the logfile).
    /// The mail client is opened with his recipient, subject and body and show the file as attachment.
    /// </summary>
    /// <param name="logPath">Path to the log file.</param>
    Task SendLogFileByMailAsync(string logPath);

    /// <summary>
    /// Takes a screenshot and shares it.
    /// </summary>
    /// <remarks>
    /// Most devices can share a screenshot on their own, but some necessary and some won't.
    /// </remarks>
    Task ShareScreenshotAsync();
}
