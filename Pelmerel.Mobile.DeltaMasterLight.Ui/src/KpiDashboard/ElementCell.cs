/*
 * Binds one KPI element row of a dashboard list to its ElementVm: the name, the value with its
 * number format, a sparkline, and an inner horizontal list of deviation values that snaps page by
 * page. The constructor finds the views first, then subscribes, then defers the bindings until a
 * data context arrives. When the user scrolls the deviation list, the cell publishes the offset
 * through the messenger, and every other cell with the same GroupScrollId scrolls to match it. The
 * _isTriggeredScroll flag marks scrolls made from code so they are not broadcast again. A touch
 * handler decides whether the outer list or the inner list gets each gesture, and the snap
 * position is written back to the view model.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.CoordinatorLayout.Widget;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.PagerSnapHelpers;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Sparklines;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Commands;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Plugin.Color.Platforms.Android.Binding;
using MvvmCross.Plugin.Messenger;
using System;
using System.Drawing;
using System.Windows.Input;
using View = Android.Views.View;
using Color = Android.Graphics.Color;
using PointF = System.Drawing.PointF;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard
{
    [Register("pelmerel.mobile.deltamasterlight.ui.kpidashboard.elementcell")]
    internal class ElementCell : TypedMvxRecyclerViewHolder<ElementVm>
    {
        /// <summary>
        /// One pool shared by the deviation lists of all cells, so deviation cell views from a row
        /// that scrolls away can be reused in another row. Because it is static, it outlives every
        /// cell.
        /// </summary>
        static readonly RecyclerView.RecycledViewPool _commonPool = new RecyclerView.RecycledViewPool();

        /// <summary>
        /// Kept so UnsetSubscriptions can hand the same token back to the messenger.
        /// </summary>
        MvxSubscriptionToken _deviationScrollMessage;

        /// <summary>
        /// Set on every data context change and cleared in OnAttachedToWindow, so the indent is
        /// only recomputed after the row got a new element.
        /// </summary>
        bool _hasDataContextChanged;

        /// <summary>
        /// True from the moment a gesture is recognised as horizontal until its Up event, so later
        /// vertical movement in the same gesture does not hand the touch back to the parent.
        /// </summary>
        bool _isHorizontallyScrolling;
        /// <summary>
        /// Last horizontal offset, either scrolled locally or received in a message; a message
        /// carrying the same offset is ignored.
        /// </summary>
        int _horizontalScrollXCoordinate;

        /// <summary>
        /// Set just before a scroll made from code; the next ScrollChange clears it instead of
        /// publishing, which keeps the synchronised cells from echoing each other's scrolls.
        /// </summary>
        bool _isTriggeredScroll;

        ConstraintLayout _tableItem_Element;
        LinearLayout _labelContainer;
        ConstraintLayout _elementsCellValueContainer;
        Space _elementsCellIndent;
        DisclosingLabel _elementNameLabel;
        DeltaTextView _valueLabel;
        DeltaTextView _valueNumberFormatLabel;
        ScrollResponsiveMvxRecyclerView _deviationCollectionView;
        KpiTableKpiElementDeviationAdapter _deviationCollectionViewAdapter;
        PreFetchingLayoutManager _horizontalLayoutManager;
        PagerSnapHelper _pagerSnapHelper;
        Sparkline _sparkline;

        object _selectedDeviationValue;

        ICommand _executeDeviationValueSelectionCommand;

        /// <summary>
        /// Set only by ParentCalledCreateBindings; it gates resizing and the restore of the
        /// selection on attach.
        /// </summary>
        bool _hasDeviationValue;

        int _valueTextSize;
        int _deviationCollectionViewLeadingConstant;
        int _bottomMargin;
        Action _challengeHeights;
        int _height;

        /// <summary>
        /// Guards in this class use this to skip work once the Java peer of the holder is gone.
        /// </summary>
        bool IsValid => PeerReference.IsValid;

        int Indentation
        {
            get
            {
                // Levels 3 and above are indented by one IndentationWidth per level, and level 3
                // gets zero; for example, level 5 gives two widths. Without a data context the
                // nullable result falls back to 0. Levels below 3 give a negative value, which
                // OnAttachedToWindow skips.
                return (LastKnownDataContext?.TreeLevel - 3) * CommonViews.Ui.IndentationWidth ?? 0;
            }
        }

        public object SelectedDeviationValue
        {
            get => _selectedDeviationValue;
            set
            {
                // While the peer is invalid the value is dropped and not stored.
                if (IsValid)
                {
                    _selectedDeviationValue = value;
                    if (_selectedDeviationValue != null)
                    {
                        // The adapter maps the value to an adapter position, and the list jumps
                        // there without animation; a null value is stored but causes no scroll.
                        var newScrollPosition = _deviationCollectionViewAdapter.GetCurrentScrollPosition(value);
                        _isTriggeredScroll = true;
                        _deviationCollectionView.ScrollToPosition(newScrollPosition);
                    }
                }
            }
        }

        public ICommand DeviationValueSelectionCommand { get; set; }

        public ICommand AddToFilterCommand { get; set; }

        public int ValueTextSize
        {
            // Reads the font height from the view model whenever one is bound; the field is only
            // the answer while no data context exists.
            get => LastKnownDataContext is not null ? LastKnownDataContext.InformationValue.FontHeight : _valueTextSize;
            set
            {
                if (!PeerReference.IsValid || LastKnownDataContext is null)
                {
                    return;
                }

                // Row heights are rechecked before the new size is applied.
                ChallengeHeights?.Invoke();
                _valueTextSize = value;
                _valueLabel.SetTextSize(ComplexUnitType.Dip, value);
            }
        }

        public int DeviationCollectionViewLeadingConstant
        {
            get => _deviationCollectionViewLeadingConstant;
            set
            {
                if (!PeerReference.IsValid || LastKnownDataContext is null)
                {
                    return;
                }

                // Stored as a magnitude, so -40 and 40 both give 40. The width is only recomputed
                // when the row has deviations.
                _deviationCollectionViewLeadingConstant = Math.Abs(value);
                if (_hasDeviationValue)
                {
                    SetDeviationsSize();
                }
            }
        }

        public int BottomMargin
        {
            get => _bottomMargin;
            set
            {
                _bottomMargin = value;
                // Does nothing until some caller assigns SetBottomMargin.
                SetBottomMargin?.Invoke(_bottomMargin);
            }
        }

        internal Action<int> SetBottomMargin { get; set; }

        internal Action ChallengeHeights
        {
            get => _challengeHeights;
            set
            {
                _challengeHeights = value;
                (_deviationCollectionView.Adapter as KpiTableKpiElementDeviationAdapter).ChallengeHeights = value;
                // With no deviation items, the adapter has no cells to do the height check, so it
                // runs here at once.
                if (_deviationCollectionView.ItemsSource.Count() < 1)
                {
                    _challengeHeights?.Invoke();
                }
            }
        }

        public int Height
        {
            get => _height;
            set
            {
                if (!PeerReference.IsValid || LastKnownDataContext is null)
                {
                    return;
                }

                // The value is only stored; the height check itself is left to the
                // ChallengeHeights delegate.
                _height = value;
                ChallengeHeights?.Invoke();
            }
        }

        public ElementCell(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            // Order matters: SetSubscriptions uses _deviationCollectionView, which CreateLayout
            // assigns, and the bindings wait for a data context.
            CreateLayout();
            SetSubscriptions();
            this.DelayBind(CreateBindings);
        }

        public static void InitViewHolderPool()
        {
            // The pool limit is keyed by the same layout id that CreateLayout gives to the
            // template selector. Up to 2048 spare deviation cells are kept across all rows.
            _commonPool.SetMaxRecycledViews(Resource.Layout.l_Kpi_framework_table_element_deviation_cell, 2048);
        }

        /// <summary>
        /// Drops the spare views, which hold the activity they were inflated in.
        /// </summary>
        public static void ClearViewHolderPool() => _commonPool.Clear();

        void CreateLayout()
        {
            _tableItem_Element = ItemView.FindViewById<ConstraintLayout>(Resource.Id.KpiFrameworkTable_panel_Element);
            _labelContainer = _tableItem_Element.FindViewById<LinearLayout>(Resource.Id.KpiFrameworkTable_Label_KpiElementTitle_LabelContainer);
            _elementNameLabel = _tableItem_Element.FindViewById<DisclosingLabel>(Resource.Id.KpiFrameworkTable_Label_KpiElementTitle);
            _elementNameLabel.Typeface = CommonViews.Ui.RegularTypeFace;
            _elementsCellValueContainer = _tableItem_Element.FindViewById<ConstraintLayout>(Resource.Id.KpiFrameworkTable_ElementCell_ValueContainer);
            _elementsCellIndent = _tableItem_Element.FindViewById<Space>(Resource.Id.KpiFrameworkTable_ElementCell_Indent);
            _valueLabel = _tableItem_Element.FindViewById<DeltaTextView>(Resource.Id.KpiFrameworkTable_Label_KpiElementValue);
            _valueLabel.Typeface = CommonViews.Ui.RegularTypeFace;
            _valueNumberFormatLabel = _tableItem_Element.FindViewById<DeltaTextView>(Resource.Id.KpiFrameworkTable_Label_KpiElementValueNumberFormat);
            _valueNumberFormatLabel.Typeface = CommonViews.Ui.LightTypeFace;
            _deviationCollectionView = _tableItem_Element.FindViewById<ScrollResponsiveMvxRecyclerView>(Resource.Id.KpiFrameworkTable_KpiElement_DeviationCollectionView);
            // Every deviation item uses one layout, the same one the shared pool is sized for.
            _deviationCollectionView.ItemTemplateSelector = new MvxDefaultTemplateSelector(Resource.Layout.l_Kpi_framework_table_element_deviation_cell);
            _deviationCollectionViewAdapter = new KpiTableKpiElementDeviationAdapter(BindingContext as IMvxAndroidBindingContext, ChallengeHeights);
            _deviationCollectionView.Adapter = _deviationCollectionViewAdapter;
            _horizontalLayoutManager = new PreFetchingLayoutManager(ItemView.Context, LinearLayoutManager.Horizontal, false);
            _deviationCollectionView?.SetLayoutManager(_horizontalLayoutManager);
            // The snap helper is built on the adapter so it can work with the looping positions,
            // and it is attached after the adapter and layout manager are in place.
            _pagerSnapHelper = new LoopScrollPagerSnapHelper(_deviationCollectionViewAdapter);
            _pagerSnapHelper.AttachToRecyclerView(_deviationCollectionView);
            _deviationCollectionView.SetRecycledViewPool(_commonPool);
            // The inner list calls this when a snap may have changed the visible page, which
            // writes the new selection back.
            _deviationCollectionView.MaybeNotifySnapPositionChange = OnDeviationRecyclerViewSettling;
            _sparkline = _tableItem_Element.FindViewById<Sparkline>(Resource.Id.KpiFrameworkTable_Sparkline_ElementSparkline);
        }

        void CreateBindings()
        {
            var bindingSet = this.CreateBindingSet<ElementCell, ElementVm>();
            bindingSet.Bind(this).For(view => view.SelectedDeviationValue).To(vm => vm.SelectedDeviationValue);
            bindingSet.Bind(this).For(view => view.DeviationValueSelectionCommand).To(vm => vm.SelectCommand);
            bindingSet.Bind(_deviationCollectionView).For(view => view.ItemsSource).To(vm => vm.DeviationValues);
            // The whole panel, the label container and the value container all run SelectCommand
            // on a tap. Deviation taps reach the same command through ItemClick in
            // SetSubscriptions.
            bindingSet.Bind(_tableItem_Element).For(v => v.BindClick()).To(vm => vm.SelectCommand);
            bindingSet.Bind(_elementNameLabel).For(view => view.Text).To(vm => vm.ElementName);
            bindingSet.Bind(_elementNameLabel).For(v => v.BindTextColor()).To(vm => vm.TitleColor).WithConversion<ColorToColorConverter>();
            bindingSet.Bind(_valueLabel).To(vm => vm.InformationValue.DisplayedValue);
            bindingSet.Bind(_valueNumberFormatLabel).To(vm => vm.InformationValue.DisplayedFormat);
            // Before the font height resolves, the label uses the fallback of 14 dip.
            bindingSet.Bind(this).For(view => view.ValueTextSize).To(vm => vm.InformationValue.FontHeight).WithFallback(14);
            bindingSet.Bind(_valueLabel).For(g => g.BindTextColor()).To(vm => vm.InformationValue.FontColor).WithConversion<ColorToColorConverter>().WithFallback(Color.Gray);
            bindingSet.Bind(_valueNumberFormatLabel).For(g => g.BindTextColor()).To(vm => vm.InformationValue.FontColor).WithConversion<ColorToColorConverter>().WithFallback(Color.Gray);
            bindingSet.Bind(_elementNameLabel).For(view => view.BindBackgroundColor()).To(vm => vm.BackgroundColor).WithConversion<ColorToColorConverter>().WithFallback(Color.Gray);
            bindingSet.Bind(_elementsCellValueContainer).For(view => view.BindBackgroundColor()).To(vm => vm.BackgroundColor).WithConversion<ColorToColorConverter>().WithFallback(Color.Gray);
            bindingSet.Bind(_deviationCollectionView).For(view => view.BindBackgroundColor()).To(vm => vm.BackgroundColor).WithConversion<ColorToColorConverter>().WithFallback(Color.Gray);
            bindingSet.Bind(this).For(c => c.BottomMargin).To(vm => vm.BottomSpacing);
            bindingSet.Bind(this).For(view => view.DeviationCollectionViewLeadingConstant).To(vm => vm.DeviationCollectionViewLeadingConstant);
            bindingSet.Bind(_labelContainer).For(v => v.BindClick()).To(vm => vm.SelectCommand);
            bindingSet.Bind(_elementsCellValueContainer).For(v => v.BindClick()).To(vm => vm.SelectCommand);
            // Long presses are split: on the name they add to the filter, on the value they show
            // the information value percentage, and on a deviation item they show that deviation's
            // percentage.
            bindingSet.Bind(_elementNameLabel).For(v => v.BindLongClick()).To(vm => vm.AddToFilterCommand);
            bindingSet.Bind(_labelContainer).For(v => v.BindLongClick()).To(vm => vm.AddToFilterCommand);
            bindingSet.Bind(_elementsCellValueContainer).For(v => v.BindLongClick()).To(vm => vm.ShowInformationValuePercentageCommand);
            bindingSet.Bind(_deviationCollectionView).For(v => v.ItemLongClick).To(vm => vm.ShowDeviationValuePercentageCommand);
            bindingSet.Bind(this).For(v => v.Height).To(vm => vm.Height);
            bindingSet.Bind(_sparkline).For(v => v.DataContext).To(vm => vm.DisplayedSparkline);
            // A visible sparkline hides the value container and the deviation list. The false
            // fallback keeps both shown when there is no sparkline.
            bindingSet.Bind(_elementsCellValueContainer).For(v => v.BindHidden()).To(vm => vm.DisplayedSparkline.IsVisible).WithFallback(false);
            bindingSet.Bind(_deviationCollectionView).For(v => v.BindHidden()).To(vm => vm.DisplayedSparkline.IsVisible).WithFallback(false);
            bindingSet.Apply();
        }

        void BindingContext_DataContextChanged(object sender, EventArgs e)
        {
            _hasDataContextChanged = true;
        }

        void SetDeviationsSize()
        {
            if (DataContext is null)
            {
                return;
            }

            // Width in dp is the leading constant plus the magnitude of the view model's trailing
            // constant, then converted to pixels. For example, 120 and -16 give 136 dp.
            _deviationCollectionView.SetWidth((int)Util.GetPxFromDp(DeviationCollectionViewLeadingConstant + Math.Abs(DataContext.ValueFormatLabelTrailingConstant)));
            // A new width can shift which page is showing, so the list is put back on the selected
            // value.
            if (SelectedDeviationValue is not null)
            {
                var newScrollPosition = _deviationCollectionViewAdapter.GetCurrentScrollPosition(SelectedDeviationValue);
                _isTriggeredScroll = true;
                _deviationCollectionView.ScrollToPosition(newScrollPosition);
            }
        }


        void OnDeviationRecyclerViewSettling(DeltaMvxRecyclerView recyclerView)
        {
            // While the user is still dragging, the snap target is not final.
            if (_deviationCollectionViewAdapter.IsDragging)
            {
                return;
            }

            // After a snap exactly one page should be fully visible. NoPosition means none is, so
            // nothing is selected.
            var visiblePosition = _horizontalLayoutManager.FindFirstCompletelyVisibleItemPosition();
            if (visiblePosition != RecyclerView.NoPosition)
            {
                _deviationCollectionViewAdapter.ScrollEndPosition = visiblePosition;
                // An item that is not a DrilledKpiValueVm leaves the selection null.
                LastKnownDataContext.SelectedDeviationValue = _deviationCollectionViewAdapter.ItemsSource.ElementAt(visiblePosition) as DrilledKpiValueVm;
                // The adapter corrects the raw position so the loop stays in range before the list
                // jumps there; the view model is notified last, once its selection is set.
                _deviationCollectionView.ScrollToPosition(_deviationCollectionViewAdapter.GetCorrectedPosition(visiblePosition));
                DataContext.OnSelectedDeviationChanged();
            }
        }


        TouchDownXCoordinateMvxRecyclerView GetOuterHorizontalRecycler(View view)
        {
            // The walk starts at the parent, so the inner list itself is never returned. It stops
            // at the first DeltaMvxRecyclerView or ScrollView. The result is null when that
            // ancestor is not a TouchDownXCoordinateMvxRecyclerView or when none is found.
            var viewGroup = view.Parent as ViewGroup;
            while (viewGroup is not null && (viewGroup is not DeltaMvxRecyclerView && viewGroup is not ScrollView))
            {
                viewGroup = viewGroup.Parent as ViewGroup;
            }

            return viewGroup as TouchDownXCoordinateMvxRecyclerView;
        }


        void OnInnerRecyclerViewInterceptTouchEvent(object sender, RecyclerView.InterceptTouchEventEventArgs e)
        {
            var innerRecycler = sender as ScrollResponsiveMvxRecyclerView;
            if (!innerRecycler.PeerReference.IsValid)
            {
                return;
            }

            // The gesture detector is rebuilt if its Java peer has been collected; otherwise it
            // could not be fed this event.
            if (!innerRecycler.GestureDetector.PeerReference.IsValid)
            {
                innerRecycler.RefreshGestureDetector();
            }

            // The detector updates DidScroll and IsHorizontallyScrolled, and the branches below
            // read them.
            innerRecycler.GestureDetector.OnTouchEvent(e.Event);

            // For a vertical scroll outside a horizontal gesture, the parent may intercept again
            // so the outer list scrolls.
            if (innerRecycler.GestureListener.DidScroll && !innerRecycler.GestureListener.IsHorizontallyScrolled && !_isHorizontallyScrolling)
            {
                ((innerRecycler).Parent as ViewGroup).RequestDisallowInterceptTouchEvent(false);
            }
            else if (innerRecycler.ItemsSource.Count() <= 1 && innerRecycler.GestureListener.DidScroll)
            {
                // With one item or none there is nothing to page through. If this list owns the
                // shared touched handle, it passes the handle to the enclosing horizontal list, or
                // 0 when there is none, and the gesture is released.
                if (TouchDownXCoordinateMvxRecyclerView.touchedRecycler == innerRecycler.PeerReference.Handle)
                {
                    TouchDownXCoordinateMvxRecyclerView.touchedRecycler = GetOuterHorizontalRecycler(innerRecycler)?.PeerReference.Handle ?? 0;
                }

                ((innerRecycler).Parent as ViewGroup).RequestDisallowInterceptTouchEvent(false);
            }
            else
            {
                ((innerRecycler).Parent as ViewGroup).RequestDisallowInterceptTouchEvent(true);
                // The inner list keeps the gesture and the parent is blocked. Handled stays false
                // so the inner list still processes the event itself.
                e.Handled = false;

                if (innerRecycler.GestureListener.DidScroll && innerRecycler.GestureListener.IsHorizontallyScrolled && !_isHorizontallyScrolling)
                {
                    _isHorizontallyScrolling = true;
                }
            }

            // At the end of a gesture the flag is reset and the snap is evaluated right away,
            // without waiting for the settling callback.
            if (e.Event.Action == MotionEventActions.Up)
            {
                if (_isHorizontallyScrolling)
                {
                    _isHorizontallyScrolling = false;
                }

                OnDeviationRecyclerViewSettling(innerRecycler);
            }

            // Cleared after each event so DidScroll only describes the next movement.
            innerRecycler.GestureListener.DidScroll = false;
        }

        void _deviationCollectionView_ScrollChange(object sender, View.ScrollChangeEventArgs point)
        {

            if (!IsValid || LastKnownDataContext is null)
            {
                return;
            }

            // The offset is taken from the list rather than the event arguments, and is kept even
            // when nothing is published.
            var scrollXPosition = (sender as MvvmCross.DroidX.RecyclerView.MvxRecyclerView).ComputeHorizontalScrollOffset();
            _horizontalScrollXCoordinate = scrollXPosition;
            if (!_isTriggeredScroll)
            {
                var elementVm = LastKnownDataContext;
                // A scroll made by the user is broadcast as an absolute offset, and other cells in
                // the same scroll group follow it.
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new DeviationScrollMessage(this, elementVm, new PointF(_horizontalScrollXCoordinate, 0)));
            }
            else
            {
                _isTriggeredScroll = false;
                // The first ScrollChange after a scroll made from code only clears the flag.
                // Neither publishing nor the border stop runs for it.
                return;
            }

            // Only scrolls made by the user are checked against the neighbouring page border.
            _deviationCollectionViewAdapter.StopScrollAtNeighboringBorder(_deviationCollectionView);
        }

        void HandleDeviationScrollMessage(DeviationScrollMessage msg)
        {
            // A cell ignores messages it published itself, which it recognises by its own view
            // model, and messages without a sender view model.
            if (!IsValid || LastKnownDataContext is null || msg.ScrollingItemModelObject is null || msg.ScrollingItemModelObject == LastKnownDataContext)
            {
                return;
            }

            var x = (int)msg.ContentOffset.X;

            if (_horizontalScrollXCoordinate != x && msg.ScrollingItemModelObject is ElementVm elementVm && elementVm.GroupScrollId == LastKnownDataContext.GroupScrollId)
            {
                if (IsValid)
                {
                    _isTriggeredScroll = true;
                    // The list scrolls by the difference from its own offset; for example, a
                    // message at 300 with a current offset of 120 gives ScrollBy(180). The flag
                    // set first keeps this scroll from being broadcast again.
                    _deviationCollectionView.ScrollBy(x - _deviationCollectionView.ComputeHorizontalScrollOffset(), 0);
                }

                _horizontalScrollXCoordinate = x;
            }
        }

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            if (DataContext is not null)
            {
                // The indent is only updated once per data context change, and negative
                // indentation leaves the current width in place.
                if (_hasDataContextChanged && Indentation >= 0)
                {
                    // Update element indentation
                    int spaceInPx = (int)Util.GetPxFromDp(Indentation);
                    if (_elementsCellIndent.LayoutParameters.Width != spaceInPx)
                    {
                        _elementsCellIndent.LayoutParameters.Width = spaceInPx;
                    }
                    _hasDataContextChanged = false;
                }

                if (_hasDeviationValue)
                {
                    // A recycled holder may show another element's page, so the view model's
                    // selection is applied again, which also scrolls to it.
                    this.SelectedDeviationValue = DataContext.SelectedDeviationValue;
                }
            }
        }

        public override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // Both flags are reset so a scroll flag left from the previous attachment does not
            // swallow the first user scroll after reattach.
            _isTriggeredScroll = false;
            _isHorizontallyScrolling = false;
        }

        public void ParentCalledCreateBindings()
        {
            // A null list and an empty list both count as having no deviations.
            _hasDeviationValue = LastKnownDataContext?.DeviationValues?.Count > 0;
            if (_hasDeviationValue)
            {
                SetDeviationsSize();
                // The width is set before the list is shown; without deviations the list takes no
                // space in the layout.
                _deviationCollectionView.Visibility = ViewStates.Visible;
            }
            else if (!_hasDeviationValue)
            {
                _deviationCollectionView.Visibility = ViewStates.Gone;
            }
        }

        void SetSubscriptions()
        {
            // The handler runs on the main thread because it scrolls views.
            _deviationScrollMessage = Mvx.IoCProvider.Resolve<IMvxMessenger>().SubscribeOnMainThread<DeviationScrollMessage>(HandleDeviationScrollMessage);
            if (_deviationCollectionView.PeerReference.IsValid)
            {
                _deviationCollectionView.InterceptTouchEvent += OnInnerRecyclerViewInterceptTouchEvent;
                _deviationCollectionView.ScrollChange += _deviationCollectionView_ScrollChange;
            }

            BindingContext.DataContextChanged += BindingContext_DataContextChanged;

            // ItemClick gets a fixed command that reads DeviationValueSelectionCommand each time
            // it runs, so a later rebind of that property takes effect without reassigning
            // ItemClick. It always passes null as the parameter.
            _executeDeviationValueSelectionCommand = new MvxCommand(() => { DeviationValueSelectionCommand?.Execute(null); });
            _deviationCollectionView.ItemClick = _executeDeviationValueSelectionCommand;
        }

        void UnsetSubscriptions()
        {
            if (_deviationCollectionView.PeerReference.IsValid)
            {
                _deviationCollectionView.InterceptTouchEvent -= OnInnerRecyclerViewInterceptTouchEvent;
                _deviationCollectionView.ScrollChange -= _deviationCollectionView_ScrollChange;
            }

            if (_deviationScrollMessage is not null)
            {
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Unsubscribe<DeviationScrollMessage>(_deviationScrollMessage);
                // Nulled so a second call does not unsubscribe again.
                _deviationScrollMessage = null;
            }

            BindingContext.DataContextChanged -= BindingContext_DataContextChanged;
        }

        public override void OnViewRecycled()
        {
            if (PeerReference.IsValid)
            {
                // Clears the delegate here and in the adapter, so a recycled row does not keep
                // calling the previous height check.
                ChallengeHeights = null;
            }

            base.OnViewRecycled();
        }
        protected override void Dispose(bool disposing)
        {
            // Unsubscribes before base disposal so the messenger, the inner list and the binding
            // context stop calling into this holder.
            UnsetSubscriptions();
            base.Dispose(disposing);
        }
    }
}
