/*
 * Calls the REST API of one server and turns each reply into a RequestResult plus data. Sign-in
 * calls go to the authenticator. The data calls go through GetAsync or SendAsync, which check the
 * network, sign in when asked, check the server's features, send a GET and map the status code.
 * The version headers of every response replace _serviceFeatures, and later calls check it before
 * they send anything. The constructor makes this service the authenticator's parent and relays its
 * TokensChanged; Dispose removes that link and disposes the authenticator and the HttpClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.Core.Net;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DomainUrlApplicationDto = Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService.UrlApplicationDto;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement.DeltaAppService
{
    /// <summary>
    /// Client of one DeltaApp server. Calls that need a sign-in let the authenticator sign in
    /// first; every response updates the service features from the server's version headers.
    /// </summary>
    public class DeltaAppService : IDeltaAppService
    {
        private readonly ILogger<DeltaAppService> _logger;
        private readonly IConnectivityService _connectivityService;
        private readonly IFileStore _fileStore;
        private readonly ServerSetting _setting;
        /// <summary>
        /// The factory gives the authenticator this same client, and Dispose disposes it here.
        /// </summary>
        private readonly HttpClient _client;
        private readonly IAuthenticator _authenticator;
        /// <summary>
        /// Null until a response reported the server's version; until then every call is tried.
        /// </summary>
        private ServiceFeatures _serviceFeatures;

        /// <summary>
        /// Relayed from the authenticator through OnAuthenticatorTokensChanged, with this service
        /// as the sender.
        /// </summary>
        public event EventHandler TokensChanged;

        public DeltaAppService(ILogger<DeltaAppService> logger, IConnectivityService connectivityService,
            IFileStore fileStore, ServerSetting setting, HttpClient client, IAuthenticator authenticator)
        {
            // Each guard throws ArgumentNullException on a null argument, so the fields are never
            // null after construction.
            _logger = Guard.Against.Null(logger);
            _connectivityService = Guard.Against.Null(connectivityService);
            _fileStore = Guard.Against.Null(fileStore);
            _setting = Guard.Against.Null(setting);
            _client = Guard.Against.Null(client);
            _authenticator = Guard.Against.Null(authenticator);
            // The authenticator gets a reference back to this service before the handler is
            // attached.
            _authenticator.ParentService = this;
            _authenticator.TokensChanged += OnAuthenticatorTokensChanged;
        }

        private void OnAuthenticatorTokensChanged(object? sender, EventArgs e) => TokensChanged?.Invoke(this, e);

        /// <summary>
        /// Any state other than None counts as online.
        /// </summary>
        private bool HasNetwork => _connectivityService.GetCurrentNetworkState() != NetworkAccess.None;

        public void UpdateAvailableServiceFeatures(ServiceFeatures serviceFeatures)
        {
            // A null value keeps the last known features, so a response without version headers
            // does not reset the check to "try every call".
            if (serviceFeatures != null)
            {
                _serviceFeatures = serviceFeatures;
            }
        }

        /// <summary>
        /// While no version is known, every feature counts as available, so the first request is
        /// always sent and its headers decide what later calls may do.
        /// </summary>
        private bool IsFeatureAvailable(ServiceFeature feature) =>
            _serviceFeatures == null || _serviceFeatures.IsFeatureSupported(feature);

        public async Task<(RequestResult, ApiSettingsDto)> GetApiSettingsAsync()
        {
            // The bootstrap call needs no sign-in and only the Initial feature. On failure,
            // bootstrapData is null and ApiSettings is null too.
            var (result, bootstrapData) = await GetAsync<BootstrapDataDto>("bootstrap", false);
            return (result, bootstrapData?.ApiSettings);
        }

        /// <summary>
        /// With no network the authenticator is not called at all and NoNetwork is returned; the
        /// same applies to the three calls below.
        /// </summary>
        public async Task<RequestResult> TestConnectionAsync() =>
            HasNetwork ? await _authenticator.TestConnectionAsync() : RequestResult.NoNetwork;

        public async Task<(RequestResult, AuthenticationResult?)> AuthenticateAsync() =>
            HasNetwork ? await _authenticator.AuthenticateAsync() : (RequestResult.NoNetwork, null);

        public async Task<RequestResult> LogoutAsync() =>
            HasNetwork ? await _authenticator.LogoutAsync() : RequestResult.NoNetwork;

        public async Task<(RequestResult, UserInfoDto)> GetUserInfoAsync() =>
            HasNetwork ? await _authenticator.GetUserInfoAsync() : (RequestResult.NoNetwork, null);

        public async Task<(RequestResult, IEnumerable<ApplicationDto>)> GetApplicationsAsync()
        {
            // The authenticate flag is true, so this call signs in first if no valid sign-in
            // exists. The server DTOs are copied into domain ApplicationDto objects.
            var (result, applications) = await GetAsync<DeltaAppOfflineDataDto[]>("applications", true);
            if (result != RequestResult.Ok)
            {
                return (result, null);
            }

            return (result, applications.Select(a => new ApplicationDto
            {
                PublishedApplicationId = a.PublishedApplicationId,
                Name = a.Name,
                LastUpdateTimestamp = a.LastUpdateTimestamp,
                DisplayOrder = a.DisplayOrder
            }).ToArray());
        }

        public async Task<(RequestResult, IEnumerable<DomainUrlApplicationDto>)> GetUrlApplicationsAsync()
        {
            // This needs UrlApplication on top of Initial. With known features that lack it,
            // SendAsync returns ApiVersionIncompatible and sends no request.
            var (result, urlApplications) = await GetAsync<UrlApplicationDto[]>("urlapplications", true, ServiceFeature.UrlApplication);
            if (result != RequestResult.Ok)
            {
                return (result, null);
            }

            return (result, urlApplications.Select(a => new DomainUrlApplicationDto
            {
                PublishedApplicationId = a.PublishedApplicationId,
                Name = a.Name,
                Url = a.Url,
                DisplayOrder = a.DisplayOrder
            }).ToArray());
        }

        /// <summary>
        /// The body is written to a new file in the temporary folder; the caller moves or deletes
        /// it. A failed download leaves no file behind.
        /// </summary>
        public async Task<(RequestResult, string)> GetOfflineDataAsync(Guid publishedApplicationId)
        {
            // SendAsync reads only the headers, so the body is streamed into the file below rather
            // than held in memory.
            var (result, response) = await SendAsync($"applications/{publishedApplicationId}/offlinedata", true, ServiceFeature.Initial);
            if (result != RequestResult.Ok)
            {
                return (result, null);
            }

            var tempFolder = _fileStore.GetFullPath(FolderType.Temp, "Temp");
            // Each download gets a new GUID file name, so two downloads never write to the same
            // file.
            var tempFile = Path.Combine(tempFolder, $"{Guid.NewGuid()}.db");
            try
            {
                _fileStore.TryCreateDirectory(tempFolder);
                // The await using block closes the file before its path is returned; a null stream
                // skips the copy and ends the call with ServiceRequestFailed.
                await using (var fs = _fileStore.TryOpenCreateFileStream(tempFile, true))
                {
                    if (fs == null)
                    {
                        _logger.LogError("Cannot create temporary file for offline data ({File}).", tempFile);
                        return (RequestResult.ServiceRequestFailed, null);
                    }

                    await response.Content.CopyToAsync(fs);
                }

                return (RequestResult.Ok, tempFile);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while downloading offline data of application {ApplicationId} from server ({Host}). {Message}",
                    publishedApplicationId, _setting.Host, e.Message);
                // This removes a partly written file, for example when the copy breaks off
                // halfway.
                _fileStore.TryDeleteFile(tempFile);
                return (RequestResult.ServiceRequestFailed, null);
            }
            finally
            {
                // The response is disposed on every path, including the early return when no file
                // could be created.
                response.Dispose();
            }
        }

        /// <summary>
        /// The whole body is read as a string and deserialized as JSON into T. Read or parse errors
        /// become ServiceRequestFailed with a default value.
        /// </summary>
        private async Task<(RequestResult, T)> GetAsync<T>(string relativeUri, bool authenticate,
            ServiceFeature feature = ServiceFeature.Initial)
        {
            var (result, response) = await SendAsync(relativeUri, authenticate, feature);
            if (result != RequestResult.Ok)
            {
                return (result, default);
            }

            try
            {
                return (RequestResult.Ok, JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync()));
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Cannot read response of {Uri} from server ({Host}). {Message}", relativeUri, _setting.Host, e.Message);
                return (RequestResult.ServiceRequestFailed, default);
            }
            finally
            {
                response.Dispose();
            }
        }

        /// <summary>
        /// Sends a GET to the API and returns the response only with Ok; the caller disposes it.
        /// </summary>
        private async Task<(RequestResult, HttpResponseMessage)> SendAsync(string relativeUri, bool authenticate,
            ServiceFeature feature)
        {
            // The checks run in order: network, then sign-in, then features, then the request.
            // Each check that fails returns at once without a response.
            if (!HasNetwork)
            {
                return (RequestResult.NoNetwork, null);
            }

            if (authenticate)
            {
                // Any result other than Ok, for example Unauthenticated, is passed on unchanged.
                var authResult = await _authenticator.AuthenticateIfRequiredAsync();
                if (authResult != RequestResult.Ok)
                {
                    return (authResult, null);
                }
            }

            // Initial is checked as well as the requested feature. For the default feature
            // Initial, both checks are the same.
            if (!IsFeatureAvailable(ServiceFeature.Initial) || !IsFeatureAvailable(feature))
            {
                return (RequestResult.ApiVersionIncompatible, null);
            }

            HttpResponseMessage response;
            try
            {
                // ResponseHeadersRead returns once the headers arrive, so the body is still open
                // and the caller must read it before disposing. A transport exception becomes
                // ServiceRequestFailed.
                response = await _client.GetAsync(_setting.GetApiUri(relativeUri), HttpCompletionOption.ResponseHeadersRead);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while requesting {Uri} from server ({Host}). {Message}", relativeUri, _setting.Host, e.Message);
                return (RequestResult.ServiceRequestFailed, null);
            }

            // Features are taken from every response, including error responses, before the status
            // is judged.
            UpdateAvailableServiceFeatures(response.ReadApiVersion());

            // The arms are tried in order. If the features just read no longer support Initial,
            // the result is ApiVersionIncompatible even for a 401. A 401 or 403 gives
            // Unauthenticated, any other status outside 200–299 (such as 404 or 500) gives
            // ServiceRequestFailed, and a 2xx gives Ok.
            var result = response.StatusCode switch
            {
                _ when !IsFeatureAvailable(ServiceFeature.Initial) => RequestResult.ApiVersionIncompatible,
                HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => RequestResult.Unauthenticated,
                _ when !response.IsSuccessStatusCode => RequestResult.ServiceRequestFailed,
                _ => RequestResult.Ok
            };

            if (result != RequestResult.Ok)
            {
                _logger.LogError("Request {Uri} at server ({Host}) failed: {Result} (Response Status Code={StatusCode}).",
                    relativeUri, _setting.Host, result, response.StatusCode);
                // Failed responses are disposed here, so callers only ever dispose an Ok response.
                response.Dispose();
                return (result, null);
            }

            return (RequestResult.Ok, response);
        }

        public void Dispose()
        {
            // Unsubscribing first means no TokensChanged is relayed while the authenticator is
            // disposed. Setting the event to null afterwards drops the service's own subscribers.
            _authenticator.TokensChanged -= OnAuthenticatorTokensChanged;
            (_authenticator as IDisposable)?.Dispose();
            _client.Dispose();
            TokensChanged = null;
        }
    }
}
