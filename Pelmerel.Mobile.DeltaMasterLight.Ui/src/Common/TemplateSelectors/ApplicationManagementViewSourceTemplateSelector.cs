/*
 * Picks the RecyclerView cell layout for application-management tree items by the type of each
 * item's ModelObject. The layout resource id itself is used as the view type, so GetItemLayoutId
 * can return it unchanged.
 */
using Android.Runtime;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.TemplateSelectors;

[Register("pelmerel.mobile.deltamasterlight.ui.common.templateselectors.applicationmanagementviewsourcetemplateselector")]
public class ApplicationManagementViewSourceTemplateSelector : IMvxTemplateSelector
{
    private readonly IDictionary<Type, int> _mapping;

    public ApplicationManagementViewSourceTemplateSelector()
    {
        // Lookup is by exact runtime type, so a subclass of a listed view model finds no entry,
        // and each new item view model needs its own line here.
        _mapping = new Dictionary<Type, int>
        {
            { typeof(ServerEntryVm), Resource.Layout.applicationmanagement_server_cell },
            { typeof(ActivityIndicatorVm), Resource.Layout.applicationmanagement_activityindicator_cell },
            { typeof(ApplicationEntryVm), Resource.Layout.applicationmanagement_application_cell },
            { typeof(UrlApplicationEntryVm), Resource.Layout.applicationmanagement_urlapplication_cell },
            { typeof(LocalApplicationsEntryVm), Resource.Layout.applicationmanagement_localapplications_cell },
            { typeof(LocalApplicationEntryVm), Resource.Layout.applicationmanagement_localapplication_cell }
        };
    }

    public int GetItemViewType(object? forItemObject)
    {
        // An item that is not a TreeItem, or whose model type is unmapped, throws here as a null
        // reference or KeyNotFoundException.
        return (int)_mapping[(forItemObject as TreeItem)!.ModelObject.GetType()];
    }

    public int GetItemLayoutId(int fromViewType)
    {
        return fromViewType;
    }

    public int ItemTemplateId { get; set; }
}
