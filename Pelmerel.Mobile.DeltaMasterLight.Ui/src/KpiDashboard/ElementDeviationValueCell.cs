/*
 * Recycler view holder that shows a drilled KPI value and its format text, both tinted with the
 * view model's font color. The constructor looks up the two labels and defers binding until a data
 * context exists. The binding set then pushes the value, format, font height and color into the
 * cell. Setting ValueTextSize first runs the ChallengeHeights callback and then resizes the value
 * label. Recycling clears that callback.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Util;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using MvvmCross.Binding.BindingContext;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using MvvmCross.Plugin.Color.Platforms.Android;
using MvvmCross.Plugin.Color.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard
{
    public class ElementDeviationValueCell : TypedMvxRecyclerViewHolder<DrilledKpiValueVm>
    {
        #region Controls

        private LinearLayout _tableItemLayout;
        private DeltaTextView _valueLabel;
        private DeltaTextView _formatLabel;

        #endregion

        #region Properties
        
        private int _valueTextSize;
        public int ValueTextSize
        {
            get { return _valueTextSize; }
            set
            {
                // Skips while the Java peer is gone or no item is bound yet, so a fallback value
                // never touches a dead view. _valueTextSize keeps its old value in that case.
                if (!PeerReference.IsValid || LastKnownDataContext == null)
                {
                    return;
                }

                // Runs before the size changes. It does nothing when no callback is set or after
                // recycling.
                ChallengeHeights?.Invoke();

                // The size is in dip, so a FontHeight of 14 gives 14dip text.
                _valueLabel.SetTextSize(ComplexUnitType.Dip, value);
                _valueTextSize = value;

                // Both labels are re-measured because they share the row layout.
                _valueLabel.RequestLayout();
                _formatLabel.RequestLayout();
            }
        }

        public Action ChallengeHeights { get; set; }

        #endregion
        
        #region Constructors
        
        public ElementDeviationValueCell(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            //create layout
            _tableItemLayout = itemView.FindViewById<LinearLayout>(Resource.Id.table_item__layout);
            _valueLabel = _tableItemLayout.FindViewById<DeltaTextView>(Resource.Id.value_label);
            _valueLabel.Typeface = CommonViews.Ui.RegularTypeFace;

            _formatLabel = _tableItemLayout.FindViewById<DeltaTextView>(Resource.Id.format_label);
            _formatLabel.Typeface = CommonViews.Ui.LightTypeFace;

            // Binding waits until the binding context is ready for this holder.
            this.DelayBind(CreateBindingSet);
        }

        #endregion

        #region Methosd
        
        private void CreateBindingSet()
        {
            MvxFluentBindingDescriptionSet<ElementDeviationValueCell, DrilledKpiValueVm> set =
                this.CreateBindingSet<ElementDeviationValueCell, DrilledKpiValueVm>();

            set.Bind(_valueLabel).To(vm => vm.DisplayedValue);
            set.Bind(_formatLabel).To(vm => vm.DisplayedFormat);
            // The fallback of 14 applies when FontHeight cannot be resolved.
            set.Bind(this).For(l => l.ValueTextSize).To(vm => vm.FontHeight).WithFallback(14);

            // Gray is used when the color cannot be read or converted.
            set.Bind(_valueLabel).For(g => g.BindTextColor()).To(vm => vm.FontColor).WithConversion<ColorToColorConverter>()
                .WithFallback(System.Drawing.Color.FromArgb(Android.Graphics.Color.Gray).ToNativeColor());

            set.Bind(_formatLabel).For(g => g.BindTextColor()).To(vm => vm.FontColor).WithConversion<ColorToColorConverter>()
                .WithFallback(System.Drawing.Color.FromArgb(Android.Graphics.Color.Gray).ToNativeColor());

            set.Apply();
        }

        public override void OnViewRecycled()
        {
            if (PeerReference.IsValid)
            {
                // Cleared so a reused holder cannot call the owner's callback for its previous
                // item.
                ChallengeHeights = null;
            }

            base.OnViewRecycled();
        }

        #endregion
    }
}
