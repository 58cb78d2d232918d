/*
 * Carries the API settings as its single property.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService
{
    public class BootstrapDataDto
    {
        public ApiSettingsDto ApiSettings { get; set; }
    }
}
