/*
 * Shows one KPI sparkline. It is a horizontal row of bars in a RecyclerView that draws its spare
 * bar views from one static pool, plus a caption and a value label. Init inflates the layout,
 * finds the child views, defers the MvvmCross bindings to SparklineVm until a data context
 * arrives, and queues one scroll before the first draw. Touches go through a gesture detector into
 * SparklineBarSelectionGestureListener, which selects bars on long press. The view model's
 * ScrollState decides where the bar row is scrolled. Visibility changes are animated through an
 * AnimatableBinding whose data context follows the binding context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.View;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Bindings;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Animation.Animations;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.Color.Platforms.Android.Binding;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Sparklines
{
    [Register("pelmerel.mobile.deltamasterlight.ui.kpidashboard.sparklines.sparkline")]
    public class Sparkline : MvxFrameControl
    {
        /// <summary>
        /// One pool shared by every Sparkline instance, so bar views recycled by one chart can be
        /// reused by another; its capacity is set in the static constructor and ClearBarsViewPool
        /// empties it.
        /// </summary>
        private static readonly RecyclerView.RecycledViewPool BarsViewPool;

        /// <summary>
        /// A dp value that CreateValueDisplay converts to pixels for the caption height, and only
        /// for top-level sparklines.
        /// </summary>
        private const int HeaderBorderHeight = 23;

        /// <summary>
        /// Read from the isTopLevel XML attribute in Init; it stays false when no attributes are
        /// given, as in the JNI-handle constructor.
        /// </summary>
        private bool _isTopLevel = false;

        private ScrollResponsiveMvxRecyclerView _barsRecyclerView;
        private SparklineBarsAdapter _barsAdapter;
        private ScrollAlteringLinearLayoutManager _barsRecyclerLayoutManager;
        private SparklineBarDecoration _barDecoration;

        private GestureDetectorCompat _selectionGestureDetector;
        private SparklineBarSelectionGestureListener _sparklineBarSelectionGestureListener;

        private DeltaTextView _captionLabel;
        private ConstraintLayout _valueLabelContainer;
        private DeltaTextView _valueLabel;
        private DeltaTextView _valueFormatLabel;

        private AnimatableBinding<SparklineVm> _animatableVisibilityBinding;

        private int _barMargin;
        private int _recyclerWidth;
        private SparklineScrollState _scrollState;

        /// <summary>
        /// Hides the base ViewModel; it is null whenever DataContext is not a SparklineVm.
        /// </summary>
        new SparklineVm ViewModel => DataContext as SparklineVm;

        public int BarWidth { get; set; }

        public int BarMargin
        {
            get => _barMargin;
            // Relies on CreateControls having already created the decoration and the recycler
            // view, which Init does before any binding can set this.
            set
            {
                _barMargin = value;

                // Integer division puts the odd pixel on the right: a margin of 5 gives left 2 and
                // right 3. The recycler padding is mirrored, with the right margin as left padding
                // and the left margin as right padding.
                var leftMargin = _barMargin / 2;
                var rightMargin = _barMargin - leftMargin;

                _barDecoration.LeftMargin = leftMargin;
                _barDecoration.RightMargin = rightMargin;

                _barsRecyclerView.SetPadding(rightMargin, 0, leftMargin, 0);
            }
        }

        public int RecyclerWidth
        {
            get => _recyclerWidth;
            set
            {
                _recyclerWidth = value;

                // The null check lets a binding value arrive before the recycler exists without
                // throwing.
                _barsRecyclerView?.SetWidth(value);
            }
        }

        public SparklineScrollState ScrollState
        {
            get => _scrollState;
            set
            {
                _scrollState = value;
                // Every assignment scrolls at once, so a new GlobalState.ScrollState from the
                // binding moves the bars right away.
                ScrollBars();
            }
        }

        static Sparkline()
        {
            BarsViewPool = new RecyclerView.RecycledViewPool();
            // Allows up to 1024 spare views of the bar layout type, enough for several charts'
            // bars to be kept across rebinds.
            BarsViewPool.SetMaxRecycledViews(Resource.Layout.SparklineBar, 1024);
        }

        protected Sparkline(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            // The JNI-handle constructor has no attribute set, so the control is never treated as
            // top level here.
            Init(null);
        }

        public Sparkline(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(attrs);
        }

        public Sparkline(int templateId, Context context, IAttributeSet attrs) : base(templateId, context, attrs)
        {
            Init(attrs);
        }

        private void Init(IAttributeSet attributes)
        {
            if (attributes != null && Context != null)
            {
                var styledAttributes = Context.ObtainStyledAttributes(attributes, Resource.Styleable.Sparkline);
                _isTopLevel = styledAttributes.GetBoolean(Resource.Styleable.Sparkline_isTopLevel, false);
                // Hands the typed array back to the system; it must not be read after this call.
                styledAttributes.Recycle();
            }

            // Inflating must come first because CreateControls finds every child view with
            // FindViewById.
            Inflate(Context, Resource.Layout.Sparkline, this);

            CreateControls();

            // DelayBind runs CreateBindings once the binding context has a data context, or at
            // once if it already has one.
            this.DelayBind(CreateBindings);

            // ScrollBars uses the recycler's measured Width, so it runs once just before the first
            // draw, after layout has sized the view.
            OneShotPreDrawListener.Add(_barsRecyclerView, new Java.Lang.Runnable(ScrollBars));
        }

        void CreateControls()
        {
            CreateSparklineRecyclerView();

            CreateValueDisplay();
        }

        private void CreateSparklineRecyclerView()
        {
            _barsRecyclerView = FindViewById<ScrollResponsiveMvxRecyclerView>(Resource.Id.SparklineRecyclerView);

            // Must be set before items are bound so that bar views come from the shared pool.
            _barsRecyclerView.SetRecycledViewPool(BarsViewPool);

            _barsAdapter = new SparklineBarsAdapter(this.AndroidBindingContext);
            _barsRecyclerView.Adapter = _barsAdapter;
            _barsRecyclerView.ItemTemplateId = Resource.Layout.SparklineBar;

            _barsRecyclerLayoutManager = new ScrollAlteringLinearLayoutManager(Context, LinearLayoutManager.Horizontal, false)
            {
                CanScroll = false
            };

            _barsRecyclerView.SetLayoutManager(_barsRecyclerLayoutManager);

            _barDecoration = new SparklineBarDecoration();
            _barsRecyclerView.AddItemDecoration(_barDecoration);


            // The listener gets the recycler and its layout manager so it can find the bar under a
            // touch and scroll to it; the detector feeding it is driven from
            // OnInterceptTouchEvent.
            _sparklineBarSelectionGestureListener = new SparklineBarSelectionGestureListener(_barsRecyclerView, _barsRecyclerLayoutManager);
            _selectionGestureDetector = new GestureDetectorCompat(Context, _sparklineBarSelectionGestureListener);
        }

        private void CreateValueDisplay()
        {
            _captionLabel = FindViewById<DeltaTextView>(Resource.Id.SparklineCaptionLabel);
            _captionLabel.Typeface = CommonViews.Ui.LightTypeFace;
            _captionLabel.Visibility = _isTopLevel ? ViewStates.Visible : ViewStates.Gone;
            // When not top level the caption is hidden and its height is forced to 0, so it takes
            // no space.
            _captionLabel.LayoutParameters.Height = _isTopLevel ? (int) ((float) HeaderBorderHeight).GetPxFromDp() : 0;

            _valueLabelContainer = FindViewById<ConstraintLayout>(Resource.Id.SparklineLabelContainer);
            // Fixes the value column at 110 dp, converted to pixels.
            _valueLabelContainer.LayoutParameters.Width = (int) 110f.GetPxFromDp();

            _valueLabel = FindViewById<DeltaTextView>(Resource.Id.SparklineValueLabel);
            _valueLabel.Typeface = CommonViews.Ui.RegularTypeFace;

            _valueFormatLabel = FindViewById<DeltaTextView>(Resource.Id.SparklineValueFormatLabel);
            _valueFormatLabel.Typeface = CommonViews.Ui.LightTypeFace;
        }

        private void CreateBindings()
        {
            // Subscribed before the set is applied, so any later data-context swap also updates
            // the animatable visibility binding; Dispose removes the handler.
            BindingContext.DataContextChanged += OnDataContextChanged;

            var set = this.CreateBindingSet<Sparkline, SparklineVm>();

            set.Bind(this).For(v => v.RecyclerWidth).To(vm => vm.ActualWidth);
            set.Bind(_barsAdapter).For(v => v.ItemsSource).To(vm => vm.Bars);
            // A tap on a single bar and a click on the whole control both go to
            // TouchSparklineCommand.
            set.Bind(_barsAdapter).For(v => v.ItemClick).To(vm => vm.TouchSparklineCommand);

            set.Bind(this)
                .For(v => v.BindClick())
                .To(vm => vm.TouchSparklineCommand);
            set.Bind(_sparklineBarSelectionGestureListener).For(v => v.SelectBarCommand).To(vm => vm.SelectBarCommand);
            set.Bind(_sparklineBarSelectionGestureListener).For(v => v.ScrollBarsCommand).To(vm => vm.ScrollBarsCommand);
            set.Bind(this).For(v => v.BarWidth).To(vm => vm.BarWidth).OneWay();
            set.Bind(this).For(v => v.BarMargin).To(vm => vm.BarMargin).OneWay();
            // Feeds the ScrollState setter, which calls ScrollBars on each change.
            set.Bind(this).For(v => v.ScrollState).To(vm => vm.GlobalState.ScrollState);
            set.Bind(_captionLabel).To(vm => vm.ParentValue.Caption);
            set.Bind(_captionLabel)
                .For(v => v.BindTextColor())
                .To(vm => vm.ParentValue.BackgroundColor)
                .WithConversion<ColorToColorConverter>();
            set.Bind(_captionLabel)
                .For(v => v.BindClick())
                .To(vm => vm.ParentValue.ClickedCommand);
            set.Bind(_valueLabelContainer)
                .For(v => v.BindClick())
                .To(vm => vm.ParentValue.ClickedCommand);
            set.Bind(_valueLabelContainer)
                .For(v => v.BindBackgroundColor())
                .To(vm => vm.ParentValue.BackgroundColor)
                .WithConversion<ColorToColorConverter>();

            set.Bind(_valueLabel).To(vm => vm.ParentValue.DisplayedValue);

            set.Bind(_valueLabel)
                .For(v => v.BindTextColor())
                .To(vm => vm.ParentValue.FontColor)
                .WithConversion<ColorToColorConverter>();
            set.Bind(_valueLabel).For(v => v.TextSize).To(vm => vm.ParentValue.FontHeight);

            set.Bind(_valueFormatLabel).To(vm => vm.ParentValue.DisplayedFormat);
            set.Bind(_valueFormatLabel)
                .For(v => v.BindTextColor())
                .To(vm => vm.ParentValue.FontColor)
                .WithConversion<ColorToColorConverter>();

            set.Apply();

            // Built after Apply with the current view model. The instant setter changes alpha and
            // visibility together. The animation lambda reads ViewModel?.IsVisible when it runs,
            // so it follows later data contexts. Only IsVisible changes are observed.
            _animatableVisibilityBinding = new AnimatableBinding<SparklineVm>(
                ViewModel,
                instantValueSetter: () =>
                {
                    Alpha = ViewModel.IsVisible ? 1f : 0f;
                    Visibility = ViewModel.IsVisible ? ViewStates.Visible : ViewStates.Gone;
                },
                animationDataGetter: () => new List<AnimationData>
                {
                    SparklineAnimation.CreateSparklineVisibilityAnimation(this, () => ViewModel?.IsVisible)
                },
                propertiesToObserve: new[] { nameof(SparklineVm.IsVisible) });
        }

        void OnDataContextChanged(object sender, System.EventArgs e)
        {
            // Guards against the event firing before the binding is created at the end of
            // CreateBindings.
            if(_animatableVisibilityBinding != null)
                _animatableVisibilityBinding.DataContext = ViewModel;
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // Every event is fed to the detector here, including ones a child bar would consume,
            // so the down event that starts a long press is always seen.
            _selectionGestureDetector.OnTouchEvent(ev);

            // Once a long press is detected, returning true takes over the rest of the gesture for
            // OnTouchEvent, and the parent is told not to intercept, so a scrolling container
            // cannot take the drag.
            if (_sparklineBarSelectionGestureListener.LongPressDetected)
            {
                Parent?.RequestDisallowInterceptTouchEvent(true);
                return true;
            }
            // Up and Cancel end the gesture in the listener even when no long press happened, so
            // its state does not carry into the next touch.
            if (ev.Action == MotionEventActions.Up || ev.Action == MotionEventActions.Cancel)
            {
                _sparklineBarSelectionGestureListener.TouchEnded();
            }

            return base.OnInterceptTouchEvent(ev);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Move events after a long press go to the listener so the selection can follow the
            // finger.
            if (_sparklineBarSelectionGestureListener.LongPressDetected)
            {
                _sparklineBarSelectionGestureListener.HandleLongPress(e);
            }
            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                _sparklineBarSelectionGestureListener.TouchEnded();
            }

            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// If ScrollState is neither IsRight with an index of 0 or more nor IsLeft, nothing
        /// scrolls. An IsRight state with index -1 falls through to the IsLeft check.
        /// </summary>
        private void ScrollBars()
        {
            //no scroll if no bars exist
            var itemCount = _barsAdapter.ItemCount;
            if (itemCount == 0)
                return;

            //Bars have been touched -> scroll to selected bar
            if (ScrollState.IsRight && ScrollState.Index > -1)
            {
                // Offset 0 puts the selected bar's left edge at the start of the recycler.
                _barsRecyclerLayoutManager.ScrollToPositionWithOffset(ScrollState.Index, offset: 0);
                return;
            }

            if (ScrollState.IsLeft)
            {
                //Edge case: If Selected Bar is the last one of the data layer, 
                //Scroll so that the last bar is shown in the last posiition of the kpiDashboard
                if (itemCount <= ScrollState.Index)
                {
                    // An index at or past the item count is clamped to the last bar. With Width
                    // 300, BarWidth 20 and BarMargin 10 the offset is 300 - 20 - 20 = 260, which
                    // leaves room for one bar and its margins at the right end.
                    _barsRecyclerLayoutManager.ScrollToPositionWithOffset(itemCount - 1, _barsRecyclerView.Width - BarWidth - 2 * BarMargin);
                    return;
                }

                // The same offset puts the selected bar in the last visible slot instead of the
                // first.
                _barsRecyclerLayoutManager.ScrollToPositionWithOffset(ScrollState.Index, _barsRecyclerView.Width - BarWidth - 2 * BarMargin);
            }
        }

        public void ScrollToOffScreenBar(int index)
        {
            // Holds the index of the last visible bar, not a count, so the test below scrolls only
            // when index lies outside the visible range first..last.
            var numberOfVisibleItems = _barsRecyclerLayoutManager.FindLastVisibleItemPosition();
            var firstVisibleItemIndex = _barsRecyclerLayoutManager.FindFirstVisibleItemPosition();
            if (index > numberOfVisibleItems || index < firstVisibleItemIndex)
            {
                // Scrolls toward the left when the bar is before the first visible one, and toward
                // the right otherwise.
                var scrollToBarLeft = index < firstVisibleItemIndex;
                _sparklineBarSelectionGestureListener.ScrollToBar(index, scrollToBarLeft);
            }
        }

        /// <summary>
        /// Drops the spare bars, which hold the activity they were inflated in.
        /// </summary>
        public static void ClearBarsViewPool() => BarsViewPool.Clear();

        protected override void Dispose(bool disposing)
        {
            // The base is disposed first. Then, only on explicit disposal, the data-context
            // handler is removed and the visibility binding is disposed.
            base.Dispose(disposing);

            if (disposing)
            {
                BindingContext.DataContextChanged -= OnDataContextChanged;
                _animatableVisibilityBinding?.Dispose();
            }
        }
    }
}
