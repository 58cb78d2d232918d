/*
 * Adapter for the navigation bar's dashboard list. It inflates the single known cell layout for
 * each holder, giving each one its own binding context. After the base binding step, it pushes the
 * adapter's current TextColor and TextFont onto the cell, so styling comes from the adapter rather
 * than from the item data.
 */
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.NavigationBar
{
    public class DashboardsCollectionAdapter : MvxRecyclerAdapter
    {
        public DashboardsCollectionAdapter(IMvxAndroidBindingContext bindingContext)
            : base(bindingContext)
        {
        }

        public Color TextColor { get; set; }

        public Typeface TextFont { get; set; }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder, null);
            var itemView = InflateViewForHolder(parent, viewType, bindingContext);

            switch (viewType)
            {
                case Resource.Layout.NavigationBarDashboardsCollectionItem:
                    return new DashboardCell(itemView, bindingContext);
            }

            // viewType is compared as a layout resource id; any layout other than the dashboard
            // item has no matching cell and ends here.
            throw new System.ArgumentException($"Unknown view type: {viewType}", nameof(viewType));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            if (holder is DashboardCell dashboardCell)
            {
                // This runs on every bind, including for recycled holders, so a cell takes
                // whatever style the adapter held when it was last bound.
                dashboardCell.SetTextStyle(TextColor, TextFont);
            }
        }
    }
}
