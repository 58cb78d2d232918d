// The database model was made with nullable reference types off: strings stay optional columns.
#nullable disable

using System;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model
{
    /// <summary>
    /// Model form of a server connection, mapped to and from the DTO by ServerSettingMapping.
    /// </summary>
    public class ServerSetting
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Host { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public Uri BaseUri { get { return new Uri("https://" + Host); } }
        public ServerAuthType ServerAuthType { get; set; }
        public OidcData OidcData { get; set; }
        public string Tenant { get; set; }
        public string System { get; set; }

        public ServerSetting()
        {
        }

    }
}
