/*
 * Creates KpiValueGroupCell holders for a looping recycler adapter. Each holder gets its own
 * binding context sharing the adapter's inflater holder, and stores its view type as Id.
 */
using Android.Views;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters
{
    public class ValueGroupsAdapter : LoopScrollRecyclerAdapter
    {
        public ValueGroupsAdapter(IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
        }

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Throws ArgumentNullException if the adapter has no binding context yet.
            Guard.Against.Null(BindingContext, nameof(BindingContext));

            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            var itemView = InflateViewForHolder(parent, viewType, bindingContext);
            // Id keeps the view type that chose the inflated layout.
            return new KpiValueGroupCell(itemView, bindingContext) { Id = viewType };
        }
    }
}
