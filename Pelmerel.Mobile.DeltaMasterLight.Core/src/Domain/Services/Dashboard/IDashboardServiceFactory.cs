/*
 * Creates dashboard services from a database path and returns each one paired with an init result,
 * with a nullable service.
 */
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard;

public interface IDashboardServiceFactory
{
    Task<(DashboardInitResult InitResult, IDashboardService? Service)> CreateServiceAsync(string path, bool useCaching, string cacheId);
    /// <summary>
    /// The editing variant takes only the path and returns an IDashboardEditingService, which adds
    /// transactions.
    /// </summary>
    Task<(DashboardInitResult InitResult, IDashboardEditingService? Service)> CreateServiceForEditingAsync(string path);
}
