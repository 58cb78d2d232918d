using Android.Runtime;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.TemplateSelectors;

/// <summary>
/// Chooses a row layout from the runtime type of the model object wrapped in each tree item.
/// </summary>
[Register("pelmerel.mobile.deltamasterlight.ui.common.templateselectors.applicationmanagementviewsourcetemplateselector")]
public class ApplicationManagementViewSourceTemplateSelector : IMvxTemplateSelector
{
    private readonly IDictionary<Type, int> _mapping;

    public ApplicationManagementViewSourceTemplateSelector()
    {
        // Each number serves both as the view type and as the layout id returned by
        // GetItemLayoutId. Lookup is by exact type, so subclasses of these view models are not
        // matched.
        _mapping = new Dictionary<Type, int>
        {
            { typeof(ServerEntryVm), 2131427400 },
            { typeof(ActivityIndicatorVm), 2131427396 },
            { typeof(ApplicationEntryVm), 2131427397 },
            { typeof(UrlApplicationEntryVm), 2131427401 },
            { typeof(LocalApplicationsEntryVm), 2131427399 },
            { typeof(LocalApplicationEntryVm), 2131427398 }
        };
    }

    public int GetItemViewType(object? forItemObject)
    {
        // A non-TreeItem item throws NullReferenceException. An unmapped model type throws
        // KeyNotFoundException.
        return (int)_mapping[(forItemObject as TreeItem)!.ModelObject.GetType()];
    }

    public int GetItemLayoutId(int fromViewType)
    {
        return fromViewType;
    }

    public int ItemTemplateId { get; set; }
}
