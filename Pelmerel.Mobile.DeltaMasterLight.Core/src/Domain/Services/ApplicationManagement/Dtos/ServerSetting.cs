using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos
{
    ///<summary>
    /// A server setting as returned from the REST API, and used by the data access layer of the app.
    ///</summary>
    public class ServerSetting
    {
        ///<summary>
        /// ID of the server setting.
        ///</summary>
        public Guid Id { get; set; }

        ///<summary>
        /// Friendly name for server settting.
        ///</summary>
        public string Name { get; set; }

        ///<summary>
        /// Host of server.
        ///</summary>
        public string Host { get; set; }

        ///<summary>
        /// Username - only used for basic auth.
        ///</summary>
        public string Username { get; set; }

        ///<summary>
        /// Password - only used for basic auth
        ///</summary>
        public string Password { get; set; }

        /// <summary>
        /// Selects how the app signs in to this server; when a row has no stored value, the local
        /// database supplies Basic.
        /// </summary>
        public ServerAuthType ServerAuthType { get; set; }

        /// <summary>
        /// Sign-in data for the OIDC mode; it is not mapped to the local database, so it is held in
        /// memory only.
        /// </summary>
        public OidcData OidcData { get; set; }

        ///<summary>
        /// Tenant for which the settings are valid.
        ///</summary>
        public string Tenant { get; set; }

        public string System { get; set; } 

        public ServerSetting()
        {

        }

    }
}
