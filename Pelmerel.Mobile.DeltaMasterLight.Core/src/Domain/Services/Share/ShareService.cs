/*
 * Hands diagnostic files to the platform. One method opens the mail composer with the log file
 * attached. The other captures a screenshot, writes it as PNG into the caches folder and opens the
 * share sheet for it. Both methods catch every exception and only log a warning, so callers never
 * see a failure.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Media;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Share;

public class ShareService: IShareService
{
    private readonly IFileStore _fileStore;
    private readonly ILogger<ShareService> _logger;

    public ShareService(IFileStore fileStore, ILogger<ShareService> logger)
    {
        _fileStore = fileStore ?? throw new ArgumentNullException(nameof(fileStore));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task SendLogFileByMailAsync(string logPath)
    {
        // A null or blank path throws before anything else. A path to a file that does not exist
        // returns quietly.
        Guard.Against.NullOrWhiteSpace(logPath, nameof(logPath));

        if (!_fileStore.ExistsFile(logPath)) return;

        try
        {
            EmailMessage message = new EmailMessage
            {
                To = new System.Collections.Generic.List<string>
                {
                    "support@example.com",
                },
                Subject = Strings.AppName + " Log",
                Body = Strings.LogFile,
                BodyFormat = EmailBodyFormat.PlainText
            };

            var attachment = new EmailAttachment(logPath, "text/plain");
            message.Attachments.Add(attachment);

            // This only opens the mail composer with the message filled in; the user sends it.
            await Email.ComposeAsync(message);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error while sending log by mail");
        }
    }

    public async Task ShareScreenshotAsync()
    {
        try
        {
            IScreenshotResult screenshot = await Screenshot.CaptureAsync();

            // The file name is fixed, so each screenshot overwrites the previous one.
            string fileName = _fileStore.GetFullPath(FolderType.Caches, "DeltaApp.png");

            // The file is opened with truncation, so no bytes from a larger earlier image remain.
            // Both streams are disposed at the end of the using blocks, so the PNG is fully
            // written before it is shared.
            using (Stream imageStream = await screenshot.OpenReadAsync(ScreenshotFormat.Png))
            using (Stream fileStream = _fileStore.TryOpenCreateFileStream(fileName, createTruncated: true))
            {
                await imageStream.CopyToAsync(fileStream);
            }

            // The share request points at the same cached file that was just written.
            var shareFile = new ShareFile(fileName, "image/png");
            await Microsoft.Maui.ApplicationModel.DataTransfer.Share.RequestAsync(new ShareFileRequest("DeltaApp", shareFile));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error while sharing screenshot");
        }
    }
}
