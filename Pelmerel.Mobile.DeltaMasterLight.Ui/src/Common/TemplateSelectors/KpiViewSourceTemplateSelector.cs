/*
 * Chooses the KPI dashboard section layout from the type of each TreeItem's ModelObject. It
 * returns the layout resource id as the view type, so the id maps back to itself as the layout id.
 */
using Android.Runtime;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.TemplateSelectors;

[Register("pelmerel.mobile.deltamasterlight.ui.common.templateselectors.kpiviewsourcetemplateselector")]
public class KpiViewSourceTemplateSelector : IMvxTemplateSelector
{
    private readonly IDictionary<Type, int> _mapping;

    public KpiViewSourceTemplateSelector()
    {
        _mapping = new Dictionary<Type, int>
        {
            { typeof(KpiVm), Resource.Layout.kpizelle_kpi_fragment },
            { typeof(StructuresVm), Resource.Layout.kpizelle_structures },
            { typeof(ElementsVm), Resource.Layout.kpizelle_elements },
            { typeof(SearchResultVm), Resource.Layout.kpizelle_search_result }
        };
    }

    public int GetItemViewType(object? forItemObject)
    {
        // Unlike the element selector, this one unwraps the item from a TreeItem first. A
        // non-TreeItem item or an unmapped model type throws.
        return (int)_mapping[(forItemObject as TreeItem)!.ModelObject.GetType()];
    }

    public int GetItemLayoutId(int fromViewType)
    {
        return fromViewType;
    }

    public int ItemTemplateId { get; set; }
}
