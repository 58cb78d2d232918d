namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos
{
    /// <summary>
    /// Tokens and identity of an OIDC sign-in.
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
