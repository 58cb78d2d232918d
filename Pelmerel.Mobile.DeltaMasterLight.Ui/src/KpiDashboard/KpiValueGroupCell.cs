/*
 * Shows one KPI value as four views: a caption, the value text, a number-format label and a
 * border. Caption and border height use plain MvvmCross bindings. The value with its font size,
 * and the format, each use an AnimatableBinding on InformationValue. Each such binding gets a
 * direct setter, a factory that builds its candidate animations, and the property names it
 * watches. All bindings are created through DelayBind, so they exist only once a data context has
 * arrived. After that, OnDataContextChanged retargets both animatable bindings to the new
 * InformationValue instead of building them again, and Dispose releases them.
 */
using System.Collections.Generic;
using Android.Util;
using Android.Views;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Bindings;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Animation.Animations;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard
{
    public class KpiValueGroupCell : TypedMvxRecyclerViewHolder<KpiValueGroupVm>
    {
        private DeltaTextView _valueCaptionLabel;
        private DeltaTextView _valueLabel;
        private DeltaTextView _valueNumberFormatLabel;
        private View _valueBorder;

        /// <summary>
        /// Set in CreateBindings and pointed at each new InformationValue by OnDataContextChanged;
        /// both always target the same object.
        /// </summary>
        private AnimatableBinding<KpiValueVm> _animatableFontHeightAndDisplayedValueBinding;
        private AnimatableBinding<KpiValueVm> _animatableNumberFormatBinding;

        private float _borderHeightConstant;

        /// <summary>
        /// The value is in dp and is converted to pixels for the border view. It is ignored once
        /// the Java peer is gone or before a data context exists, so a stale binding cannot touch a
        /// released view.
        /// </summary>
        public float BorderHeightConstant
        {
            get => _borderHeightConstant;
            set
            {
                if (!PeerReference.IsValid || LastKnownDataContext == null)
                {
                    return;
                }

                _borderHeightConstant = value;
                _valueBorder.SetHeight((int)Util.GetPxFromDp(_borderHeightConstant));
            }
        }

        public KpiValueGroupCell(View itemView, MvxAndroidBindingContext context) : base(itemView, context)
        {
            CreateLayout();
            BindingContext.DataContextChanged += OnDataContextChanged;
            // DelayBind runs CreateBindings once a data context is present, which the animatable
            // bindings need because they read DataContext.InformationValue directly.
            this.DelayBind(CreateBindings);
        }

        private void CreateLayout()
        {
            _valueCaptionLabel = ItemView.FindViewById<DeltaTextView>(Resource.Id.KpiValueGroupCell_Caption);
            _valueCaptionLabel.Typeface = CommonViews.Ui.LightTypeFace;

            _valueLabel = ItemView.FindViewById<DeltaTextView>(Resource.Id.KpiValueGroupCell_Value);
            _valueLabel.Typeface = CommonViews.Ui.RegularTypeFace;

            _valueNumberFormatLabel = ItemView.FindViewById<DeltaTextView>(Resource.Id.KpiValueGroupCell_Format);
            _valueNumberFormatLabel.Typeface = CommonViews.Ui.LightTypeFace;

            _valueBorder = ItemView.FindViewById<View>(Resource.Id.KpiValueGroupCell_Border);
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<KpiValueGroupCell, KpiValueGroupVm>();

            set.Bind(_valueCaptionLabel).To(vm => vm.InformationValue.Caption);
            set.Bind(this).For(v => v.BorderHeightConstant).To(vm => vm.PeriodBorderHeight);
            set.Apply();

            // These come after Apply and read DataContext without a null check, relying on
            // DelayBind having waited for a context.
            InitializeAnimatableFontAndValueBinding();
            InitializeAnimatableNumberFormatBinding();
        }

        private void InitializeAnimatableFontAndValueBinding()
        {
            var propertyNames = new[] { "FontHeight", "DisplayedValue" };
            // The first delegate sets text and size at once. The second builds the animations in
            // order: scaling, add-filter, then direct set. Each animation reads its values lazily
            // through lambdas, so it sees the values current when it runs. A cleared context
            // yields null text and font size 14.
            _animatableFontHeightAndDisplayedValueBinding = new AnimatableBinding<KpiValueVm>(DataContext.InformationValue, () =>
            {
                _valueLabel.Text = DataContext.InformationValue.DisplayedValue;
                _valueLabel.SetTextSize(ComplexUnitType.Dip, DataContext.InformationValue.FontHeight);
            }, () =>
            {
                var animationList = new List<AnimationData>();
                var kpiValueAnimation = KpiValueScalingAnimation.CreateKpiValueScalingAnimation(
                    _valueLabel,
                    () => DataContext?.InformationValue.DisplayedValue,
                    () => DataContext?.InformationValue.FontHeight ?? 14);
                animationList.Add(kpiValueAnimation);

                var kpiValueFilterAnimation = AddFilterAnimation.CreateKpiValueDirectSetAnimation(
                    _valueLabel,
                    () => DataContext?.InformationValue.DisplayedValue,
                    () => DataContext?.InformationValue.FontHeight ?? 14);
                animationList.Add(kpiValueFilterAnimation);

                var directSetAnimation = DirectSetAnimation.CreateAnimation(
                    _valueLabel,
                    () => DataContext?.InformationValue.DisplayedValue,
                    () => DataContext?.InformationValue.FontHeight ?? 14);
                animationList.Add(directSetAnimation);

                return animationList;
            }, propertyNames);
        }

        private void InitializeAnimatableNumberFormatBinding()
        {
            var propertyNames = new[] { "DisplayedFormat" };
            // Watches only DisplayedFormat and uses the same three kinds of animation as the value
            // label, without a font size.
            _animatableNumberFormatBinding = new AnimatableBinding<KpiValueVm>(DataContext.InformationValue, () =>
            {
                _valueNumberFormatLabel.Text = DataContext.InformationValue.DisplayedFormat;
            }, () =>
            {
                var animationList = new List<AnimationData>();
                var kpiValueFormatAnimation = KpiValueScalingAnimation.CreateKpiValueFormatDirectSetAnimation(
                    _valueNumberFormatLabel,
                    () => DataContext?.InformationValue.DisplayedFormat);
                animationList.Add(kpiValueFormatAnimation);

                var kpiValueFormatFilterAnimation = AddFilterAnimation.CreateKpiValueFormatDirectSetAnimation(
                    _valueNumberFormatLabel,
                    () => DataContext?.InformationValue.DisplayedFormat);
                animationList.Add(kpiValueFormatFilterAnimation);

                var directSetAnimation = DirectSetAnimation.CreateAnimation(
                    _valueNumberFormatLabel,
                    () => DataContext?.InformationValue.DisplayedFormat);
                animationList.Add(directSetAnimation);

                return animationList;
            }, propertyNames);
        }

        /// <summary>
        /// Before the first context arrives, the bindings do not exist yet and nothing happens;
        /// that case is handled by DelayBind. Only the first binding's target is compared, because
        /// both are always moved together; a null context sets both to null.
        /// </summary>
        private void OnDataContextChanged(object sender, System.EventArgs e)
        {
            if (_animatableFontHeightAndDisplayedValueBinding != null)
            {
                if (_animatableFontHeightAndDisplayedValueBinding.DataContext != DataContext?.InformationValue)
                {
                    _animatableFontHeightAndDisplayedValueBinding.DataContext = DataContext?.InformationValue;
                    _animatableNumberFormatBinding.DataContext = DataContext?.InformationValue;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing only on explicit disposal stops a disposed cell from reacting to
                // later context changes.
                BindingContext.DataContextChanged -= OnDataContextChanged;
                // If the cell is disposed before a data context was bound, CreateBindings has not
                // run and these fields are still null.
                _animatableFontHeightAndDisplayedValueBinding?.Dispose();
                _animatableNumberFormatBinding?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
