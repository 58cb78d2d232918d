/*
 * Spaces sparkline bars evenly by giving every item the same left and right offsets during
 * RecyclerView's offset pass; the top and bottom offsets stay as the base class sets them.
 */
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Sparklines
{
    public class SparklineBarDecoration : RecyclerView.ItemDecoration
    {
        public int LeftMargin { get; set; }
        
        public int RightMargin { get; set; }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            base.GetItemOffsets(outRect, view, parent, state);

            outRect.Left = LeftMargin;
            outRect.Right = RightMargin;
        }
    }
}
