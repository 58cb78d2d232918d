/*
 * Shows one bar of a sparkline inside a recycler list. The view holder finds the cell layout and
 * the bar view, then binds the bar's alpha, width and growth direction from its SparklineBarVm.
 * Height and color go through two animatable bindings, each with a direct update path and a set of
 * animations. SetBarLayout positions the bar with gravity and a top or bottom margin derived from
 * the baseline and the available height. When the data context changes, both animatable bindings
 * are pointed at the new item and the bar is laid out again; recycling shrinks the bar to height
 * 1, and disposal unhooks the event and releases both bindings.
 */
using Android.Views;
using Android.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Bindings;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Animation.Animations;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Plugin.Color.Platforms.Android;
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Sparklines
{
    public class SparklineBarCell : TypedMvxRecyclerViewHolder<SparklineBarVm>
    {
        /// <summary>
        /// Clamp distance in SetBarLayout for the edge the bar grows toward; SparklineBarMinMargin
        /// is the clamp for the edge it grows away from.
        /// </summary>
        public const int SparklineBarMargin = 5;

        public const int SparklineBarMinMargin = 3;

        private LinearLayout _cellLayout;

        private View _bar;

        /// <summary>
        /// Both animatable bindings are created inside DelayBind, so they stay null until a data
        /// context first arrives; OnDataContextChanged and Dispose check for that.
        /// </summary>
        private AnimatableBinding<SparklineBarVm> _animatableHeightBinding;

        private AnimatableBinding<SparklineBarVm> _animatableColorBinding;

        private int _barWidth;

        private bool _barGrowsUpwards;

        public int BarWidth
        {
            get => _barWidth;
            set
            {
                // A width of 0 or the current width is ignored, so only a real change reaches
                // SetupBar.
                if (value == 0 || value == BarWidth)
                {
                    return;
                }

                _barWidth = value;

                SetupBar();
            }
        }

        public bool BarGrowsUpwards
        {
            get => _barGrowsUpwards;
            set
            {
                // While no data context is set, the new value is dropped rather than stored.
                // SetBarLayout reads the direction from the view model, not from this field.
                if (_barGrowsUpwards == value || DataContext == null)
                {
                    return;
                }

                _barGrowsUpwards = value;

                SetBarLayout();
            }
        }

        public SparklineBarCell(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            CreateLayout();
            CreateBindings();

            // Lets the handler re-target the animatable bindings whenever the holder is bound to
            // another item; the handler is removed again in Dispose.
            BindingContext.DataContextChanged += OnDataContextChanged;
        }

        private void CreateLayout()
        {
            _cellLayout = ItemView.FindViewById<LinearLayout>(Resource.Id.kpidashboard_sparkline_bar_cell);
            _bar = ItemView.FindViewById<View>(Resource.Id.kpidashboard_sparkline_bar);
        }

        private void CreateBindings()
        {
            // DelayBind defers this body until a data context is set, so DataContext is non-null
            // when the animatable bindings capture it.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<SparklineBarCell, SparklineBarVm>();
                set.Bind(_bar).For(v => v.Alpha).To(vm => vm.BarAlpha);
                set.Bind(this).For(v => v.BarWidth).To(vm => vm.BarWidth);
                set.Bind(this).For(v => v.BarGrowsUpwards).To(vm => vm.BarGrowsUpwards);

                set.Apply();

                // The second delegate applies the height directly through SetBarLayout, and the
                // third supplies the sparkline and add-filter height animations; the binding is
                // keyed to the Height property name.
                _animatableHeightBinding = new AnimatableBindingSkippingInit<SparklineBarVm>(DataContext, () => SetBarLayout(), () => new[]
                {
                    SparklineAnimation.CreateSparklineHeightAnimation(_bar, () => DataContext),
                    AddFilterAnimation.CreateSparklineHeightAnimation(_bar, () => DataContext)
                }, nameof(DataContext.Height));

                // Same pattern for Color: the direct path sets the bar background from the view
                // model color, and a KPI value scaling animation joins the sparkline and
                // add-filter ones.
                _animatableColorBinding = new AnimatableBindingSkippingInit<SparklineBarVm>(
                    DataContext, () => _bar.SetBackgroundColor(DataContext.Color.ToNativeColor()),
                    () => new[]
                    {
                    SparklineAnimation.CreateSparklineColorAnimation(_bar, () => DataContext),
                    AddFilterAnimation.CreateSparklineColorAnimation(_bar, () => DataContext),
                    KpiValueScalingAnimation.CreateSparklineColorAnimation(_bar, () => DataContext)
                },
                nameof(DataContext.Color));
            });
        }

        private void OnDataContextChanged(object sender, EventArgs e)
        {
            if (_animatableHeightBinding != null)
            {
                _animatableHeightBinding.DataContext = DataContext;
            }
            if (_animatableColorBinding != null)
            {
                _animatableColorBinding.DataContext = DataContext;
            }
            // A null context only updates the bindings' targets; layout is refreshed just for a
            // real item.
            if (DataContext != null)
            {
                SetupBar();
            }
        }

        private void SetupBar()
        {
            // Width goes onto the cell layout, while height, gravity and margins go onto the bar
            // itself.
            SetDimensions();
            SetBarLayout();
        }

        private void SetDimensions()
        {
            if (BarWidth == 0)
            {
                return;
            }

            _cellLayout.SetWidth(BarWidth);
        }

        private void SetBarLayout()
        {
            if (DataContext == null)
            {
                return;
            }

            // The margin and gravity logic needs LinearLayout parameters; with any other kind, the
            // bar is left unchanged.
            if (!(_bar.LayoutParameters is LinearLayout.LayoutParams layoutParams))
            {
                return;
            }

            // BaseLineHeight is the baseline's distance from the top. Growing upwards, the bar
            // sits on the baseline with bottom gravity, so the bottom margin is AvailableHeight
            // minus BaseLineHeight, clamped. With AvailableHeight 100, a baseline of 40 gives 60,
            // 99 (above 97) gives 3, and 2 (below 5) gives 95.
            if (DataContext.BarGrowsUpwards)
            {
                // We need to position the bar using layout parameters
                // because the cell's height is adjusted when filters are set/canceled  
                int marginBottom;
                if (DataContext.BaseLineHeight > DataContext.AvailableHeight - SparklineBarMinMargin)
                {
                    // Move a little bit up if the bar is too big
                    marginBottom = SparklineBarMinMargin;
                }
                else if (DataContext.BaseLineHeight < SparklineBarMargin)
                {
                    // Move a little bit up if the bar is too small
                    marginBottom = DataContext.AvailableHeight - SparklineBarMargin;
                }
                else
                {
                    marginBottom = DataContext.AvailableHeight - (int)DataContext.BaseLineHeight;
                }

                layoutParams.Gravity = GravityFlags.Bottom;
                layoutParams.BottomMargin = marginBottom;
            }
            else
            {
                // We need to position the bar using layout parameters
                // because the cell's height is adjusted when filters are set/canceled  
                int marginTop;
                // Growing downwards, the bar hangs from the baseline with top gravity, and the top
                // margin is the baseline itself, clamped. With AvailableHeight 100, 40 gives 40,
                // 97 (above 95) gives 95, and 2 (below 3) gives 3.
                if (DataContext.BaseLineHeight > DataContext.AvailableHeight - SparklineBarMargin)
                {
                    // Move a little bit up if the bar is too big
                    marginTop = DataContext.AvailableHeight - SparklineBarMargin;
                }
                else if (DataContext.BaseLineHeight < SparklineBarMinMargin)
                {
                    // Move a little bit down if the bar is too small
                    marginTop = SparklineBarMinMargin;
                }
                else
                {
                    marginTop = (int)DataContext.BaseLineHeight;
                }

                layoutParams.Gravity = GravityFlags.Top;
                layoutParams.TopMargin = marginTop;
            }

            // Reassigning the parameters makes the view pick up the changed gravity, margin and
            // height on its next layout.
            layoutParams.Height = DataContext.Height;
            _bar.LayoutParameters = layoutParams;
        }

        public override void OnViewRecycled()
        {
            base.OnViewRecycled();

            // Reset height e.g. to 1 (not 0 in order to avoid an interpolation error), 
            // or else the old height is seen at the beginning
            _bar.SetHeight(1);
        }

        public void UpdateLayout()
        {
            // The adapter calls this after every bind; nothing is done when the bar's current
            // height already equals the model height.
            if (DataContext == null || _bar.Height == DataContext.Height)
            {
                return;
            }

            SetBarLayout();
        }

        protected override void Dispose(bool disposing)
        {
            // The bindings may be null here if no data context was ever set, hence the
            // null-conditional calls.
            BindingContext.DataContextChanged -= OnDataContextChanged;

            _animatableHeightBinding?.Dispose();
            _animatableColorBinding?.Dispose();

            base.Dispose(disposing);
        }
    }
}
