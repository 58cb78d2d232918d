/*
 * User info returned by the server management service; it holds only the name.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos
{
    public class UserInfo
    {
        public string Name { get; set; }
    }
}
