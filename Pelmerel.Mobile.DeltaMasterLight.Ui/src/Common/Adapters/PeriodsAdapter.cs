/*
 * Creates PeriodCell holders for a recycler view. Each holder gets its own binding context built
 * from the parent's context and the adapter's shared inflater holder, and keeps its view type as
 * Id.
 */
using Android.Views;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters
{
    public class PeriodsAdapter : BasicRecyclerAdapter
    {
        public PeriodsAdapter(IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {

        }

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Throws ArgumentNullException before the LayoutInflaterHolder dereference if the
            // adapter has no binding context.
            Guard.Against.Null(BindingContext, nameof(BindingContext));

            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            var itemView = InflateViewForHolder(parent, viewType, bindingContext);
            // Id keeps the view type so the cell knows which layout it was inflated from.
            return new PeriodCell(itemView, bindingContext) { Id = viewType };
        }
    }
}
