/*
 * Holds API settings and classifies the authentication mode by an exact, case-sensitive string
 * match.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService
{
    public class ApiSettingsDto
    {
        public string AuthenticationMode { get; set; }
        public string IdpProductName { get; set; }
        public string ClientId { get; set; }
        public string AuthorityUrl { get; set; }
        public string SubPath { get; set; }

        public bool IsInternalAuth => AuthenticationMode == "Internal";
        public bool IsIdsAuth => AuthenticationMode == "IdentityServer";

        /// <summary>
        /// True only in IdentityServer mode when both the authority URL and the client ID are
        /// non-empty; Internal mode always gives false.
        /// </summary>
        public bool IsValidIdsSetting() => IsIdsAuth
                                           && !string.IsNullOrEmpty(AuthorityUrl) 
                                           && !string.IsNullOrEmpty(ClientId);
    }
}
