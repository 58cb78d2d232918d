using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos
{
    public class ServerSetting
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Host { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public ServerAuthType ServerAuthType { get; set; }
        public OidcData OidcData { get; set; }
        public string Tenant { get; set; }
        public string System { get; set; }

        public ServerSetting()
        {

        }
    }
}
