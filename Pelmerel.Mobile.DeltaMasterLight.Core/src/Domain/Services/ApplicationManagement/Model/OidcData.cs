namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model
{
    /// <summary>
    /// Tokens and identity of an OIDC sign-in; stored as JSON in the key store under "{serverId}_oidc".
    /// </summary>
    public class OidcData
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string IdToken { get; set; }
        public string Username { get; set; }
        public string SystemId { get; set; }
    }
}
