/*
 * RecyclerView adapter for the application-management tree. OnCreateViewHolder maps each row
 * layout id to its view holder class. After the standard binding, OnBindViewHolder hands the
 * RecyclerView the adapter is attached to over to application rows. That list is remembered only
 * if it is a DeltaMvxRecyclerView, and it is forgotten on detach or disposal, so application rows
 * may receive null.
 */
using System;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Ui.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters
{
    /// <summary>
    /// Adapter of the file list (servers, their applications, the local applications); the view
    /// types are the row layouts of ApplicationManagementViewSourceTemplateSelector.
    /// </summary>
    [Android.Runtime.Register("pelmerel.mobile.deltamasterlight.ui.common.adapters.applicationmanagementtablesourceadapter")]
    public class ApplicationManagementTableSourceAdapter : MvxRecyclerAdapter
    {
        /// <summary>
        /// The list this adapter is set on; application rows disable it while they are busy.
        /// </summary>
        private DeltaMvxRecyclerView _recyclerView;

        public ApplicationManagementTableSourceAdapter(IMvxAndroidBindingContext bindingContext)
            : base(bindingContext)
        {
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            // The as-cast yields null for any other RecyclerView type, and application rows then
            // receive null.
            _recyclerView = recyclerView as DeltaMvxRecyclerView;
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            // Only the list this adapter remembered is cleared; detaching from any other list
            // leaves the reference as it is.
            if (_recyclerView == recyclerView)
            {
                _recyclerView = null;
            }
            base.OnDetachedFromRecyclerView(recyclerView);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each holder gets its own binding context on the parent's context and shares the
            // adapter's layout inflater holder. It starts with no data context; the row's item is
            // set when the holder is bound.
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext?.LayoutInflaterHolder, null);
            var itemView = InflateViewForHolder(parent, viewType, bindingContext);

            // viewType is the layout resource id itself, so every layout the template selector can
            // return needs a case here.
            switch (viewType)
            {
                case Resource.Layout.applicationmanagement_server_cell:
                    return new ServerEntryCell(itemView, bindingContext);
                case Resource.Layout.applicationmanagement_activityindicator_cell:
                    return new ActivityIndicatorCell(itemView, bindingContext);
                case Resource.Layout.applicationmanagement_application_cell:
                    return new ApplicationEntryCell(itemView, bindingContext);
                case Resource.Layout.applicationmanagement_urlapplication_cell:
                    return new UrlApplicationEntryCell(itemView, bindingContext);
                case Resource.Layout.applicationmanagement_localapplications_cell:
                    return new LocalApplicationsEntryCell(itemView, bindingContext);
                case Resource.Layout.applicationmanagement_localapplication_cell:
                    return new LocalApplicationEntryCell(itemView, bindingContext);
                default:
                    // An unknown layout id throws at once instead of producing a row without a
                    // holder.
                    throw new ArgumentOutOfRangeException(nameof(viewType), viewType,
                                                          "Not registered type: " + viewType.ToString());
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The base sets the holder's data context to the item at this position first, so the
            // application row creates its bindings against the current item.
            base.OnBindViewHolder(holder, position);

            if (holder is ApplicationEntryCell applicationEntryCell)
            {
                applicationEntryCell.ParentCalledCreateBindings(_recyclerView);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _recyclerView = null;
                // Drops the adapter's reference to the template selector on disposal.
                ItemTemplateSelector = null;
            }
            base.Dispose(disposing);
        }
    }
}
