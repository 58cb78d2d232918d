/*
 * Signs a user in to an identity server with a browser-based OpenID Connect login, keeps the
 * resulting tokens in the ServerSetting and puts them on the HttpClient as a bearer header plus an
 * X-System-ID header. Every public operation first asks ParentService for the identity server
 * settings, so ParentService must be set before any call, or the operation returns
 * ServiceRequestFailed. AuthenticateAsync looks up the configured tenant and system names over the
 * REST API and passes the ids to the login as acr_values. AuthenticateIfRequiredAsync reuses or
 * refreshes the stored tokens, and LogoutAsync clears them. TokensChanged fires whenever the
 * stored tokens are replaced or cleared.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;
using Ardalis.GuardClauses;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using IdentityModel.OidcClient.Results;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.JsonWebTokens;
using Newtonsoft.Json.Linq;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement.DeltaAppService
{
    public class OidcAuthenticator : IAuthenticator, IDisposable
    {
        /// <summary>
        /// Compared case-insensitively with the login and logout error text to tell a user
        /// cancellation apart from a real failure.
        /// </summary>
        private static readonly string UserCanceledRequest = BrowserResultType.UserCancel.ToString();
        /// <summary>
        /// Claim type read first when picking the user name to store.
        /// </summary>
        private const string UserNameClaimType = "username";

        /// <summary>
        /// Supplies the tenant and system names and receives the tokens in OidcData, so holders of
        /// this setting see each new token set.
        /// </summary>
        private readonly ServerSetting _setting;
        /// <summary>
        /// Headers set on this client apply to every later request through it, including the tenant
        /// and system lookups below.
        /// </summary>
        private readonly HttpClient _client;
        private readonly ILogger<OidcAuthenticator> _logger;
        /// <summary>
        /// Source of the current time for the access token expiry check.
        /// </summary>
        private readonly TimeProvider _timeProvider;

        /// <summary>
        /// There are tokens, or the tokens are changed after calling the RecreateApiForCurrentSettingsAsync.
        /// </summary>
        public event EventHandler TokensChanged;
        /// <summary>
        ///  The service that uses this Authenticator. 
        /// </summary>
        public IDeltaAppService ParentService { get; set; }

        public OidcAuthenticator(ILogger<OidcAuthenticator> logger, ServerSetting setting, HttpClient client,
            TimeProvider timeProvider)
        {
            _logger = Guard.Against.Null(logger);
            _setting = Guard.Against.Null(setting);
            _client = Guard.Against.Null(client);
            _timeProvider = Guard.Against.Null(timeProvider);
        }

        /// <summary>
        /// Checks run in a fixed order: settings, tenant and system lookup, non-empty ids, then the
        /// interactive login. The second tuple item is null whenever the flow stops before the
        /// login or the user cancels it.
        /// </summary>
        public async Task<(RequestResult, AuthenticationResult?)> AuthenticateAsync()
        {
            var authData = await GetApiSettingsAsync();
            if (authData == null)
            {
                return (RequestResult.ServiceRequestFailed, null);
            }

            var (result, tenantId, systemId) = await GetTenantAndSystemIdAsync();
            if (result != RequestResult.Ok)
            {
                return (result, null);
            }

            // The lookup can report Ok while the JSON data carried no id, so empty ids still map
            // to their own not-found results.
            if(string.IsNullOrEmpty(tenantId))
            {
                return (RequestResult.TenantNotFound, null);
            }

            if (string.IsNullOrEmpty(systemId))
            {
                return (RequestResult.SystemNotFound, null);
            }

            var loginResult = await LoginAtIdentityServerAsync(authData, tenantId, systemId);
            if (loginResult.IsError)
            {
                if (loginResult.Error.Equals(UserCanceledRequest, StringComparison.OrdinalIgnoreCase))
                {
                    _logger.LogInformation("Login was canceled");
                    return (RequestResult.Canceled, null);
                }
                else
                {
                    _logger.LogError("Login failed, reason: {Error} {ErrorDescription}", loginResult.Error,
                        loginResult.ErrorDescription);
                    // Any other login error, including an exception turned into a LoginResult, is
                    // reported as invalid credentials.
                    return (RequestResult.ServiceRequestFailed, AuthenticationResult.InvalidCredentials);
                }
            }

            // Only a full login passes a user name and system id; a refresh keeps the ones already
            // stored.
            SetAndSaveTokens(loginResult.AccessToken, loginResult.RefreshToken, loginResult.IdentityToken,
                GetUserName(loginResult.User), systemId);

            return (RequestResult.Ok, AuthenticationResult.Ok);
        }

        /// <summary>
        /// Runs the browser login. An exception comes back as an error LoginResult carrying its
        /// message, so callers only check IsError.
        /// </summary>
        protected virtual async Task<LoginResult> LoginAtIdentityServerAsync(ApiSettingsDto authData, string tenantId, string systemId)
        {
            var oidcClient = SetupOidcClient(authData);
            
            // Create a login request and set the extra parameters.
            var loginRequest = new LoginRequest();
            // Both ids travel in one space-separated value, for example "tenant:abc systemId:xyz".
            loginRequest.FrontChannelExtraParameters.Add("acr_values", $"tenant:{tenantId} systemId:{systemId}", ParameterReplaceBehavior.None);
            
            try
            {
                return await oidcClient.LoginAsync(loginRequest);
            }
            catch (Exception e)
            {
                return new LoginResult(e.Message);
            }
        }

        /// <summary>
        /// Falls back from the username claim to the identity name and then to an empty string, so
        /// the result is never null.
        /// </summary>
        private static string GetUserName(ClaimsPrincipal claimsPrincipal)
        {
            var userNameClaim = claimsPrincipal.FindFirst(UserNameClaimType);
            if (userNameClaim != null)
            {
                return userNameClaim.Value;
            }

            return claimsPrincipal.Identity?.Name ?? string.Empty;
        }

        /// <summary>
        /// Never starts an interactive login. It reuses a stored token that is still valid,
        /// refreshes one that is close to expiry, and returns LoginExpired when no usable token or
        /// refresh token exists.
        /// </summary>
        public async Task<RequestResult> AuthenticateIfRequiredAsync()
        {
            var authData = await GetApiSettingsAsync();
            if (authData == null)
            {
                return RequestResult.ServiceRequestFailed;
            }

            if (string.IsNullOrEmpty(_setting.OidcData?.AccessToken))
            {
                return RequestResult.LoginExpired;
            }

            var jsonToken = new JsonWebToken(_setting.OidcData.AccessToken);
            // Five-minute margin: a token with six minutes left is reused, one with four minutes
            // left is refreshed.
            if (jsonToken.ValidTo > _timeProvider.GetUtcNow().UtcDateTime.AddMinutes(5))
            {
                // Reapplies the headers so the client carries the stored token even when no login
                // or refresh happened in this instance.
                AddHeadersToClient(_setting.OidcData.AccessToken);
                return RequestResult.Ok;
            }
            
            if (string.IsNullOrEmpty(_setting.OidcData.RefreshToken))
            {
                return RequestResult.LoginExpired;
            }

            var result = await RefreshTokenAsync(authData);
            if (result.IsError)
            {
                _logger.LogError("Refreshing tokens failed, reason: {Error} {ErrorDescription}", result.Error,
                    result.ErrorDescription);
                // A failed refresh is not retried; only a new interactive login can recover.
                return RequestResult.LoginExpired;
            }
            
            // The user name and system id carry over from the previous OidcData because none are
            // passed here.
            SetAndSaveTokens(result.AccessToken, result.RefreshToken, result.IdentityToken);
            
            return RequestResult.Ok;
        }

        /// <summary>
        /// Exceptions become an error RefreshTokenResult whose Error is the exception message.
        /// </summary>
        protected virtual async Task<RefreshTokenResult> RefreshTokenAsync(ApiSettingsDto authData)
        {
            var oidcClient = SetupOidcClient(authData);
            try
            {
                // Depends on OidcData being present, which AuthenticateIfRequiredAsync checks
                // before calling this.
                return await oidcClient.RefreshTokenAsync(_setting.OidcData.RefreshToken);
            }
            catch (Exception e)
            {
                return new RefreshTokenResult() { Error = e.Message };
            }
        }

        /// <summary>
        /// Tests the connection to the DELTA server using the setting set to the authenticator.
        /// </summary>
        public async Task<RequestResult> TestConnectionAsync()
        {
            // Checks reachability only, with no login. A tenant or system found with an empty id
            // still counts as Ok here, unlike in AuthenticateAsync.
            var authDataUri = await GetApiSettingsAsync();
            if (authDataUri == null)
            {
                return RequestResult.ServiceRequestFailed;
            }

            var (result, _, _) = await GetTenantAndSystemIdAsync();
            return result;
        }

        /// <summary>
        /// The name comes from the stored OidcData; no user info endpoint is called.
        /// </summary>
        public async Task<(RequestResult, UserInfoDto)> GetUserInfoAsync()
        {
            var requestResult = await AuthenticateIfRequiredAsync();
            // Guards against OidcData being null even though the token check reported Ok.
            if (requestResult != RequestResult.Ok || _setting.OidcData == null)
            {
                return (requestResult, null);
            }

            var userInfoDto = new UserInfoDto()
            {
                Name = _setting.OidcData.Username,
            };

            return (RequestResult.Ok, userInfoDto);
        }

        /// <summary>
        /// Local tokens are cleared only after the server-side logout succeeds.
        /// </summary>
        public async Task<RequestResult> LogoutAsync()
        {
            var authDataUri = await GetApiSettingsAsync();
            if (authDataUri == null)
            {
                return RequestResult.ServiceRequestFailed;
            }

            var logoutResult = await LogoutAtIdentityServerAsync(authDataUri);
            if (logoutResult.IsError)
            {
                if (logoutResult.Error.Equals(UserCanceledRequest, StringComparison.OrdinalIgnoreCase))
                {
                    _logger.LogInformation("Logout was canceled");
                    return RequestResult.Canceled;
                }
                else
                {
                    _logger.LogError("Logout failed, reason {Error}, {ErrorDescription}", logoutResult.Error,
                        logoutResult.ErrorDescription);
                    return RequestResult.ServiceRequestFailed;
                }
            }
            
            // On a failed or canceled logout these lines are skipped, so the user stays signed in
            // locally.
            _client.DefaultRequestHeaders.Remove("X-System-ID");
            _client.DefaultRequestHeaders.Authorization = null;
            _setting.OidcData = null;
            TokensChanged?.Invoke(this, EventArgs.Empty);
            return RequestResult.Ok;
        }

        /// <summary>
        /// Exceptions become an error LogoutResult carrying the exception message.
        /// </summary>
        protected virtual async Task<LogoutResult> LogoutAtIdentityServerAsync(ApiSettingsDto authData)
        {
            var oidcClient = SetupOidcClient(authData);
            try
            {
                return await oidcClient.LogoutAsync(new LogoutRequest
                    { IdTokenHint = _setting.OidcData.IdToken });
            }
            catch (Exception e)
            {
                return new LogoutResult(e.Message);
            }
        }

        /// <summary>
        /// Gets the identity server settings of the parent service, or null if they are not available or not valid.
        /// </summary>
        private async Task<ApiSettingsDto> GetApiSettingsAsync()
        {
            if (ParentService == null)
            {
                return null;
            }

            var (result, authData) = await ParentService.GetApiSettingsAsync();
            // A non-Ok result, missing settings and settings rejected by IsValidIdsSetting all
            // collapse to null.
            if (result != RequestResult.Ok || authData == null || !authData.IsValidIdsSetting())
            {
                return null;
            }
            return authData;
        }

        /// <summary>
        /// Runs two GETs in sequence, the second built from the tenant id returned by the first. It
        /// returns (result, tenantId, systemId) and keeps the tenant id when only the system lookup
        /// fails.
        /// </summary>
        private async Task<(RequestResult, string, string)> GetTenantAndSystemIdAsync()
        {
            // Blank names fail before any request is sent.
            if (string.IsNullOrWhiteSpace(_setting.Tenant) || string.IsNullOrWhiteSpace(_setting.System))
            {
                return (RequestResult.ServiceRequestFailed, null, null);
            }

            try
            {
                var tenantUri = _setting.GetApiUri($"tenant/{_setting.Tenant}");
                using var tenantResponse = await _client.GetAsync(tenantUri);
                if (!tenantResponse.IsSuccessStatusCode)
                {
                    return (RequestResult.ServiceRequestFailed, null, null);
                }

                // Each response holds an optional error string and a data object with an id. An
                // error of NotFound maps to the matching not-found result; any other error maps to
                // ServiceRequestFailed.
                var tenantJsonObject = JObject.Parse(await tenantResponse.Content.ReadAsStringAsync());
                var tenantError = tenantJsonObject.Value<string>("error");
                if (!string.IsNullOrEmpty(tenantError))
                {
                    return (tenantError.Equals("NotFound", StringComparison.OrdinalIgnoreCase) ? RequestResult.TenantNotFound : RequestResult.ServiceRequestFailed, null, null);
                }

                var tenantId = tenantJsonObject["data"].Value<string>("id");

                // Uses the resolved tenant id but the configured system name.
                var systemUri = _setting.GetApiUri($"tenant/{tenantId}/system/{_setting.System}");
                using var systemResponse = await _client.GetAsync(systemUri);
                if (!systemResponse.IsSuccessStatusCode)
                {
                    return (RequestResult.ServiceRequestFailed, tenantId, null);
                }

                var systemJsonObject = JObject.Parse(await systemResponse.Content.ReadAsStringAsync());
                var systemError = systemJsonObject.Value<string>("error");
                if (!string.IsNullOrEmpty(systemError))
                {
                    return (systemError.Equals("NotFound", StringComparison.OrdinalIgnoreCase) ? RequestResult.SystemNotFound : RequestResult.ServiceRequestFailed, tenantId, null);
                }
                var systemId = systemJsonObject["data"].Value<string>("id");
                return (RequestResult.Ok, tenantId, systemId);
            }
            catch (Exception e)
            {
                // Catches network and JSON parsing failures alike and reports them as
                // ServiceRequestFailed with no ids.
                _logger.LogError(e, "Error while trying to get tenant ({tenant}) and system ({system}) ids. {message}", _setting.Tenant, _setting.System, e.Message);
                return (RequestResult.ServiceRequestFailed, null, null);
            }
        }

        /// <summary>
        /// Builds a new client on each call. The client id gets "-App" appended, so "Delta" becomes
        /// "Delta-App", and offline_access asks the server for a refresh token.
        /// </summary>
        private static OidcClient SetupOidcClient(ApiSettingsDto authData)
        {
            return new OidcClient(new OidcClientOptions
            {
                Authority = authData.AuthorityUrl,
                ClientId = $"{authData.ClientId}-App",
                RedirectUri = "deltaappauth://deltaapp",
                Browser = new OidcAuthBrowser(),
                Scope = "openid profile offline_access pelmerelservice_dashboard",
                LoadProfile = true,
                PostLogoutRedirectUri = "deltaappauth://deltaapp",
            });
        }

        /// <summary>
        /// Replaces OidcData as a whole. A null username or system id keeps the previous value, and
        /// with no previous value it falls back to an empty string.
        /// </summary>
        private void SetAndSaveTokens(string accessToken, string refreshToken, string idToken, string username = null, string systemId = null)
        {
            _setting.OidcData = new OidcData()
            {
                AccessToken = accessToken,
                RefreshToken = refreshToken,
                IdToken = idToken,
                Username = username ?? _setting.OidcData?.Username ?? string.Empty,
                SystemId = systemId ?? _setting.OidcData?.SystemId ?? string.Empty
            };
            // Runs after OidcData is replaced, so the system id header is the one just stored.
            AddHeadersToClient(accessToken);

            TokensChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// X-System-ID is added only when the header is absent, so an existing value, even from an
        /// earlier system, is kept. The Authorization header is always overwritten.
        /// </summary>
        private void AddHeadersToClient(string accessToken)
        {
            var systemId = _setting.OidcData?.SystemId;
            //maybe the service added it
            if (!_client.DefaultRequestHeaders.Contains("X-System-ID") && !string.IsNullOrEmpty(systemId))
            {
                _client.DefaultRequestHeaders.Add("X-System-ID", systemId);
            }
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }

        /// <summary>
        /// Drops all TokensChanged subscribers and leaves the injected HttpClient untouched.
        /// </summary>
        public void Dispose()
        {
            TokensChanged = null;
        }
    }
}
