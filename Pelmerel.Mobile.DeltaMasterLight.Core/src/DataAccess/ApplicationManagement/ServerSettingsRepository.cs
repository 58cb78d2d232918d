/*
 * Stores server settings in the database context, but keeps passwords and OIDC data in a key store
 * keyed by the setting's Id. Reads load rows from the context, then fill Password and OidcData
 * from the key store. Writes call SaveChanges first and then write the key-store entries under the
 * Id the setting then carries. One lock object serializes access to the context and the key store
 * within an instance.
 */
using Ardalis.GuardClauses;
using Pelmerel.Mobile.Commons.Core.Security;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement
{
    public class ServerSettingsRepository : IServerSettingsRepository
    {
        private readonly DeltaAppContext _dbContext;
        private readonly IKeyStore _keyStore;
        private readonly object _lock = new();

        public ServerSettingsRepository(DeltaAppContext dbContext, IKeyStore keyStore)
        {
            _dbContext = Guard.Against.Null(dbContext);
            _keyStore = Guard.Against.Null(keyStore);
        }

        public IEnumerable<ServerSetting> GetServerSettings()
        {
            lock (_lock)
            {
                // Loads every row into an array before the key-store lookups fill in each one.
                var servers = _dbContext.ServerSettings.ToArray();

                foreach (var server in servers)
                    MapKeyStoreSettings(server);

                return servers;
            }
        }

        public void CreateOrUpdate(ServerSetting setting)
        {
            Guard.Against.Null(setting);

            lock (_lock)
            {
                // An empty Id marks a setting that has never been saved, so it is added instead of
                // updated.
                if (setting.Id == Guid.Empty)
                {
                    _dbContext.Add(setting);
                }
                else
                {
                    // Searches all rows in memory. An unknown Id throws, and so would duplicate
                    // Ids through SingleOrDefault.
                    var oldSetting = _dbContext.ServerSettings.ToArray().SingleOrDefault(s => s.Id == setting.Id);
                    if (oldSetting == null)
                        throw new InvalidOperationException();

                    // Only these columns are copied; Password and OidcData are written to the key
                    // store below.
                    oldSetting.Name = setting.Name;
                    oldSetting.Host = setting.Host;
                    oldSetting.Username = setting.Username;
                    oldSetting.ServerAuthType = setting.ServerAuthType;
                    oldSetting.Tenant = setting.Tenant;
                    oldSetting.System = setting.System;

                    _dbContext.Update(oldSetting);
                }
                _dbContext.SaveChanges();

                // save to key store
                if (setting.Password != null)
                    _keyStore.AddKey(setting.Id.ToString(), setting.Password);
                
                // A null Password leaves the stored password as it was, but null OidcData deletes
                // the stored OIDC entry.
                SaveOidcData(setting);
            }
        }

        public ServerSetting GetServerSetting(Guid id)
        {
            lock (_lock)
            {
                var setting = _dbContext.ServerSettings.ToArray().SingleOrDefault(s => s.Id == id);

                if (setting == null)
                    return null;

                MapKeyStoreSettings(setting);
                return setting;
            }
        }

        public void DeleteServerSetting(Guid id)
        {
            // Unknown ids return quietly; the loaded entity is then removed from the context.
            var setting = GetServerSetting(id);

            if (setting == null)
                return;

            lock (_lock)
            {
                _dbContext.Remove(setting);
                _dbContext.SaveChanges();
                // Both key-store entries, the password under the bare Id and the OIDC data under
                // the suffixed key, are removed with the row.
                _keyStore.RemoveKey(setting.Id.ToString());
                _keyStore.RemoveKey(GetOidcDataKey(setting));
            }
        }

        public void SaveOidcData(ServerSetting setting)
        {
            Guard.Against.Null(setting);

            var key = GetOidcDataKey(setting);

            lock (_lock)
            {
                if (setting.OidcData == null)
                {
                    _keyStore.RemoveKey(key);
                    return;
                }

                var data = JsonConvert.SerializeObject(setting.OidcData);
                if (!string.IsNullOrEmpty(data))
                    _keyStore.AddKey(key, data);
            }
        }

        private void MapKeyStoreSettings(ServerSetting setting)
        {
            setting.Password = _keyStore.GetValue(setting.Id.ToString());

            var oidcData = _keyStore.GetValue(GetOidcDataKey(setting));
            // A missing or empty key-store value yields null OidcData rather than a deserialized
            // empty object.
            setting.OidcData = string.IsNullOrEmpty(oidcData) ? null : JsonConvert.DeserializeObject<OidcData>(oidcData);
        }

        /// <summary>
        /// Adds a suffix to the Id so the OIDC entry never collides with the password entry, which
        /// uses the bare Id string.
        /// </summary>
        private static string GetOidcDataKey(ServerSetting setting) => $"{setting.Id}_oidc";
    }
}
