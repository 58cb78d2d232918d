/*
 * Outcome of a sign-in, returned beside the RequestResult from AuthenticateAsync.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService
{
    public enum AuthenticationResult
    {
        Ok,
        PasswordResetRequired,
        InvalidCredentials
    }
}
