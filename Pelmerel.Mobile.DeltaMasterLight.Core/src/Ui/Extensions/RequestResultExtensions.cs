/*
 * Turns a failed request result into a localized message. ApplicationEntryVm shows it as the alert
 * text when an application cannot be loaded and no local copy exists.
 */
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using static Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos.RequestResult;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Extensions
{
    public static class RequestResultExtensions
    {
        /// <summary>
        /// Returns a simple representation for the <see cref="RequestResult"/> instance.
        /// </summary>
        /// <param name="requestResult">The request result.</param>
        /// <returns>Simple representation for <see cref="RequestResult"/>.</returns>
        public static string GetDisplayTextForErroneousResult(this RequestResult requestResult)
        {
            // Each listed error maps to its own localized string. Ok yields an empty string
            // because it is not an error, and any unlisted value falls through to an empty string
            // too, so an unmapped failure shows an alert with no message text.
            switch (requestResult)
            {
                case NoNetwork:
                    return Strings.NoNetwork;
                case ServiceRequestFailed:
                    return Strings.ConnectionError;
                case Unauthenticated:
                    return Strings.AuthenticationError;
                case ApiVersionIncompatible:
                    return Strings.ApiVersionIncompatibleError;
                case TenantNotFound:
                    return Strings.TenantNotFound;
                case SystemNotFound:
                    return Strings.SystemNotFound;
                case LoginExpired:
                    return Strings.LoginExpired;
                case Canceled:
                    return Strings.Canceled;
                case Ok:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }
    }
}
