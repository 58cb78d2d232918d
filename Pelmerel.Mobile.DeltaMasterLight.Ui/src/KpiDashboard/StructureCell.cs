/*
 * Holds one row of a structure list in a RecyclerView and binds it to a structure view model. The
 * constructor looks up the child views once and defers the bindings until a data context arrives.
 * The bindings cover the label text, the label background colour and three click areas that run
 * sort commands. A bound leading constant from the view model goes through a property setter that
 * resizes the deviation click area. The label indent is worked out from the tree level and applied
 * only when the row attaches to the window after its data context has changed.
 */
using System;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Plugin.Color.Platforms.Android.Binding;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common;
using Android.Views;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Extensions;
using AndroidX.ConstraintLayout.Widget;
using Android.Widget;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard
{
    [Android.Runtime.Register("pelmerel.mobile.deltamasterlight.ui.kpidashboard.structurecell")]
    internal class StructureCell : TypedMvxRecyclerViewHolder<StructureVm>
    {
        #region Properties
        /// <summary>
        /// Indent in dp, counted from tree level 2. For example, TreeLevel 2 gives 0 and TreeLevel
        /// 4 gives twice IndentationWidth. A null DataContext gives 0, and levels below 2 give a
        /// negative value that OnAttachedToWindow ignores.
        /// </summary>
        private int Indentation => (DataContext?.TreeLevel - 2) * CommonViews.Ui.IndentationWidth ?? 0;

        #endregion

        #region Constants
        public const string Id = "StructureCell";
        #endregion

        #region Fields

        private ConstraintLayout _tableItem_Structure;
        private View _sortByStructureView;
        private View _sortByInformationValueView;
        private View _sortByDeviationValueView;
        private DeltaTextView _structureCellLabel;
        private Space _structureCellIndent;

        /// <summary>
        /// Set by the DataContextChanged handler and cleared once the indent is applied, so a
        /// recycled row recomputes its indent only after it gets a new item.
        /// </summary>
        bool _hasDataContextChanged = false;
        private int _deviationCollectionViewLeadingConstant;

        #endregion

        public StructureCell(View itemView, IMvxAndroidBindingContext context)
            : base(itemView, context)
        {
            _tableItem_Structure = itemView.FindViewById<ConstraintLayout>(Resource.Id.tableItem_structure);
            _sortByStructureView = itemView.FindViewById<View>(Resource.Id.sortByStructureView);
            _sortByInformationValueView = itemView.FindViewById<View>(Resource.Id.sortByInformationValueView);
            _sortByDeviationValueView = itemView.FindViewById<View>(Resource.Id.sortByDeviationValueView);
            _structureCellLabel = _tableItem_Structure.FindViewById<DeltaTextView>(Resource.Id.structureCellLabel);
            _structureCellLabel.Typeface = CommonViews.Ui.LightTypeFace;
            _structureCellIndent = _tableItem_Structure.FindViewById<Space>(Resource.Id.structureCellIndent);

            // Unsubscribed in Dispose.
            BindingContext.DataContextChanged += BindingContext_DataContextChanged;

            // The bindings are created when a data context is available rather than during
            // construction.
            this.DelayBind(ComposeWithBindingSet);
        }

        private void ComposeWithBindingSet()
        {
            var bindingSet = this.CreateBindingSet<StructureCell, StructureVm>();

            bindingSet.Bind(_structureCellLabel).To(vm => vm.DisplayName);
            bindingSet.Bind(_structureCellLabel).For(v => v.BindBackgroundColor()).To(vm => vm.ValueClass).WithConversion<ValueClassToColorConverter>();
            bindingSet.Bind(_sortByStructureView).For(v => v.BindClick()).To(vm => vm.SortByStructureCommand);
            bindingSet.Bind(_sortByInformationValueView).For(v => v.BindClick()).To(vm => vm.SortByInformationValueCommand);
            bindingSet.Bind(_sortByDeviationValueView).For(v => v.BindClick()).To(vm => vm.SortByDeviationValueCommand);
            // Binds to the holder itself, so each new view model value runs the setter below and
            // updates the width of the deviation click area.
            bindingSet.Bind(this).For(view => view.DeviationCollectionViewLeadingConstant).To(vm => vm.SortDeviationValueViewLeadingConstant);

            bindingSet.Apply();
        }

        public int DeviationCollectionViewLeadingConstant
        {
            get => _deviationCollectionViewLeadingConstant;
            set
            {
                // Stored as an absolute value, so -40 and 40 both give a 40 dp width.
                _deviationCollectionViewLeadingConstant = Math.Abs(value);

                SetDeviationsSize();
            }

        }

        private void SetDeviationsSize()
        {
            // With no item bound, the current width is kept.
            if (DataContext == null) 
            {
                return;
            }

            // The stored value is in dp and is converted to pixels here.
            _sortByDeviationValueView.SetWidth((int)Commons.Util.GetPxFromDp(Math.Abs(DeviationCollectionViewLeadingConstant)));
        }

        private void BindingContext_DataContextChanged(object sender, System.EventArgs e)
        {
            _hasDataContextChanged = true;
        }

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // A holder that is not yet bound keeps its flag, so the indent is applied on a later
            // attach.
            if (DataContext == null) 
            {
                return;
            }

            // A negative indent leaves the flag set and the indent width unchanged.
            if (_hasDataContextChanged && Indentation >= 0)
            {
                int indentationPadding = (int)Commons.Util.GetPxFromDp(Indentation);
                // The width is written only when it differs from the current pixel value.
                if (_structureCellIndent.LayoutParameters.Width != indentationPadding)
                {
                    _structureCellIndent.LayoutParameters.Width = indentationPadding;
                }

                _hasDataContextChanged = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The handler is detached before base disposal so the binding context no longer refers
            // to this holder.
            BindingContext.DataContextChanged -= BindingContext_DataContextChanged;
            base.Dispose(disposing);
        }
    }
}
