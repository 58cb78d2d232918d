/*
 * Builds StructureFilterEntryCell holders for a recycler view. Every holder gets a fresh binding
 * context sharing the adapter's inflater holder, so each row binds to its own item; the view type
 * only selects the layout to inflate.
 */
using MvvmCross.DroidX.RecyclerView;
using Android.Runtime;
using Android.Views;
using Android.App;
using Pelmerel.Mobile.DeltaMasterLight.Ui.StructureFilter;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters
{
    [Register("pelmerel.mobile.deltamasterlight.ui.common.adapters.structurefilterstableviewsourceadapter")]
    public class StructureFiltersTableViewSourceAdapter : MvxRecyclerAdapter
    {
        public StructureFiltersTableViewSourceAdapter(IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
        }

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // One binding context per holder lets each recycled row rebind without affecting other
            // rows.
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);

            var itemView = InflateViewForHolder(parent, viewType, bindingContext);
            // Every view type produces the same cell class; only the inflated layout differs.
            return new StructureFilterEntryCell(itemView, bindingContext);
        }
    }
}
