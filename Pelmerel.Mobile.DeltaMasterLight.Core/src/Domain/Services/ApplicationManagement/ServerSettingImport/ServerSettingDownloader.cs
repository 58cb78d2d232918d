/*
 * Wraps another settings importer so that settings can also come from a remote URL. File URIs go
 * straight to the wrapped importer, while any other URI is kept as the single pending download,
 * and a later queue call replaces it. ImportSettingAsync downloads that URL into a temp file,
 * hands the file to the wrapped importer and returns its result. It reports NotDownloadable when
 * offline or on any failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.Core.Net;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.ServerSettingImport;

public class ServerSettingDownloader : IServerSettingImporter
{
    private readonly ILogger _logger;
    private readonly IFileStore _fileStore;
    private readonly IConnectivityService _connectivityService;
    private readonly IServerSettingImporter _importer;
    private readonly HttpClient _client;
    private Uri? _downloadUrl;

    public ServerSettingDownloader(HttpMessageHandler messageHandler, IFileStore fileStore,
        IConnectivityService connectivityService, IServerSettingImporter importer,
        ILogger<ServerSettingDownloader> logger)
    {
        Guard.Against.Null(messageHandler);
        _fileStore = Guard.Against.Null(fileStore);
        _connectivityService = Guard.Against.Null(connectivityService);
        _importer = Guard.Against.Null(importer);
        _logger = Guard.Against.Null(logger);
        _client = new HttpClient(messageHandler);
    }

    public bool HasSettingToImport => _downloadUrl != null || (_importer?.HasSettingToImport ?? false);

    public void QueueSettingFileForImport(string file)
    {
        if (string.IsNullOrWhiteSpace(file))
        {
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(file));
        }

        QueueSettingForImport(file.ToFileUri());
    }

    public void QueueSettingForImport(Uri url)
    {
        Guard.Against.Null(url);

        if (url.IsFile)
        {
            _importer.QueueSettingForImport(url);
        }
        else
        {
            _downloadUrl = url;
        }
    }

    public void ClearImportQueue()
    {
        _downloadUrl = null;
        _importer.ClearImportQueue();
    }

    public async Task<(ImportResult result, IReadOnlyList<Guid> serverIds)> ImportSettingAsync(
        string? archivePassword = null)
    {
        if (!HasSettingToImport)
        {
            return (ImportResult.NothingToImport, Array.Empty<Guid>());
        }

        // With no pending download, the wrapped importer handles the import directly; when a
        // download is pending, the download is handled first.
        if (_downloadUrl == null && _importer.HasSettingToImport)
        {
            return await _importer.ImportSettingAsync(archivePassword);
        }

        if (!HasNetworkConnection())
        {
            _logger.LogWarning("Cannot download settings file from URL ({Url}, no network connection).",
                _downloadUrl?.AbsoluteUri);
            return (ImportResult.NotDownloadable, Array.Empty<Guid>());
        }

        var request = new HttpRequestMessage(HttpMethod.Get, _downloadUrl);
        HttpResponseMessage? response = null;
        try
        {
            response = await _client.SendAsync(request);
            response.EnsureSuccessStatusCode();

            // Each download gets a new GUID-based name inside the store's temp folder, so earlier
            // downloads are not overwritten.
            var tempFile = Path.Combine(
                _fileStore.GetFullPath(FolderType.Temp, "Temp"),
                $"Temp{Guid.NewGuid()}.dbsettings");

            await using (var fs = _fileStore.TryOpenCreateFileStream(tempFile, append: true))
            {
                await response.Content.CopyToAsync(fs!);
            }

            // The URL is cleared only after the body is fully written, so a failed request leaves
            // it queued for another attempt.
            _downloadUrl = null;
            _importer.QueueSettingForImport(tempFile.ToFileUri());

            // Exceptions thrown by the wrapped import are also caught below and reported as
            // NotDownloadable.
            return await _importer.ImportSettingAsync(archivePassword);
        }
        catch (HttpRequestException e)
        {
            // This is reached for failed sends and for non-success status codes thrown by
            // EnsureSuccessStatusCode. The status code is logged when a response arrived.
            _logger.LogWarning(e, "Cannot download settings file from URL ({Url}, Response Status Code={StatusCode}).",
                _downloadUrl?.AbsoluteUri, response?.StatusCode);
            return (ImportResult.NotDownloadable, Array.Empty<Guid>());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while downloading settings file from URL ({Url}). {Message}",
                _downloadUrl?.AbsoluteUri, ex.Message);
            return (ImportResult.NotDownloadable, Array.Empty<Guid>());
        }
        finally
        {
            // The request and any response are disposed on every path, including the return from
            // the wrapped import.
            request.Dispose();
            response?.Dispose();
        }
    }

    private bool HasNetworkConnection()
    {
        var acc = _connectivityService.GetCurrentNetworkState();
        // Constrained access counts as offline, the same as no access. Every other state is
        // treated as connected.
        return acc != NetworkAccess.None && acc != NetworkAccess.ConstrainedInternetAccess;
    }
}
