/*
 * Holds the JSON body returned by a successful authentication request; deserializing fails if the
 * token or the password-reset flag is missing.
 */
using Newtonsoft.Json;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement.DeltaAppService
{
    public class AuthenticationDto
    {
        [JsonProperty(Required = Required.Always)]
        public string Token { get; set; }

        [JsonProperty(Required = Required.Always)]
        public bool IsPasswordResetRequired { get; set; }
    }
}
