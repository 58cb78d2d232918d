/*
 * Authenticates against a server by posting the stored username and password as JSON. On success
 * it puts the returned token on the injected HttpClient as a Bearer header, so later requests
 * through that client carry it. AuthenticateAsync sends the request and turns the HTTP status into
 * a request result plus an optional authentication result. AuthenticateIfRequiredAsync and
 * TestConnectionAsync build on it; the former skips the call once _isAuthenticated records a
 * success. User info always comes back as a failed request, and logout reports Ok without
 * contacting the server.
 */
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement.DeltaAppService
{
    public class BasicAuthenticator : IAuthenticator, IDisposable
    {
        private readonly ServerSetting _setting;
        private readonly HttpClient _client;
        private readonly ILogger<BasicAuthenticator> _logger;
        /// <summary>
        /// Set only after a 200 response whose body deserialized, and never reset in this class.
        /// After one success, AuthenticateIfRequiredAsync stops contacting the server.
        /// </summary>
        private bool _isAuthenticated;

        public event EventHandler TokensChanged;

        public BasicAuthenticator(ILogger<BasicAuthenticator> logger, ServerSetting setting, HttpClient client)
        {
            _logger = Guard.Against.Null(logger);
            _setting = Guard.Against.Null(setting);
            _client = Guard.Against.Null(client);
        }

        public IDeltaAppService ParentService { get; set; }

        public async Task<(RequestResult result, AuthenticationResult?)> AuthenticateAsync()
        {
            var url = _setting.GetApiUri("users/authenticate");

            var authDto = new { Username = _setting.Username, _setting.Password };

            HttpResponseMessage response = null;
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(JsonConvert.SerializeObject(authDto), Encoding.UTF8, "application/json")
            };

            try
            {
                response = await _client.SendAsync(request);
                // Runs before the status check, so the API version from any response, even a
                // failed one, updates the parent's features when a parent is set.
                ParentService?.UpdateAvailableServiceFeatures(response.ReadApiVersion());

                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        var authResult = JsonConvert.DeserializeObject<AuthenticationDto>(await response.Content.ReadAsStringAsync());

                        _isAuthenticated = true;

                        // Changes the client's default headers, so every later request sent
                        // through this HttpClient instance carries the token.
                        _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authResult.Token);

                        return (RequestResult.Ok, authResult.IsPasswordResetRequired ? AuthenticationResult.PasswordResetRequired : AuthenticationResult.Ok);

                    case HttpStatusCode.BadRequest:
                        // A 400 is treated as a completed request with wrong credentials, not as a
                        // failure.
                        return (RequestResult.Ok, AuthenticationResult.InvalidCredentials);

                    default:
                        // Any other status, such as 401 or 500, is logged and yields no
                        // authentication result.
                        _logger.LogError("Cannot authenticate at server ({Host}, Response Status Code={StatusCode}).", _setting.Host, response.StatusCode);
                        return (RequestResult.ServiceRequestFailed, null);
                }
            }
            catch (Exception e)
            {
                // Covers network errors and deserialization errors, including a body without
                // Token; in that case _isAuthenticated stays false.
                _logger.LogError(e, "Error while trying to authenticate at server ({Host}). {Message}", _setting.Host, e.Message);
                return (RequestResult.ServiceRequestFailed, null);
            }
            finally
            {
                // Runs on every path, so request and response are released even after a return or
                // an exception.
                request.Dispose();
                response?.Dispose();
            }
        }

        public async Task<RequestResult> AuthenticateIfRequiredAsync()
        {
            if (_isAuthenticated)
                return RequestResult.Ok;

            var (requestResult, authResult) = await AuthenticateAsync();
            // Only invalid credentials become Unauthenticated; a required password reset still
            // counts as Ok here.
            if (requestResult == RequestResult.Ok && authResult == AuthenticationResult.InvalidCredentials)
            {
                return RequestResult.Unauthenticated;
            }

            return requestResult;
        }

        /// <inheritdoc />
        public async Task<RequestResult> TestConnectionAsync()
        {
            // Always sends a new request, even when already authenticated, and a success also
            // replaces the client's Bearer token.
            var (requestResult, authResult) = await AuthenticateAsync();
            // authResult is null after a failed request, so only a 400 response reaches this
            // branch.
            if (authResult == AuthenticationResult.InvalidCredentials)
            {
                return RequestResult.Unauthenticated;
            }

            return requestResult;
        }

        public Task<(RequestResult, UserInfoDto)> GetUserInfoAsync() =>
            Task.FromResult<(RequestResult, UserInfoDto)>((RequestResult.ServiceRequestFailed, null));

        public Task<RequestResult> LogoutAsync() => Task.FromResult(RequestResult.Ok);

        public void Dispose()
        {
            // Only drops event subscribers; the HttpClient passed in is not disposed here.
            TokensChanged = null;
        }
    }
}
