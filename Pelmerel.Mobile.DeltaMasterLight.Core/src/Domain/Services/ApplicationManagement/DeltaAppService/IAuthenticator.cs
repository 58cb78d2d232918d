using System;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService
{
    /// <summary>
    /// Signs the shared HttpClient of an <see cref="IDeltaAppService"/> in at the server.
    /// </summary>
    public interface IAuthenticator
    {
        event EventHandler TokensChanged;

        IDeltaAppService ParentService { get; set; }

        Task<(RequestResult result, AuthenticationResult?)> AuthenticateAsync();

        /// <summary>
        /// Signs in only when there is no valid sign-in yet.
        /// </summary>
        Task<RequestResult> AuthenticateIfRequiredAsync();

        Task<RequestResult> TestConnectionAsync();

        Task<(RequestResult, UserInfoDto)> GetUserInfoAsync();

        Task<RequestResult> LogoutAsync();
    }
}
