/*
 * Converts server settings between the DTO and the model in both directions. It copies the
 * connection, credential, tenant and system fields and hands the nested OIDC data to the OIDC
 * mappings. A null input returns null.
 */
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Mappings
{
    /// <summary>
    /// Provides methods to transform types used in different layers.
    /// </summary>
    public static class ServerSettingMapping
    {
        /// <summary>
        /// An absent OidcData stays null, because the OIDC mapping returns null for null.
        /// </summary>
        public static Model.ServerSetting MapServerSettingDtoToServerSetting(this ServerSetting settingDto)
        {
            if (settingDto is null)
                return null;

            // The auth type is converted by numeric cast, so the DTO and model enums must keep the
            // same underlying values; an unmatched number is carried over without error.
            return new Model.ServerSetting
            {
                Id = settingDto.Id,
                Name = settingDto.Name,
                Host = settingDto.Host,
                Username = settingDto.Username,
                Password = settingDto.Password,
                ServerAuthType = (Model.ServerAuthType)settingDto.ServerAuthType,
                OidcData = settingDto.OidcData.MapOidcDataDtoToOidcData(),
                Tenant = settingDto.Tenant,
                System = settingDto.System
            };
        }

        /// <summary>
        /// Only Host is copied; the model's BaseUri is derived from it on each read.
        /// </summary>
        public static ServerSetting MapServerSettingToServerSettingDto(this Model.ServerSetting setting)
        {
            if (setting is null)
                return null;

            return new ServerSetting
            {
                Id = setting.Id,
                Name = setting.Name,
                Host = setting.Host,
                Username = setting.Username,
                Password = setting.Password,
                ServerAuthType = (Dtos.ServerAuthType)setting.ServerAuthType,
                OidcData = setting.OidcData.MapOidcDataToOidcDataDto(),
                Tenant = setting.Tenant,
                System = setting.System
            };
        }
    }
}
