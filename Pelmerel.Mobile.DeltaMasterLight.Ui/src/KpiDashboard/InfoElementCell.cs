using System;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross;

namespace  Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard
{
    internal class InfoElementCell : TypedMvxRecyclerViewHolder<InfoElementVm>
    {
        public const string Id = "InfoElementCell";
        
        #region Controls and Values

        private LinearLayout _layout;
        private DeltaTextView _textLabel;
        private Space _indentationSpace;

        #endregion

        #region Properties

        /// <summary>
        /// Rows at tree level 3 or lower get no indentation. For example, TreeLevel 5 with an
        /// IndentationWidth of 10 gives 20 dp, and level 2 gives -10, which is rejected on attach.
        /// A missing data context makes the whole expression null, so it yields 0.
        /// </summary>
        private int Indentation => (LastKnownDataContext?.TreeLevel - 3) * Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews.Ui.IndentationWidth ?? 0;

        /// <summary>
        /// Set when a new view model arrives and cleared once its indentation has been applied.
        /// </summary>
        private bool _hasDataContextChanged;

        #endregion

        #region Constructors

        public InfoElementCell (View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            //Create Layout
            CreateLayout();

            //Set Subscriptions
            SetSubscriptions();

            //Create bindings. must be called with a delay from here.
            this.DelayBind(CreateBindings);
        }

        private void CreateLayout ()
        {
            _layout = ItemView.FindViewById<LinearLayout>(Resource.Id.kpi_dashboard_info_element_cell__layout);

            _textLabel =_layout.FindViewById<DeltaTextView>(Resource.Id.kpi_dashboard_info_element_cell__label);
            _textLabel.Typeface = Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews.Ui.RegularTypeFace;

            _indentationSpace = _layout.FindViewById<Space>(Resource.Id.kpi_dashboard_info_element_cell__spacer);
        }

        

        private void SetSubscriptions ()
        {
            // This handler is removed again in Dispose.
            BindingContext.DataContextChanged += BindingContext_DataContextChanged;
        }

        private void CreateBindings ()
        {
            MvxFluentBindingDescriptionSet<InfoElementCell, InfoElementVm> set = this.CreateBindingSet<InfoElementCell, InfoElementVm>();

            set.Bind(_textLabel).For(view => view.Text).To(vm => vm.Text);
            // BottomSpacing is in dp and is converted to pixels for the margin.
            set.Bind(_layout).For(c => c.BindMarginBottom()).To(vm => vm.BottomSpacing).WithConversion<IntegerDpToPxConverter>();
            
            set.Apply();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Always called before OnAttachedToWindow.
        /// It sets a boolean flag, so we know the indentation needs to be set.
        /// </summary>
        private void BindingContext_DataContextChanged (object sender, EventArgs e)
        {
            _hasDataContextChanged = true;
        }

        /// <summary>
        /// Applies the indentation of the cell after its data context has changed.
        /// </summary>
        public override void OnAttachedToWindow ()
        {
            base.OnAttachedToWindow();

            if (DataContext == null)
            {
                //Abort if no data context has been set
                return;
            }

            // A negative indentation leaves the previous width and keeps the flag set. Reattaching
            // without a new data context keeps the current width.
            if (!_hasDataContextChanged || Indentation < 0)
            {
                return;
            }

            //Calculate indentation in pixel
            int indentationInPixel = (int) Pelmerel.Mobile.Commons.Util.GetPxFromDp(Indentation);

            //Set indentation space
            if ((_indentationSpace.LayoutParameters as LinearLayout.LayoutParams)?.Width != indentationInPixel)
            {
                ((LinearLayout.LayoutParams)_indentationSpace.LayoutParameters).Width = indentationInPixel;
            }

            // Cleared only after the width has been applied, so a later attach with the same view
            // model does not recompute it.
            _hasDataContextChanged = false;
        }

        /// <summary>
        /// Called when the view is destroyed. <br/>
        /// This is also the place where all subscriptions are canceled.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            // Unsubscribes before base disposal, while BindingContext is still reachable.
            BindingContext.DataContextChanged -= BindingContext_DataContextChanged;
            base.Dispose(disposing);
        }

        #endregion
    }
}
