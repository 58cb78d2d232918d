/*
 * Holds at most one pending universal link and later hands it to the server setting importer.
 * TryQueueLink accepts a link only if its path is /settingsimport (in any case, with or without a
 * trailing slash) and its "url" query parameter is an absolute URI. An accepted link replaces any
 * link already pending. DispatchLink takes the pending link, clears the slot and checks the URL
 * parameter again before passing it to QueueSettingForImport. Callers therefore queue first and
 * dispatch later, using HasLinkToDispatch to see whether anything is waiting.
 */
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.ServerSettingImport;
using Microsoft.Extensions.Logging;
using System.Collections.Specialized;
using System.Web;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.UniversalLinks;

public class UniversalLinkDispatcher : IUniversalLinkDispatcher
{
    private const string SettingImportPath = "/settingsimport";
    private readonly ILogger _logger;
    private readonly IServerSettingImporter _settingImporter;

    /// <summary>
    /// The only pending link; null means nothing is waiting to be dispatched.
    /// </summary>
    private Uri? _link;

    public bool HasLinkToDispatch => _link != null;

    public UniversalLinkDispatcher(IServerSettingImporter settingImporter, ILogger<UniversalLinkDispatcher> logger)
    {
        _settingImporter = Guard.Against.Null(settingImporter);
        _logger = Guard.Against.Null(logger);
    }

    /// <summary>
    /// On rejection the method returns false and leaves any earlier pending link in place.
    /// </summary>
    public bool TryQueueLink(Uri link)
    {
        if (!IsLinkDispatchable(link))
            return false;

        _link = link;
        return true;
    }

    private bool IsLinkDispatchable(Uri? link)
    {
        if (link == null)
            return false;

        var (path, parameters) = GetLinkData(link);
        if (!IsSettingImport(path))
        {
            _logger.LogWarning("Universal link cannot be processed (path unknown)");
            return false;
        }

        var urlValue = parameters.GetValues("url")?.FirstOrDefault();
        if (string.IsNullOrWhiteSpace(urlValue) || !Uri.TryCreate(urlValue, UriKind.Absolute, out _))
        {
            _logger.LogWarning("Universal link cannot be processed (no valid URL parameter)");
            return false;
        }

        return true;
    }

    private static (string Path, NameValueCollection Parameters) GetLinkData(Uri link)
    {
        // Lowercasing makes the path match ignore case: "/SettingsImport/" becomes
        // "/settingsimport/" and is accepted.
        var path = link.AbsolutePath.ToLowerInvariant();
        var parameters = HttpUtility.ParseQueryString(link.Query);
        return (path, parameters);
    }

    public UniversalLinkDispatchResult DispatchLink()
    {
        // An empty queue counts as success, so callers can dispatch unconditionally.
        if (!HasLinkToDispatch)
            return UniversalLinkDispatchResult.Ok;

        var (path, parameters) = GetLinkData(_link!);
        // The slot is cleared before the link data is examined, so each link is consumed once even
        // when its data turns out to be invalid.
        _link = null;

        if (IsSettingImport(path))
            return DispatchSettingImport(parameters);

        _logger.LogWarning("Universal link cannot be processed (path unknown)");
        return UniversalLinkDispatchResult.InvalidData;
    }

    private static bool IsSettingImport(string path)
    {
        return path == SettingImportPath || path == SettingImportPath + "/";
    }

    private UniversalLinkDispatchResult DispatchSettingImport(NameValueCollection parameters)
    {
        if (parameters == null)
            return UniversalLinkDispatchResult.InvalidData;

        var urlValue = parameters.GetValues("url")?.FirstOrDefault();
        if (string.IsNullOrWhiteSpace(urlValue) || !Uri.TryCreate(urlValue, UriKind.Absolute, out var settingLink))
            return UniversalLinkDispatchResult.InvalidData;

        _settingImporter.QueueSettingForImport(settingLink);
        return UniversalLinkDispatchResult.Ok;
    }
}
