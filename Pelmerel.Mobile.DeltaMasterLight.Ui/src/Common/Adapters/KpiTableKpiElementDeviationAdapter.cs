using System;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters
{
    /// <summary>
    /// Looping pager of an element row's deviation values. Each cell gets the row's
    /// ChallengeHeights callback, so a change of a value's text size lets the row recheck its
    /// height.
    /// </summary>
    [Android.Runtime.Register("pelmerel.mobile.deltamasterlight.ui.common.adapters.kpitablekpielementdeviationadapter")]
    public class KpiTableKpiElementDeviationAdapter : LoopScrollRecyclerAdapter
    {
        public KpiTableKpiElementDeviationAdapter(IMvxAndroidBindingContext bindingContext, Action challengeHeights)
            : base(bindingContext)
        {
            ChallengeHeights = challengeHeights;
        }

        public Action ChallengeHeights { get; set; }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder, null);
            var itemView = InflateViewForHolder(parent, viewType, bindingContext);

            return new ElementDeviationValueCell(itemView, bindingContext);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Handed over before binding, so the first bound text size already reaches the row.
            if (holder is ElementDeviationValueCell cell)
            {
                cell.ChallengeHeights = ChallengeHeights;
            }

            base.OnBindViewHolder(holder, position);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ChallengeHeights = null;
            }
            base.Dispose(disposing);
        }
    }
}
