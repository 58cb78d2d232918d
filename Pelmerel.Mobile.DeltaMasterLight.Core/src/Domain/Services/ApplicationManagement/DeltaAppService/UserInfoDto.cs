/*
 * User info returned by the authenticator; it holds only the name.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService
{
    public class UserInfoDto
    {
        public string Name { get; set; }
    }
}
