using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient.Browser;
using Microsoft.Maui.ApplicationModel;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement.DeltaAppService
{
    /// <summary>
    /// The browser step of the OIDC sign-in and sign-out: shows the provider's page in the device's
    /// browser and returns the provider's redirect to the app (deltaappauth://deltaapp?...).
    /// The redirect is read by following the start URL's redirects with an HttpClient, which
    /// works with a provider that approves at once; a page that waits for user input gives an
    /// error result.
    /// </summary>
    public class OidcAuthBrowser : IBrowser
    {
        private const int MaxRedirects = 10;

        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            await Microsoft.Maui.ApplicationModel.Browser.OpenAsync(new Uri(options.StartUrl), BrowserLaunchMode.External);

            try
            {
                using var handler = new HttpClientHandler { AllowAutoRedirect = false };
                using var client = new HttpClient(handler) { Timeout = options.Timeout };
                var url = new Uri(options.StartUrl);
                for (var i = 0; i < MaxRedirects; i++)
                {
                    using var response = await client.GetAsync(url, cancellationToken);
                    var location = response.Headers.Location;
                    if (location == null)
                    {
                        return new BrowserResult
                        {
                            ResultType = BrowserResultType.UnknownError,
                            Error = $"The sign-in page did not redirect (Response Status Code={(int)response.StatusCode})."
                        };
                    }

                    if (location.OriginalString.StartsWith(options.EndUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        return new BrowserResult { ResultType = BrowserResultType.Success, Response = location.OriginalString };
                    }

                    url = location.IsAbsoluteUri ? location : new Uri(url, location);
                }

                return new BrowserResult { ResultType = BrowserResultType.UnknownError, Error = "Too many redirects." };
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                return new BrowserResult { ResultType = BrowserResultType.UserCancel, Error = "Canceled." };
            }
            catch (TaskCanceledException)
            {
                return new BrowserResult { ResultType = BrowserResultType.Timeout, Error = "Timeout." };
            }
            catch (Exception e)
            {
                return new BrowserResult { ResultType = BrowserResultType.HttpError, Error = e.Message };
            }
        }
    }
}
