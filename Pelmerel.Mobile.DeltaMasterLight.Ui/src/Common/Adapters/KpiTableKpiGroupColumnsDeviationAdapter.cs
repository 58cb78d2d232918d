/*
 * Feeds a looping horizontal list of KPI deviation values. It inherits the padded-item handling
 * and position correction of LoopScrollRecyclerAdapter and creates a KpiDeviationValueCell for
 * every position, all sharing one layout.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters
{
    [Android.Runtime.Register("pelmerel.mobile.deltamasterlight.ui.common.adapters.kpitablekpigroupcolumnsdeviationadapter")]
    public class KpiTableKpiGroupColumnsDeviationAdapter : LoopScrollRecyclerAdapter
    {
        public KpiTableKpiGroupColumnsDeviationAdapter(IMvxAndroidBindingContext bindingContext)
            : base(bindingContext) { }


        #region MvxRecyclerAdapter overrides

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder, null);
            var itemView = InflateViewForHolder(parent, viewType, bindingContext);

            return new KpiDeviationValueCell(itemView, bindingContext);
        }



        /// <summary>
        /// Binding is left to the base adapter; a holder that is not a KpiDeviationValueCell
        /// reaches it as null.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var hh = holder as KpiDeviationValueCell;
            var kpi = hh?.LastKnownDataContext;

            base.OnBindViewHolder(hh, position);
        }


        /// <summary>
        /// Every position reports the same layout id, which OnCreateViewHolder inflates without
        /// checking the view type.
        /// </summary>
        public override int GetItemViewType(int position) => Resource.Layout.kpizelle_kpi_abweichung_value;
        #endregion
    }
}
