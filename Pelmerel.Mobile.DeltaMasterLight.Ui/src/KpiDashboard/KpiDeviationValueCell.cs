/*
 * Shows one deviation KPI value in a recycler cell as a caption, a value and a format text.
 * Caption and format come from plain MvvmCross bindings. The caption border height and a hide
 * request arrive through bound properties on the cell. The value text and its font size go through
 * an AnimatableBinding, built from a direct setter and three animation factories. When the holder
 * is recycled onto another view model, OnDataContextChanged moves that animation binding to it.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Animation.Animations;
using MvvmCross.Base;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Bindings;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard
{
    [Register("pelmerel.mobile.deltamasterlight.ui.kpidashboard.kpideviationvaluecell")]
    public class KpiDeviationValueCell : TypedMvxRecyclerViewHolder<KpiValueVm>
    {
        private ConstraintLayout _tableItem;
        private View _labelBorder;
        private DeltaTextView _kpiCellDeviationLabel, _kpiCellDeviationValue, _kpiCellDeviationFormat;
        /// <summary>
        /// Drives the value text and its font size; CreateBindings creates it and each data context
        /// change points it at the new view model.
        /// </summary>
        private AnimatableBinding<KpiValueVm> _animatableFontHeightAndDisplayedValueBinding;
        private IMvxInteraction<bool> _hideContentInteraction;

        private float _captionHeightConstant;

        public IMvxInteraction<bool> HideContentInteraction
        {
            get => _hideContentInteraction;
            // Unhooks the previous interaction before hooking the new one, so only the bound
            // interaction can hide this cell's text. Assigning null just detaches.
            set
            {
                if (_hideContentInteraction != null)
                {
                    _hideContentInteraction.Requested -= OnHideContentInteraction;
                }

                _hideContentInteraction = value;

                if (_hideContentInteraction != null)
                {
                    _hideContentInteraction.Requested += OnHideContentInteraction;
                }
            }
        }

        public float CaptionHeightConstant
        {
            get => _captionHeightConstant;
            // While the peer is dead or no data context is set, the value is ignored and not
            // stored. Otherwise the dp value is converted to pixels and cast to int, which
            // truncates, so 40.7 px becomes 40.
            set
            {
                if(!PeerReference.IsValid || LastKnownDataContext == null)
                {
                    return;
                }

                _captionHeightConstant = value;

                _labelBorder.LayoutParameters.Height = (int)Util.GetPxFromDp(_captionHeightConstant);
            }
        }

        /// <summary>
        /// Views are looked up and styled before DataContextChanged is hooked, and the bindings
        /// wait in DelayBind until a data context exists.
        /// </summary>
        public KpiDeviationValueCell(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            _tableItem = itemView.FindViewById<ConstraintLayout>(Resource.Id.kpi_cell_deviation_root);

            CreateLayout();

            this.BindingContext.DataContextChanged += OnDataContextChanged;

            this.DelayBind(CreateBindings);
        }

        /// <summary>
        /// All three text views live inside the kpi_cell_deviation_root layout. Label and format
        /// get the light typeface, and the value gets the regular one.
        /// </summary>
        private void CreateLayout()
        {
            _labelBorder = _tableItem.FindViewById<View>(Resource.Id.labelBorder);
            _kpiCellDeviationLabel = _tableItem.FindViewById<DeltaTextView>(Resource.Id.kpi_cell_deviation_label_text_view);
            _kpiCellDeviationLabel.Typeface = CommonViews.Ui.LightTypeFace;
            _kpiCellDeviationValue = _tableItem.FindViewById<DeltaTextView>(Resource.Id.kpi_cell_deviation_value_text_view);
            _kpiCellDeviationValue.Typeface = CommonViews.Ui.RegularTypeFace;
            _kpiCellDeviationFormat = _tableItem.FindViewById<DeltaTextView>(Resource.Id.kpi_cell_deviation_format_text_view);
            _kpiCellDeviationFormat.Typeface = CommonViews.Ui.LightTypeFace;
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<KpiDeviationValueCell, KpiValueVm>();

            set.Bind(_kpiCellDeviationLabel).To(vm => vm.Caption);
            set.Bind(_kpiCellDeviationFormat).To(vm => vm.DisplayedFormat);
            // OneWay, so the view model hands its interaction to the cell and nothing flows back.
            set.Bind(this).For(view => view.HideContentInteraction).To(vm => vm.HideContentInteraction).OneWay();
            set.Bind(this).For(view => view.CaptionHeightConstant).To(vm => vm.CaptionHeight);

            set.Apply();

            // The first callback writes DisplayedValue and FontHeight, in dip, straight to the
            // value view, and does nothing without a data context. The second builds the three
            // animation candidates. Each reads the current values lazily from LastKnownDataContext
            // and uses a font height of 14 when that context is missing or not a KpiValueBaseVm.
            _animatableFontHeightAndDisplayedValueBinding = new AnimatableBinding<KpiValueVm>(DataContext, () =>
                            {
                                if (DataContext == null)
                                {
                                    return;
                                }

                                _kpiCellDeviationValue.Text = ((KpiValueBaseVm)DataContext).DisplayedValue;
                                _kpiCellDeviationValue.SetTextSize(Android.Util.ComplexUnitType.Dip, ((KpiValueBaseVm)DataContext).FontHeight);
                            },
                            () => new List<AnimationData>()
                            {
                                KpiValueScalingAnimation.CreateKpiValueScalingAnimation(_kpiCellDeviationValue, () => (LastKnownDataContext as KpiValueBaseVm)?.DisplayedValue, () => (LastKnownDataContext as KpiValueBaseVm)?.FontHeight ?? 14),
                                AddFilterAnimation.CreateKpiValueDirectSetAnimation(_kpiCellDeviationValue, () => (LastKnownDataContext as KpiValueBaseVm)?.DisplayedValue, () => (LastKnownDataContext as KpiValueBaseVm)?.FontHeight ?? 14),
                                DirectSetAnimation.CreateAnimation(_kpiCellDeviationValue, () => (LastKnownDataContext as KpiValueBaseVm)?.DisplayedValue, () => (LastKnownDataContext as KpiValueBaseVm)?.FontHeight ?? 14)
                            }, new []
                            {
                                nameof(KpiValueVm.FontHeight),
                                nameof(KpiValueVm.DisplayedValue)
                            } );
        }

        /// <summary>
        /// Recycling gives the holder a new view model. The animation binding is moved to it only
        /// once the binding exists and while it still points elsewhere.
        /// </summary>
        private void OnDataContextChanged(object sender, EventArgs e)
        {
            if (_animatableFontHeightAndDisplayedValueBinding != null && _animatableFontHeightAndDisplayedValueBinding.DataContext != LastKnownDataContext)
            {
                _animatableFontHeightAndDisplayedValueBinding.DataContext = DataContext;
            }

            if (DataContext != null)
            {
                // Assigning the same layout parameters back asks Android to lay the format view
                // out again for the new content.
                _kpiCellDeviationFormat.LayoutParameters = _kpiCellDeviationFormat.LayoutParameters;
            }
        }

        /// <summary>
        /// True hides label, value and format with Gone, so they take no space, while the label
        /// border stays. False shows them again.
        /// </summary>
        private void OnHideContentInteraction(object sender, MvxValueEventArgs<bool> e)
        {
            _kpiCellDeviationLabel.Visibility = e.Value ? ViewStates.Gone : ViewStates.Visible;
            _kpiCellDeviationValue.Visibility = e.Value ? ViewStates.Gone : ViewStates.Visible;
            _kpiCellDeviationFormat.Visibility = e.Value ? ViewStates.Gone : ViewStates.Visible;
        }

        protected override void Dispose(bool disposing)
        {
            // The event handlers are removed and the animation binding disposed only on an explicit
            // Dispose.
            base.Dispose(disposing);

            // Setting HideContentInteraction to null goes through its setter and so unhooks
            // OnHideContentInteraction.
            if (disposing)
            {
                this.BindingContext.DataContextChanged -= OnDataContextChanged;
                HideContentInteraction = null;
                _animatableFontHeightAndDisplayedValueBinding?.Dispose();
            }
        }
    }
}
