using System;
using System.Collections.Generic;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement
{
    /// <summary>
    /// Stored server settings; password and OIDC data are kept in the key store.
    /// </summary>
    public interface IServerSettingsRepository
    {
        IEnumerable<ServerSetting> GetServerSettings();

        void CreateOrUpdate(ServerSetting setting);

        ServerSetting GetServerSetting(Guid id);

        void DeleteServerSetting(Guid id);

        void SaveOidcData(ServerSetting setting);
    }
}
