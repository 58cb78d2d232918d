using System.Collections.Generic;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    /// <summary>
    /// A view model that holds KPI values and can be drilled into: a value group, or an element of
    /// a drill. Drilled values read their parent's values through it.
    /// </summary>
    public interface IValueContainerVm
    {
        IDictionary<KpiValueIdDto, KpiValueBaseVm> Values { get; }
    }
}
