/*
 * Result codes returned alongside the service by the IDashboardServiceFactory creation methods.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;

public enum DashboardInitResult
{
    Ok,
    InvalidModel,
    IncompatibleModel,
    InvalidStructureElements
}
