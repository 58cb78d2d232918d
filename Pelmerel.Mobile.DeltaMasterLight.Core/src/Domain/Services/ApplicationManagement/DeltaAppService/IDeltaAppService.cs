using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService
{
    /// <summary>
    /// Client of one DeltaApp server, built for one server setting. Signs in through its
    /// authenticator when a call needs it.
    /// </summary>
    public interface IDeltaAppService : IDisposable
    {
        /// <summary>
        /// Raised when the authenticator got new tokens or dropped them.
        /// </summary>
        event EventHandler TokensChanged;

        /// <summary>
        /// Reads the server's API settings; needs no sign-in.
        /// </summary>
        Task<(RequestResult, ApiSettingsDto)> GetApiSettingsAsync();

        Task<RequestResult> TestConnectionAsync();

        Task<(RequestResult, AuthenticationResult?)> AuthenticateAsync();

        Task<RequestResult> LogoutAsync();

        Task<(RequestResult, UserInfoDto)> GetUserInfoAsync();

        Task<(RequestResult, IEnumerable<ApplicationDto>)> GetApplicationsAsync();

        Task<(RequestResult, IEnumerable<UrlApplicationDto>)> GetUrlApplicationsAsync();

        /// <summary>
        /// Downloads the offline data of an application to a temporary file and returns its path.
        /// </summary>
        Task<(RequestResult, string)> GetOfflineDataAsync(Guid publishedApplicationId);

        /// <summary>
        /// Takes over the features the server reported; null (no version in the response) keeps
        /// the known ones.
        /// </summary>
        void UpdateAvailableServiceFeatures(ServiceFeatures serviceFeatures);
    }
}
