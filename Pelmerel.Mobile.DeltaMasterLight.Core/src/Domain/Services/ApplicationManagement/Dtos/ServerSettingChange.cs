/*
 * Kind of change made to a stored server setting.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos
{
    public enum ServerSettingChange
    {
        Create,
        Update,
        Delete
    }
}
