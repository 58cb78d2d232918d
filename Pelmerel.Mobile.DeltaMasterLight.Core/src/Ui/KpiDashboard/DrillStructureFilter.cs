/*
 * Pairs a drill structure filter DTO with the element name shown for it; ElementVm.AddToFilter
 * fills both from one structure element.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    public class DrillStructureFilter
    {
        public KpiDrillStructureFilterDto FilterDto { get; set; }
        public string ElementName { get; set; }
    }
}
