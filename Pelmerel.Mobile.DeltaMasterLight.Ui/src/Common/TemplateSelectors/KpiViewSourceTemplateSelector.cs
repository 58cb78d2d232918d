using Android.Runtime;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.TemplateSelectors;

/// <summary>
/// Chooses a layout from the model type inside each TreeItem.
/// </summary>
[Register("pelmerel.mobile.deltamasterlight.ui.common.templateselectors.kpiviewsourcetemplateselector")]
public class KpiViewSourceTemplateSelector : IMvxTemplateSelector
{
    private readonly IDictionary<Type, int> _mapping;

    public KpiViewSourceTemplateSelector()
    {
        // Each number is both the view type and the layout id that GetItemLayoutId hands back.
        _mapping = new Dictionary<Type, int>
        {
            { typeof(KpiVm), 2131427390 },
            { typeof(StructuresVm), 2131427392 },
            { typeof(ElementsVm), 2131427391 },
            { typeof(SearchResultVm), 2131427506 }
        };
    }

    public int GetItemViewType(object? forItemObject)
    {
        // Items must be TreeItems with a mapped model type. Otherwise this throws.
        return (int)_mapping[(forItemObject as TreeItem)!.ModelObject.GetType()];
    }

    public int GetItemLayoutId(int fromViewType)
    {
        return fromViewType;
    }

    public int ItemTemplateId { get; set; }
}
