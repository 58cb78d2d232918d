/*
 * Shows one dashboard entry in the navigation bar list. The cell looks up its title view once and
 * binds that view's text to the item's Name. Color and typeface are not bound; the adapter sets
 * them from outside through SetTextStyle.
 */
using Android.Views;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.NavigationBar
{
    public class DashboardCell : MvxRecyclerViewHolder
    {
        private readonly DeltaTextView _dashboardTitle;

        public DashboardCell(View itemView, IMvxAndroidBindingContext context)
            : base(itemView, context)
        {
            _dashboardTitle = ItemView.FindViewById<DeltaTextView>(Resource.Id.NavigationBarDashboardsCollectionItemTitle)!;
            CreateBindings();
        }

        public void SetTextStyle(Android.Graphics.Color textColor, Android.Graphics.Typeface font)
        {
            _dashboardTitle.SetTextColor(textColor);
            _dashboardTitle.Typeface = font;
        }

        public void CreateBindings()
        {
            // DelayBind holds the binding set back until the cell gets a data context, so the Name
            // binding is applied only once an item is assigned.
            this.DelayBind(() =>
            {
                var bindingSet = this.CreateBindingSet<DashboardCell, KpiDashboardDto>();

                bindingSet.Bind(_dashboardTitle)
                    .To(vm => vm.Name);

                bindingSet.Apply();
            });
        }
    }
}
