using System;
using System.Linq;
using System.Net.Http;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement.DeltaAppService
{
    public static class DeltaAppServiceExtensions
    {
        /// <summary>
        /// Path of the server's API below the host (and the path the host may carry).
        /// </summary>
        public const string ApiPath = "api/";

        /// <summary>
        /// Headers on every server response: the server's version and the range of API versions
        /// it serves.
        /// </summary>
        public const string ApiVersionHeader = "X-Api-Version";
        public const string MinApiVersionHeader = "X-Api-Min-Version";
        public const string MaxApiVersionHeader = "X-Api-Max-Version";

        /// <summary>
        /// Resolves <paramref name="relativeUri"/> below the API path of the setting's base URI,
        /// e.g. host "example.com/public" and "users/authenticate" give
        /// https://example.com/public/api/users/authenticate.
        /// </summary>
        public static Uri GetApiUri(this ServerSetting setting, string relativeUri)
        {
            var baseUri = setting.BaseUri.AbsoluteUri;
            if (!baseUri.EndsWith("/"))
            {
                baseUri += "/";
            }

            return new Uri(new Uri(baseUri), ApiPath + relativeUri.TrimStart('/'));
        }

        /// <summary>
        /// Reads the version headers of a response; null when one is missing or unreadable.
        /// </summary>
        public static ServiceFeatures ReadApiVersion(this HttpResponseMessage response)
        {
            var version = ReadVersion(response, ApiVersionHeader);
            var minVersion = ReadVersion(response, MinApiVersionHeader);
            var maxVersion = ReadVersion(response, MaxApiVersionHeader);

            if (version == null || minVersion == null || maxVersion == null)
            {
                return null;
            }

            return new ServiceFeatures(version, minVersion, maxVersion);
        }

        private static Version ReadVersion(HttpResponseMessage response, string header)
        {
            if (response?.Headers.TryGetValues(header, out var values) != true)
            {
                return null;
            }

            return Version.TryParse(values.FirstOrDefault(), out var version) ? version : null;
        }
    }
}
