/*
 * Translates the service layer's request result enum into the DTO enum. Nine cases pair members by
 * matching names. Any value without a case throws InvalidEnumArgumentException, including a member
 * added to the service enum later or an undefined number cast to it.
 */
using System.ComponentModel;
using ServiceRequestResult = Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService.RequestResult;
using ServiceRequestResultDto = Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos.RequestResult;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Mappings
{
    /// <summary>
    /// Holds the conversion as an extension method, so callers write
    /// result.MapServiceRequestResult().
    /// </summary>
    public static class RequestResultMapping
    {
        /// <summary>
        /// Converts the <see cref="Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService.RequestResult"/> to the <see cref="Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos.RequestResult"/>.
        /// </summary>
        /// <param name="result">The pure service request result.</param>
        /// <returns>The service request result as transport type.</returns>
        public static ServiceRequestResultDto MapServiceRequestResult(this ServiceRequestResult result)
        {
            // Each member is mapped by name, not by a numeric cast, so the two enums don't need to
            // share underlying values or ordering.
            switch (result)
            {
                case ServiceRequestResult.Ok:
                    return ServiceRequestResultDto.Ok;
                case ServiceRequestResult.NoNetwork:
                    return ServiceRequestResultDto.NoNetwork;
                case ServiceRequestResult.ServiceRequestFailed:
                    return ServiceRequestResultDto.ServiceRequestFailed;
                case ServiceRequestResult.Unauthenticated:
                    return ServiceRequestResultDto.Unauthenticated;
                case ServiceRequestResult.ApiVersionIncompatible:
                    return ServiceRequestResultDto.ApiVersionIncompatible;
                case ServiceRequestResult.TenantNotFound:
                    return ServiceRequestResultDto.TenantNotFound;
                case ServiceRequestResult.SystemNotFound:
                    return ServiceRequestResultDto.SystemNotFound;
                case ServiceRequestResult.LoginExpired:
                    return ServiceRequestResultDto.LoginExpired;
                case ServiceRequestResult.Canceled:
                    return ServiceRequestResultDto.Canceled;
                // For example, (ServiceRequestResult)999 reaches here. The single-string
                // constructor uses "result" as the message text.
                default:
                    throw new InvalidEnumArgumentException(nameof(result));
            }
        }
    }
}
