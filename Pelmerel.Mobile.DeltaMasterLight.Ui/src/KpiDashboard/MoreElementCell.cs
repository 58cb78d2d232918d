/*
 * View holder for a "more" row: a button whose background colour and command are bound, plus a
 * bottom margin on the row layout. A Space before the button indents it according to the tree
 * level. Because the indentation is applied in OnAttachedToWindow, DataContextChanged only sets a
 * flag, and the width is recomputed on the first attach after each new context.
 */
using System;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Plugin.Color.Platforms.Android;
using MvvmCross.Plugin.Color.Platforms.Android.Binding;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard
{
    [Register("pelmerel.mobile.deltamasterlight.ui.kpidashboard.moreelementcell")]
    class MoreElementCell : TypedMvxRecyclerViewHolder<MoreElementVm>
    {
        // Member fields
        public const string Id = "MoreElementCell";
        private LinearLayout _tableItem_MoreElement;
        private Button _moreBtn;
        private Space _moreElementsCellIndent;
        /// <summary>
        /// Set on every context change and cleared once the indent width has been applied.
        /// </summary>
        private bool _hasDataContextChanged;

        /// <summary>
        /// Width in dp: (TreeLevel - 3) × IndentationWidth. Level 3 gives 0, and level 5 gives
        /// twice IndentationWidth. Levels below 3 give a negative value, and with no context the
        /// result is 0.
        /// </summary>
        private int Indentation => (LastKnownDataContext?.TreeLevel - 3) * CommonViews.Ui.IndentationWidth ?? 0;

        public MoreElementCell(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            // Initialization of GUI components and savings
            _tableItem_MoreElement = itemView.FindViewById<LinearLayout>(Resource.Id.moreElementsCellLayout);
            _moreBtn = _tableItem_MoreElement.FindViewById<Button>(Resource.Id.moreElementsCellButton);
            _moreBtn.Typeface = CommonViews.Ui.RegularTypeFace;
            _moreElementsCellIndent = _tableItem_MoreElement.FindViewById<Space>(Resource.Id.moreElementsCellIndent);

            BindingContext.DataContextChanged += BindingContext_DataContextChanged;
            this.DelayBind(ComposeWithBindingSet);
        }

        // Initialize all bindings
        private void ComposeWithBindingSet()
        {
            var set = this.CreateBindingSet<MoreElementCell, MoreElementVm>();

            // If the colour cannot be resolved, the button falls back to gray.
            set.Bind(_moreBtn).For(g => g.BindBackgroundColor()).To(vm => vm.BackgroundColor)
                .WithConversion<ColorToColorConverter>().WithFallback(System.Drawing.Color.FromArgb(Color.Gray.ToArgb()).ToNativeColor());

            // BottomSpacing is in dp and converted to pixels for the margin.
            set.Bind(_tableItem_MoreElement).For(c => c.BindMarginBottom()).To(vm => vm.BottomSpacing).WithConversion<IntegerDpToPxConverter>();
            set.Bind(_moreBtn).To(vm => vm.SelectCommand);
            set.Apply();
        }

        private void BindingContext_DataContextChanged(object sender, EventArgs e)
        {
            _hasDataContextChanged = true;
        }

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            if (DataContext == null)
            {
                return;
            }

            // A negative indentation leaves the flag set, so the check runs again on the next
            // attach.
            if (_hasDataContextChanged && Indentation >= 0)
            {
                int indentationPx = (int)Util.GetPxFromDp(Indentation);
                // The width is written only when it differs, avoiding needless layout-parameter
                // changes on recycled rows.
                if ((_moreElementsCellIndent.LayoutParameters as LinearLayout.LayoutParams).Width != indentationPx)
                {
                    (_moreElementsCellIndent.LayoutParameters as LinearLayout.LayoutParams).Width = indentationPx;
                }

                _hasDataContextChanged = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes whether or not disposing is true.
            BindingContext.DataContextChanged -= BindingContext_DataContextChanged;
            base.Dispose(disposing);
        }
    }
}
