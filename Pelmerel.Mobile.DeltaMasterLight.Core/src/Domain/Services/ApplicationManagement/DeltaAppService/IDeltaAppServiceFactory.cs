/*
 * Builds one IDeltaAppService for one server setting; whoever receives it must dispose it.
 */
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService
{
    public interface IDeltaAppServiceFactory
    {
        IDeltaAppService Create(ServerSetting setting);
    }
}
