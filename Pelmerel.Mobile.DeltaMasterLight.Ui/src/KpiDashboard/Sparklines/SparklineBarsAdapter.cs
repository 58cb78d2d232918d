/*
 * Creates SparklineBarCell holders for the bar list and lays each holder out again after it is
 * bound, so a reused cell shows the new item's height.
 */
using Android.Views;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Sparklines
{
    public class SparklineBarsAdapter : MvvmCross.DroidX.RecyclerView.MvxRecyclerAdapter
    {
        public SparklineBarsAdapter(IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
        }

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(
            ViewGroup parent, int viewType)
        {
            // Throws when the adapter has no binding context, because its layout inflater holder
            // is needed for each holder's own context.
            Guard.Against.Null(BindingContext, nameof(BindingContext));

            var bindingContext =
                new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);

            var itemView = InflateViewForHolder(parent, viewType, bindingContext);

            // Each holder gets a fresh binding context, so the bindings of different bars stay
            // separate.
            return new SparklineBarCell(itemView, bindingContext) { Id = viewType };
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            (holder as SparklineBarCell)?.UpdateLayout();
        }
    }
}
