/*
 * A RecyclerView row for one period: it looks up its child views, sets their typefaces, then binds
 * them to the period's caption and to colors, border height and sparkline deviation read through
 * the period's Parent. The constructor must run CreateLayout before CreateBindings, because the
 * bindings target the view fields that CreateLayout fills.
 */
using Pelmerel.Mobile.Commons;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Plugin.Color.Platforms.Android.Binding;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Extensions;
using Android.Views;
using Android.Widget;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard
{
    public class PeriodCell : TypedMvxRecyclerViewHolder<PeriodVm>
    {

        TextView _dateLabel;
        View _border;

        DeltaTextView _sparklineDeviationValue;
        DeltaTextView _sparklineDeviationFormat;

        /// <summary>
        /// Height in dp as last applied. It keeps its old value when the setter returns early.
        /// </summary>
        float _borderHeightConstant;
        public float BorderHeightConstant
        {
            get
            {
                return _borderHeightConstant;
            }

            set
            {
                // Skips the update while the Java peer is no longer valid or no view model is
                // attached yet, so a binding update arriving then changes nothing.
                if (!PeerReference.IsValid || LastKnownDataContext == null)
                    return;

                _borderHeightConstant = value;

                // Converts dp to pixels and truncates toward zero by the int cast, so a result of
                // 2.7 px becomes 2.
                _border.SetHeight((int) _borderHeightConstant.GetPxFromDp());
            }
        }
        
        public PeriodCell(View itemView, IMvxAndroidBindingContext context)
            : base(itemView, context)
        {
            CreateLayout();
            CreateBindings();
        }

        void CreateLayout()
        {
            _dateLabel = ItemView.FindViewById<TextView>(Resource.Id.PeriodCell_DateLabel);
            // The date caption and deviation format use the light typeface; the deviation value
            // uses the regular one.
            _dateLabel.Typeface = CommonViews.Ui.LightTypeFace;

            _border = ItemView.FindViewById<View>(Resource.Id.PeriodCell_Border);

            _sparklineDeviationValue = ItemView.FindViewById<DeltaTextView>(Resource.Id.PeriodCell_SparklineDeviationValue);
            _sparklineDeviationValue.Typeface = CommonViews.Ui.RegularTypeFace;

            _sparklineDeviationFormat = ItemView.FindViewById<DeltaTextView>(Resource.Id.PeriodCell_SparklineDeviationFormat);
            _sparklineDeviationFormat.Typeface = CommonViews.Ui.LightTypeFace;
        }
        
        void CreateBindings()
        {
            var set = this.CreateBindingSet<PeriodCell, PeriodVm>();
            set.Bind(_dateLabel).For(v => v.BindBackgroundColor()).To(vm => vm.Parent.CaptionsBackgroundColor).WithConversion<NullableColorToColorConverter>();
            set.Bind(_dateLabel).To(vm => vm.DisplayValue);
            set.Bind(_dateLabel).For(v => v.BindTextColor()).To(vm => vm.Parent.CaptionsTextColor).WithConversion<ColorToColorConverter>();
            // Binds to this holder's own property so that the setter's guard and dp conversion run
            // on every update.
            set.Bind(this).For(v => v.BorderHeightConstant).To(vm => vm.Parent.PeriodBorderHeight);
            set.Bind(_sparklineDeviationValue).To(vm => vm.Parent.InformationValue.DisplayedSparklineDeviation);
            set.Bind(_sparklineDeviationFormat).To(vm => vm.Parent.InformationValue.SparklineDeviationFormat);
            // The format label's visibility follows a bool from the view model, mapped to a View
            // visibility by BoolToVisibilityConverter.
            set.Bind(_sparklineDeviationFormat).For(c => c.Visibility).To(vm => vm.Parent.InformationValue.IsSparklineDeviationFormatVisibile).WithConversion<BoolToVisibilityConverter>();
            set.Apply();
        }
    }
}
