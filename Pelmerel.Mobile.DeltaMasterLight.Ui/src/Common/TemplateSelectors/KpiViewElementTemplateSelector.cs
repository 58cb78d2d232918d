/*
 * Chooses the KPI element cell layout from the item's own runtime type, with the layout resource
 * id serving both as view type and as layout id.
 */
using Android.Runtime;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.TemplateSelectors;

[Register("pelmerel.mobile.deltamasterlight.ui.common.templateselectors.kpiviewelementtemplateselector")]
public class KpiViewElementTemplateSelector : IMvxTemplateSelector
{
    private readonly IDictionary<Type, int> _mapping;

    public KpiViewElementTemplateSelector()
    {
        _mapping = new Dictionary<Type, int>
        {
            { typeof(StructureVm), Resource.Layout.kpizelle_structure },
            { typeof(ElementVm), Resource.Layout.kpizelle_element },
            { typeof(DummyElementVm), Resource.Layout.kpizelle_kpi_dummy },
            { typeof(MoreElementVm), Resource.Layout.kpizelle_kpi_group_show_more },
            { typeof(InfoElementVm), Resource.Layout.kpizelle_info_item }
        };
    }

    public int GetItemViewType(object? forItemObject)
    {
        // This is an exact type lookup: a null item or an unmapped type throws instead of falling
        // back to a default cell.
        return _mapping[forItemObject!.GetType()];
    }

    public int GetItemLayoutId(int fromViewType)
    {
        return fromViewType;
    }

    public int ItemTemplateId { get; set; }
}
