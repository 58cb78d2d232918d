/*
 * Copies OIDC token data between the model type and the DTO type, field by field: access, refresh
 * and ID tokens, username and system id. Both directions turn null into null. Callers such as the
 * server-setting mappings can therefore pass an absent value through without checking it first.
 */
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using Dto = Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using Model = Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Mappings
{
    /// <summary>
    /// Provides methods to transform types used in different layers.
    /// </summary>
    public static class OidcDataMapping
    {
        /// <summary>
        /// As an extension method it can be called on a null receiver, which returns null instead
        /// of throwing.
        /// </summary>
        public static OidcData MapOidcDataToOidcDataDto(this Model.OidcData oidcData)
        {
            if (oidcData is not null) {
                return new OidcData
                {
                    AccessToken = oidcData.AccessToken,
                    RefreshToken = oidcData.RefreshToken,
                    IdToken = oidcData.IdToken,
                    Username = oidcData.Username,
                    SystemId = oidcData.SystemId
                };
            }
            else
                return null;
        }
        /// <summary>
        /// Builds a new model instance, so reassigning its properties later doesn't change the DTO
        /// it came from.
        /// </summary>
        public static Model.OidcData MapOidcDataDtoToOidcData(this OidcData oidcDataDto)
        {
            if (oidcDataDto is not null)
            {
                return new Model.OidcData
                {
                    AccessToken = oidcDataDto.AccessToken,
                    RefreshToken = oidcDataDto.RefreshToken,
                    IdToken = oidcDataDto.IdToken,
                    Username = oidcDataDto.Username,
                    SystemId = oidcDataDto.SystemId
                };
            }
            else
                return null;
        }
    }
}
