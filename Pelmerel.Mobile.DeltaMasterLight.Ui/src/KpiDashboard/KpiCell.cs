/*
 * Displays one KPI row of a dashboard list: a view holder bound to a TreeItem whose ModelObject is
 * read as a KpiVm, showing the selected value group's title, colored background, outlier button,
 * sparkline and three horizontal paging lists of periods, value groups and deviation values. Views
 * are looked up and wired in the constructor, but bindings are created only once a data context
 * exists, because they read DataContext directly. When the user swipes a list, the settled item is
 * written back into the view model as its new selection. The list's horizontal offset is also
 * published through the MvvmCross messenger so that other rows with matching KPIs scroll by the
 * same amount. A per-list flag marks scrolls caused by such messages so that they are not
 * published again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Bindings;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.PagerSnapHelpers;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Animation.Animations;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Sparklines;
using MvvmCross;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Combiners;
using MvvmCross.Binding.Extensions;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Plugin.Color.Platforms.Android.Binding;
using Resource = DeltaWorks.DeltaMasterLight.Droid.Resource;
using AColor = Android.Graphics.Color;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard
{
    public class KpiCell : TypedMvxRecyclerViewHolder<TreeItem>
    {
        /// <summary>
        /// Maximum number of spare item views kept for each header layout in each shared pool.
        /// </summary>
        private const int CellsPoolSize = 256;
        /// <summary>
        /// The three pools are static, so the nested lists of every KpiCell draw spare item views
        /// from the same pools instead of each row inflating its own.
        /// </summary>
        private static readonly RecyclerView.RecycledViewPool DeviationCellsPool;
        private static readonly RecyclerView.RecycledViewPool ValueGroupCellsPool;
        private static readonly RecyclerView.RecycledViewPool PeriodCellsPool;

        private ConstraintLayout _tableItem;
        private View _background;
        private Button _changeOutlierButton;
        private RelativeLayout _titleContainer;
        private DeltaTextView _titleLabel;
        private DeltaTextView _latestFilterLabel;
        private View _periodsBorder;
        private View _valueGroupsBorder;
        private View _sparklineBackground;
        private Sparkline _sparkline;

        /// <summary>
        /// These bindings follow one property of the selected value group, named in CreateBindings.
        /// Each gets an action that applies the value directly and a list of animations that can
        /// apply it instead. They stay null until CreateBindings has run.
        /// </summary>
        private AnimatableBinding<KpiValueGroupVm> _animatableTitleLabelBinding;
        private AnimatableBinding<KpiValueGroupVm> _animatableBackgroundColorBinding;
        private AnimatableBinding<KpiValueGroupVm> _animatableValueCaptionBorderTrailingConstraintBinding;

        private ScrollResponsiveMvxRecyclerView _deviationsRecyclerView;
        private KpiTableKpiGroupColumnsDeviationAdapter _deviationsRecyclerViewAdapter;
        private PreFetchingLayoutManager _deviationsLayoutManager;
        private ScrollResponsiveMvxRecyclerView _valueGroupsRecycler;
        private ValueGroupsAdapter _valueGroupsAdapter;
        private PreFetchingLayoutManager _valueGroupsLayoutManager;
        private ScrollResponsiveMvxRecyclerView _periodsRecycler;
        private PeriodsAdapter _periodsAdapter;
        private PreFetchingLayoutManager _periodsLayoutManager;

        /// <summary>
        /// Each list has the same trio: a subscription token kept for the cell's lifetime and
        /// disposed in Dispose, a flag set just before a scroll caused by another row's message,
        /// and the last horizontal offset this cell has seen or applied.
        /// </summary>
        private MvxSubscriptionToken _periodScrollMessage;
        /// <summary>
        /// True from the moment HandlePeriodScrollMessage calls ScrollBy until the next
        /// ScrollChange event clears it, so that the echoed event is not published back to the
        /// other rows.
        /// </summary>
        private bool _isTriggeredPeriodsScroll;
        /// <summary>
        /// Compared with the offset of every incoming event or message, so that an offset already
        /// seen is neither published again nor scrolled to again.
        /// </summary>
        private int _horizontalPeriodScrollCoordinate;

        private MvxSubscriptionToken _valueGroupScrollMessage;
        private bool _isTriggeredValueGroupScroll;
        private int _horizontalValueGroupScrollCoordinate;

        private MvxSubscriptionToken _deviationScrollMessage;
        private bool _isTriggeredDeviationsScroll;
        private int _horizontalDeviationsScrollCoordinate;
        /// <summary>
        /// Set by ParentCalledCreateBindings; OnAttachedToWindow restores the deviation scroll
        /// position only when it is true.
        /// </summary>
        private bool _hasDeviationValue;

        /// <summary>
        /// Target of a binding to the view model's SelectedDeviationValue. A non-null value scrolls
        /// the deviations list to the position the adapter reports for it, rather than to a plain
        /// index into the items.
        /// </summary>
        public object SelectedDeviationValue
        {
            get => _selectedDeviationValue;
            set
            {
                // PeerReference.IsValid is false once the Java peer is gone; the value is then
                // dropped without being stored, so none of the views are touched.
                if (!IsValid) return;
                _selectedDeviationValue = value;
                if (_selectedDeviationValue != null)
                {
                    var index = _deviationsRecyclerViewAdapter.GetCurrentScrollPosition(value);
                    _deviationsRecyclerView.ScrollToPosition(index);
                }
            }
        }

        /// <summary>
        /// Target of a binding to the view model's SelectedPeriod. A non-null value scrolls the
        /// periods list to the item's index in ItemsSource.
        /// </summary>
        public object SelectedPeriod
        {
            get => _selectedPeriod;
            set
            {
                if (!IsValid) return;
                _selectedPeriod = value;
                if (_selectedPeriod != null)
                {
                    // With no recycler or no items source this falls back to position 0.
                    var scrollPos = _periodsRecycler?.ItemsSource?.OfType<object>().IndexOf(_selectedPeriod) ?? 0;
                    _periodsRecycler.ScrollToPosition(scrollPos);
                }
            }
        }

        /// <summary>
        /// Guards every setter and scroll handler against running after the underlying Android
        /// object has been released.
        /// </summary>
        private bool IsValid => PeerReference.IsValid;

        private object _selectedDeviationValue;
        private object _selectedPeriod;

        /// <summary>
        /// Target of a binding to the view model's SelectedKpiValueGroup. Besides scrolling the
        /// value groups list to the group, it repoints the three animatable bindings at the new
        /// group so that its title, color and caption width are shown.
        /// </summary>
        public KpiValueGroupVm SelectedValueGroup
        {
            get => _selectedValueGroup;
            set
            {
                if (!IsValid) return;
                _selectedValueGroup = value;
                // Runs before the null check, so a null group also clears the animatable bindings'
                // data context.
                UpdateAnimatableBindingsDataContext(_selectedValueGroup);
                if (_selectedValueGroup != null)
                {
                    var scrollPos = _valueGroupsRecycler?.ItemsSource?.OfType<object>().IndexOf(_selectedValueGroup) ?? 0;
                    _valueGroupsRecycler.ScrollToPosition(scrollPos);
                }
            }
        }

        private KpiValueGroupVm _selectedValueGroup;

        /// <summary>
        /// Target of the PeriodBorderHeight binding. The value is in dp; it is converted by
        /// Util.GetPxFromDp and then truncated toward zero by the int cast before being set as the
        /// periods border height.
        /// </summary>
        public float BorderHeightConstant
        {
            get => _borderHeightConstant;
            set
            {
                // Ignored until a data context has been bound, and after the Java peer is gone.
                if (!PeerReference.IsValid || LastKnownDataContext == null) return;
                _borderHeightConstant = value;
                _periodsBorder.SetHeight((int) Util.GetPxFromDp(_borderHeightConstant));
            }
        }

        private float _borderHeightConstant;

        /// <summary>
        /// Each pool is sized for the one header layout that its list inflates; the layout ids
        /// match the ItemTemplateId set in CreateLayout.
        /// </summary>
        static KpiCell()
        {
            DeviationCellsPool = new RecyclerView.RecycledViewPool();
            DeviationCellsPool.SetMaxRecycledViews(Resource.Layout.KpiDeviationHeader, CellsPoolSize);

            PeriodCellsPool = new RecyclerView.RecycledViewPool();
            PeriodCellsPool.SetMaxRecycledViews(Resource.Layout.PeriodsHeader, CellsPoolSize);

            ValueGroupCellsPool = new RecyclerView.RecycledViewPool();
            ValueGroupCellsPool.SetMaxRecycledViews(Resource.Layout.KpiValueGroupHeader, CellsPoolSize);
        }

        /// <summary>
        /// Drops the spare views, which hold the activity they were inflated in.
        /// </summary>
        public static void ClearViewHolderPools()
        {
            DeviationCellsPool.Clear();
            PeriodCellsPool.Clear();
            ValueGroupCellsPool.Clear();
        }


        /// <summary>
        /// Runs the three subscriptions first, then CreateLayout, then schedules CreateBindings.
        /// This order matters because the bindings target the views and adapters that CreateLayout
        /// creates.
        /// </summary>
        public KpiCell(View itemView, MvxAndroidBindingContext context) : base(itemView, context)
        {
            _tableItem = itemView.FindViewById<ConstraintLayout>(Resource.Id.TableItem);
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // SubscribeOnMainThread delivers the messages on the UI thread, so the handlers can
            // scroll the views directly.
            _periodScrollMessage = messenger.SubscribeOnMainThread<PeriodScrollMessage>(HandlePeriodScrollMessage);
            _valueGroupScrollMessage = messenger.SubscribeOnMainThread<GroupScrollMessage>(HandleValueGroupScrollMessage);
            _deviationScrollMessage = messenger.SubscribeOnMainThread<DeviationScrollMessage>(HandleDeviationScrollMessage);

            CreateLayout();
            // Deferred because CreateBindings reads DataContext.ModelObject to build the
            // animatable bindings, which needs a bound TreeItem.
            this.DelayBind(CreateBindings);
        }

        /// <summary>
        /// Looks up the child views and sets up each of the three horizontal lists with its shared
        /// pool, its adapter, a horizontal layout manager, a snap helper and the settle and scroll
        /// handlers.
        /// </summary>
        private void CreateLayout()
        {
            _background = _tableItem.FindViewById<View>(Resource.Id.BackgroundView);
            _titleContainer = _tableItem.FindViewById<RelativeLayout>(Resource.Id.KpiValueGroupTitleContainer);
            _titleLabel = _tableItem.FindViewById<DeltaTextView>(Resource.Id.KpiValueGroupTitle);
            _titleLabel.Typeface = CommonViews.Ui.MediumTypeFace;
            _latestFilterLabel = _tableItem.FindViewById<DeltaTextView>(Resource.Id.KpiValueGroupLatestFilter);
            _latestFilterLabel.Typeface = CommonViews.Ui.MediumTypeFace;
            _latestFilterLabel.Visibility = ViewStates.Gone;
            _periodsBorder = _tableItem.FindViewById<View>(Resource.Id.PeriodsBorder);
            _valueGroupsBorder = _tableItem.FindViewById<View>(Resource.Id.KpiValueGroupLayoutBorder);
            _sparklineBackground = _tableItem.FindViewById<View>(Resource.Id.SparklineTransparentBackground);

            _periodsRecycler = _tableItem.FindViewById<ScrollResponsiveMvxRecyclerView>(Resource.Id.PeriodsRecycler);
            _periodsRecycler.SetRecycledViewPool(PeriodCellsPool);
            _periodsAdapter = new PeriodsAdapter(BindingContext as IMvxAndroidBindingContext);
            _periodsRecycler.Adapter = _periodsAdapter;
            _periodsRecycler.ItemTemplateId = Resource.Layout.PeriodsHeader;
            _periodsLayoutManager = new PreFetchingLayoutManager(ItemView.Context, RecyclerView.Horizontal, false);
            _periodsRecycler.SetLayoutManager(_periodsLayoutManager);
            var periodsPagerSnapHelper = new PagerSnapHelper();
            // Periods use a plain PagerSnapHelper, while value groups and deviations use
            // LoopScrollPagerSnapHelper built around their adapters.
            periodsPagerSnapHelper.AttachToRecyclerView(_periodsRecycler);
            // Called when the list may have snapped onto a new item; the handler turns the settled
            // position into a view model selection.
            _periodsRecycler.MaybeNotifySnapPositionChange = OnPeriodsRecyclerViewSettling;
            // Fires for every offset change, whether from the user or from ScrollBy in
            // HandlePeriodScrollMessage, and is the point where offsets are published to the other
            // rows.
            _periodsRecycler.ScrollChange += PeriodsRecyclerViewScrollChange;

            _valueGroupsRecycler = _tableItem.FindViewById<ScrollResponsiveMvxRecyclerView>(Resource.Id.KpiValueGroupRecyclerView);
            _valueGroupsRecycler.SetRecycledViewPool(ValueGroupCellsPool);
            _valueGroupsAdapter = new ValueGroupsAdapter(BindingContext as IMvxAndroidBindingContext);
            _valueGroupsRecycler.Adapter = _valueGroupsAdapter;
            _valueGroupsRecycler.ItemTemplateId = Resource.Layout.KpiValueGroupHeader;
            _valueGroupsLayoutManager = new PreFetchingLayoutManager(ItemView.Context, RecyclerView.Horizontal, false);
            _valueGroupsRecycler.SetLayoutManager(_valueGroupsLayoutManager);
            var valueGroupsPagerSnapHelper = new LoopScrollPagerSnapHelper(_valueGroupsAdapter);
            valueGroupsPagerSnapHelper.AttachToRecyclerView(_valueGroupsRecycler);
            _valueGroupsRecycler.MaybeNotifySnapPositionChange = OnValueGroupsRecyclerViewSettling;
            _valueGroupsRecycler.ScrollChange += ValueGroupsRecylcerViewScrollChange;

            _changeOutlierButton = _tableItem.FindViewById<Button>(Resource.Id.ChangeOutlierButton);

            _deviationsRecyclerView = _tableItem.FindViewById<ScrollResponsiveMvxRecyclerView>(Resource.Id.KpiDeviationRecyclerView);
            _deviationsRecyclerView.ItemTemplateId = Resource.Layout.KpiDeviationHeader;
            _deviationsRecyclerViewAdapter = new KpiTableKpiGroupColumnsDeviationAdapter(BindingContext as IMvxAndroidBindingContext);
            _deviationsRecyclerView.Adapter = _deviationsRecyclerViewAdapter;
            _deviationsLayoutManager = new PreFetchingLayoutManager(ItemView.Context, RecyclerView.Horizontal, false);
            // The deviations list gets its shared pool after its adapter and layout manager are
            // set, unlike the other two lists.
            _deviationsRecyclerView?.SetLayoutManager(_deviationsLayoutManager);
            var deviationPagerSnapHelper = new LoopScrollPagerSnapHelper(_deviationsRecyclerViewAdapter);
            deviationPagerSnapHelper.AttachToRecyclerView(_deviationsRecyclerView);
            _deviationsRecyclerView.SetRecycledViewPool(DeviationCellsPool);
            _deviationsRecyclerView.MaybeNotifySnapPositionChange = OnDeviationRecyclerViewSettling;
            _deviationsRecyclerView.ScrollChange += DeviationsRecyclerViewScrollChange;

            _sparkline = _tableItem.FindViewById<Sparkline>(Resource.Id.SparklineCell);
        }


        /// <summary>
        /// Binds the row's views and commands to the KpiVm's SelectedKpiValueGroup, with the value
        /// group list bound to KpiValueGroups, and then creates the three animatable bindings for
        /// title, background color and caption width.
        /// </summary>
        private void CreateBindings()
        {
            var bindingSet = this.CreateBindingSet<KpiCell, TreeItem>();

            bindingSet.Bind(_deviationsRecyclerView)
                .For(view => view.ItemsSource)
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.DeviationValues);

            bindingSet.Bind(this)
                .For(view => view.SelectedDeviationValue)
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.SelectedDeviationValue);

            bindingSet.Bind(_deviationsRecyclerView)
                .For(v => v.ItemClick)
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.DeviationValueSelectionCommand);
            bindingSet.Bind(_deviationsRecyclerView)
                .For(v => v.ItemLongClick)
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.LongTouchBackgroundCommand);
            bindingSet.Bind(_titleContainer)
                .For(view => view.BindClick())
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.TitleTouchCommand);
            bindingSet.Bind(_titleContainer)
                .For(v => v.BindLongClick())
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.ShowStructureFiltersViewCommand);

            bindingSet.Bind(_periodsRecycler)
                .For(v => v.ItemsSource)
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.Periods);

            bindingSet.Bind(this)
                .For(v => v.SelectedPeriod)
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.SelectedPeriod);

            bindingSet.Bind(_periodsRecycler)
                .For(view => view.ItemClick)
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.StructureSelectionCommand);
            bindingSet.Bind(_periodsRecycler)
                .For(v => v.ItemLongClick)
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.LongTouchBackgroundCommand);
            // The OR combiner lets the periods list scroll when either the sparkline is visible or
            // the group allows changing period; it is locked only when both are false.
            bindingSet.Bind(_periodsLayoutManager).For(v => v.CanScroll).ByCombining(new MvxOrValueCombiner(),
                vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.DisplayedSparkline.IsVisible,
                vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.CanChangePeriod
            );
            bindingSet.Bind(this).For(v => v.BorderHeightConstant)
                .To(vm => ((KpiVm)vm.ModelObject).SelectedKpiValueGroup.PeriodBorderHeight);

            bindingSet.Bind(_valueGroupsRecycler)
                .For(v => v.ItemsSource)
                .To(vm => ((KpiVm) vm.ModelObject).KpiValueGroups);
            bindingSet.Bind(this)
                .For(v => v.SelectedValueGroup)
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup);
            bindingSet.Bind(_valueGroupsRecycler)
                .For(v => v.ItemClick)
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.InformationValueSelectionCommand);
            bindingSet.Bind(_valueGroupsRecycler)
                .For(v => v.ItemLongClick)
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.LongTouchBackgroundCommand);

            bindingSet.Bind(_changeOutlierButton)
                .For(view => view.Text)
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.OutlierButtonText).WithFallback("Error");
            // IsOutlierButtonHidden is inverted by the converter, so true yields a hidden button;
            // without a value the button falls back to Gone.
            bindingSet.Bind(_changeOutlierButton)
                .For(view => view.Visibility)
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.IsOutlierButtonHidden)
                .WithConversion<BoolToVisibilityInvertedConverter>()
                .WithFallback(ViewStates.Gone);
            bindingSet.Bind(_changeOutlierButton)
                .For(view => view.BindClick())
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.OutlierSelectionCommand);
            bindingSet.Bind(_titleLabel)
                .For(l => l.BindTextColor())
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.KpiColor)
                .WithConversion<ColorToColorConverter>()
                .WithFallback(AColor.Gray);

            // The sparkline gets the displayed sparkline object itself as its data context, and
            // the four bindings below switch the layout on its IsVisible flag.
            bindingSet.Bind(_sparkline)
                .For(v => v.DataContext)
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.DisplayedSparkline);

            // While the sparkline is visible, the value groups list, the deviations list and the
            // value groups border are hidden and the transparent sparkline background is shown.
            // With no value, the fallback false leaves the three hidden-bound views shown and the
            // background not shown.
            bindingSet.Bind(_valueGroupsRecycler)
                .For(v => v.BindHidden())
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.DisplayedSparkline.IsVisible)
                .WithFallback(false);

            bindingSet.Bind(_deviationsRecyclerView)
                .For(v => v.BindHidden())
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.DisplayedSparkline.IsVisible)
                .WithFallback(false);

            bindingSet.Bind(_valueGroupsBorder)
                .For(v => v.BindHidden())
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.DisplayedSparkline.IsVisible)
                .WithFallback(false);
            
            bindingSet.Bind(_sparklineBackground)
                .For(v => v.BindVisible())
                .To(vm => ((KpiVm) vm.ModelObject).SelectedKpiValueGroup.DisplayedSparkline.IsVisible)
                .WithFallback(false);

            // The animatable bindings below are created after Apply. They start from the group
            // selected at this moment; later group changes reach them through SelectedValueGroup.
            bindingSet.Apply();

            // The direct action sets the title text and requests a layout, since a new title can
            // change the label's width. The animation list is built by a lambda, and each entry
            // reads the title through the current data context rather than a captured value.
            _animatableTitleLabelBinding = new AnimatableBinding<KpiValueGroupVm>((DataContext.ModelObject as KpiVm)?.SelectedKpiValueGroup,
                () => { _titleLabel.Text = (DataContext.ModelObject as KpiVm)?.SelectedKpiValueGroup.Title; _titleLabel.RequestLayout(); },
                () => new List<AnimationData>
                {
                    AddFilterAnimation.CreateFilterCaptionFlashingAnimation(_titleLabel, _latestFilterLabel, () => (DataContext?.ModelObject as KpiVm)?.SelectedKpiValueGroup?.Title), 
                    DirectSetAnimation.CreateAnimation(_titleLabel, () => (DataContext?.ModelObject as KpiVm)?.SelectedKpiValueGroup?.Title)
                },
                nameof(KpiValueGroupVm.Title));
            
            _animatableBackgroundColorBinding = new AnimatableBinding<KpiValueGroupVm>((DataContext.ModelObject as KpiVm)?.SelectedKpiValueGroup,
                () =>
                {
                    // KpiColor is converted to an Android color. If the converter does not return
                    // an AColor, or there is no selected group, the background falls back to gray,
                    // the same default the animations use.
                    var kpiColor = (new ColorToColorConverter().Convert((DataContext?.ModelObject as KpiVm)?.SelectedKpiValueGroup.KpiColor, typeof(LinearLayout), null, CultureInfo.CurrentCulture) as AColor?) ??
                                   AColor.Gray;
                    _background.SetBackgroundColor(kpiColor);
                },
                () => new List<AnimationData>
                {
                    KpiValueScalingAnimation.CreateBackgroundColorTransitionAnimation(_background, () => (DataContext?.ModelObject as KpiVm)?.SelectedKpiValueGroup?.KpiColor ?? System.Drawing.Color.Gray),
                    AddFilterAnimation.CreateBackgroundColorDirectSetAnimation(_background, () => (DataContext?.ModelObject as KpiVm)?.SelectedKpiValueGroup?.KpiColor ?? System.Drawing.Color.Gray), 
                    DirectSetAnimation.CreateAnimation(_background, () => (DataContext?.ModelObject as KpiVm)?.SelectedKpiValueGroup?.KpiColor ?? System.Drawing.Color.Gray) 
                },
                nameof(KpiValueGroupVm.KpiColor));
            
            // Tracks ValueCaptionBorderTrailingConstant, and both its direct action and its
            // animations apply the new value through SetDeviationsSize.
            _animatableValueCaptionBorderTrailingConstraintBinding = new AnimatableBinding<KpiValueGroupVm>((DataContext.ModelObject as KpiVm)?.SelectedKpiValueGroup,
                SetDeviationsSize,
                () => new List<AnimationData>
                {
                    KpiValueScalingAnimation.CreateValueCaptionBorderConstraintDirectSetAnimation(SetDeviationsSize),
                    DirectSetAnimation.CreateAnimation(SetDeviationsSize)
                },
                nameof(KpiValueGroupVm.ValueCaptionBorderTrailingConstant));
        }

        /// <summary>
        /// Called from the SelectedValueGroup setter, which can run before CreateBindings, so each
        /// binding is checked for null. The cast to object makes the comparison by reference, and a
        /// binding is reassigned only when the group is a different instance.
        /// </summary>
        private void UpdateAnimatableBindingsDataContext(KpiValueGroupVm dataContext)
        {
            if (_animatableTitleLabelBinding != null && (object) _animatableTitleLabelBinding.DataContext != dataContext)
            {
                _animatableTitleLabelBinding.DataContext = dataContext;
            }

            if (_animatableBackgroundColorBinding != null && (object) _animatableBackgroundColorBinding.DataContext != dataContext)
            {
                _animatableBackgroundColorBinding.DataContext = dataContext;
            }
            
            if (_animatableValueCaptionBorderTrailingConstraintBinding != null && (object) _animatableValueCaptionBorderTrailingConstraintBinding.DataContext != dataContext)
            {
                _animatableValueCaptionBorderTrailingConstraintBinding.DataContext = dataContext;
            }
        }

        /// <summary>
        /// Sets the deviations list width from ValueCaptionBorderTrailingConstant. The absolute
        /// value is used, so -120 and 120 both give a 120 dp width before the px conversion and int
        /// truncation.
        /// </summary>
        private void SetDeviationsSize()
        {
            if (!(DataContext?.ModelObject is KpiVm kpiVm) || kpiVm.SelectedKpiValueGroup == null) return;
            _deviationsRecyclerView.SetWidth((int) Util.GetPxFromDp((float) Math.Abs(kpiVm.SelectedKpiValueGroup.ValueCaptionBorderTrailingConstant)));
            // After the width changes, the deviations and value groups lists are scrolled back to
            // the adapter positions of their selections. Unlike the SelectedValueGroup setter, the
            // value groups position comes from the adapter here, not from a plain index.
            if (SelectedDeviationValue != null)
            {
                int index = _deviationsRecyclerViewAdapter.GetCurrentScrollPosition(SelectedDeviationValue);
                _deviationsRecyclerView.ScrollToPosition(index);
            }
            if (SelectedValueGroup != null)
            {
                int index = _valueGroupsAdapter.GetCurrentScrollPosition(SelectedValueGroup);
                _valueGroupsRecycler.ScrollToPosition(index);
            }
        }

        /// <summary>
        /// Turns the period the list settled on into the view model's SelectedPeriod, then snaps
        /// the list exactly onto it and scrolls the sparkline to the same bar index.
        /// </summary>
        private void OnPeriodsRecyclerViewSettling(DeltaMvxRecyclerView recyclerView)
        {
            // Nothing is selected while a finger is still on the list; only the settle after
            // release counts.
            if (_periodsAdapter.IsDragging) return;
            int firstCompletelyVisibleItemPosition = _periodsLayoutManager.FindFirstCompletelyVisibleItemPosition();
            // -1 means no item is fully visible, for example when the list stops between two
            // pages, so the current selection is kept.
            if (firstCompletelyVisibleItemPosition == -1) return;

            _periodsAdapter.ScrollEndPosition = firstCompletelyVisibleItemPosition;

            (LastKnownDataContext.ModelObject as KpiVm).SelectedKpiValueGroup.SelectedPeriod =
                _periodsAdapter.ItemsSource.ElementAt(firstCompletelyVisibleItemPosition) as PeriodVm;
            _periodsRecycler.ScrollToPosition(firstCompletelyVisibleItemPosition);
            _sparkline.ScrollToOffScreenBar(firstCompletelyVisibleItemPosition);
        }

        /// <summary>
        /// Publishes user-driven offset changes of the periods list to the other rows. A change
        /// caused by HandlePeriodScrollMessage only clears the flag, which stops two rows from
        /// echoing each other's scrolls endlessly.
        /// </summary>
        private void PeriodsRecyclerViewScrollChange(object sender, View.ScrollChangeEventArgs point)
        {
            if (!IsValid || LastKnownDataContext?.ModelObject == null) return;
            int pos = (sender as MvxRecyclerView).ComputeHorizontalScrollOffset();
            // An event at an already known offset carries nothing new. It still clears a pending
            // triggered flag, so that a ScrollBy that did not move the list cannot swallow the
            // next user scroll.
            if (_horizontalPeriodScrollCoordinate == pos)
            {
                if (_isTriggeredPeriodsScroll) _isTriggeredPeriodsScroll = false;
                return;
            }

            _horizontalPeriodScrollCoordinate = pos;
            if (!_isTriggeredPeriodsScroll)
            {
                var kpiVm = LastKnownDataContext?.ModelObject;
                // The message carries this cell, its KpiVm and the offset as the X of a point
                // whose Y is always 0.
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new PeriodScrollMessage(this, kpiVm as KpiVm,
                    new PointF(_horizontalPeriodScrollCoordinate, 0)));
            }
            else
            {
                _isTriggeredPeriodsScroll = false;
            }
        }

        /// <summary>
        /// Applies another row's period offset to this row, but only when that row has the same
        /// time structure type and scale group and this row's selected group can change period.
        /// </summary>
        private void HandlePeriodScrollMessage(PeriodScrollMessage message)
        {
            // A null sender is ignored, and so is this row's own message, which is recognised by
            // reference equality of the KpiVm.
            if (message.ActiveKpi == null || message.ActiveKpi == (LastKnownDataContext.ModelObject as KpiVm)) return;

            if (message.ActiveKpi.Kpi.TimeStructureType != (LastKnownDataContext.ModelObject as KpiVm).Kpi.TimeStructureType
                || message.ActiveKpi.ScaleGroupId != (LastKnownDataContext.ModelObject as KpiVm).ScaleGroupId
                || !(LastKnownDataContext.ModelObject as KpiVm).SelectedKpiValueGroup.CanChangePeriod) return;

            var x = (int) message.ContentOffset.X;
            if (_horizontalPeriodScrollCoordinate != x)
            {
                if (IsValid)
                {
                    _isTriggeredPeriodsScroll = true;
                    // ScrollBy takes a delta, so the target offset is turned into a distance: with
                    // x = 600 and a current offset of 450 the list moves by 150 px. The triggered
                    // flag set just before keeps the resulting ScrollChange from being published.
                    _periodsRecycler.ScrollBy(x - _periodsRecycler.ComputeHorizontalScrollOffset(), 0);
                }

                // The coordinate is recorded even when the peer is no longer valid and nothing was
                // scrolled.
                _horizontalPeriodScrollCoordinate = x;
            }
        }

        /// <summary>
        /// Turns the settled value group into the KpiVm's SelectedKpiValueGroup, then scrolls to
        /// the position that the looping adapter's GetCorrectedPosition returns for the settled
        /// position.
        /// </summary>
        private void OnValueGroupsRecyclerViewSettling(DeltaMvxRecyclerView recyclerView)
        {
            if (_valueGroupsAdapter.IsDragging) return;
            int firstCompletelyVisibleItemPosition = _valueGroupsLayoutManager.FindFirstCompletelyVisibleItemPosition();
            if (firstCompletelyVisibleItemPosition == -1) return;

            _valueGroupsAdapter.ScrollEndPosition = firstCompletelyVisibleItemPosition;

            (LastKnownDataContext.ModelObject as KpiVm).SelectedKpiValueGroup =
                _valueGroupsAdapter.ItemsSource.ElementAt(firstCompletelyVisibleItemPosition) as KpiValueGroupVm;
            _valueGroupsRecycler.ScrollToPosition(_valueGroupsAdapter.GetCorrectedPosition(firstCompletelyVisibleItemPosition));
        }

        /// <summary>
        /// Same publish-or-clear logic as the periods handler. It also stops when the event's
        /// ScrollX equals OldScrollX, and it sends the TreeItem itself rather than the KpiVm.
        /// </summary>
        private void ValueGroupsRecylcerViewScrollChange(object sender, View.ScrollChangeEventArgs point)
        {
            if (!IsValid || LastKnownDataContext?.ModelObject == null) return;

            int pos = (sender as MvxRecyclerView).ComputeHorizontalScrollOffset();
            if (_horizontalValueGroupScrollCoordinate == pos || point.ScrollX == point.OldScrollX)
            {
                if (_isTriggeredValueGroupScroll) _isTriggeredValueGroupScroll = false;
                return;
            }

            _horizontalValueGroupScrollCoordinate = pos;
            if (!_isTriggeredValueGroupScroll)
            {
                var kpiVm = LastKnownDataContext?.ModelObject;
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new GroupScrollMessage(this, LastKnownDataContext,
                    new PointF(_horizontalValueGroupScrollCoordinate, 0)));
            }
            else
            {
                _isTriggeredValueGroupScroll = false;
            }
        }

        /// <summary>
        /// Follows another row's value group offset only when both model objects are KpiVm with the
        /// same ScaleGroupId. The sender is compared with this row's TreeItem by reference, so the
        /// row's own messages are skipped.
        /// </summary>
        private void HandleValueGroupScrollMessage(GroupScrollMessage message)
        {
            if (!IsValid || LastKnownDataContext == null || message.ScrollingItem == null ||
                message.ScrollingItem == LastKnownDataContext) return;
            var x = (int) message.ContentOffset.X;

            if (_horizontalValueGroupScrollCoordinate != x)
            {
                if (message.ScrollingItem.ModelObject is KpiVm scrollingItemKpiVm &&
                    LastKnownDataContext.ModelObject is KpiVm currentKpiVm &&
                    scrollingItemKpiVm.ScaleGroupId == currentKpiVm.ScaleGroupId)
                {
                    // Unlike the periods handler, the coordinate is stored before the validity
                    // check and only when the scale groups match.
                    _horizontalValueGroupScrollCoordinate = x;
                    if (IsValid)
                    {
                        _isTriggeredValueGroupScroll = true;
                        _valueGroupsRecycler.ScrollBy(x - _valueGroupsRecycler.ComputeHorizontalScrollOffset(), 0);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the settled deviation value into the selected group's SelectedDeviationValue,
        /// using the same drag and -1 guards and the same corrected-position snap as the value
        /// groups list.
        /// </summary>
        private void OnDeviationRecyclerViewSettling(DeltaMvxRecyclerView recyclerView)
        {
            if (_deviationsRecyclerViewAdapter.IsDragging) return;
            int firstCompletelyVisibleItemPosition = _deviationsLayoutManager.FindFirstCompletelyVisibleItemPosition();
            if (firstCompletelyVisibleItemPosition == -1) return;

            _deviationsRecyclerViewAdapter.ScrollEndPosition = firstCompletelyVisibleItemPosition;

            (LastKnownDataContext.ModelObject as KpiVm).SelectedKpiValueGroup.SelectedDeviationValue =
                _deviationsRecyclerViewAdapter.ItemsSource.ElementAt(firstCompletelyVisibleItemPosition) as KpiValueVm;
            _deviationsRecyclerView.ScrollToPosition(_deviationsRecyclerViewAdapter.GetCorrectedPosition(firstCompletelyVisibleItemPosition));
        }

        /// <summary>
        /// Like the periods handler, but for deviations; only a user-driven change also calls
        /// StopScrollAtNeighboringBorder, since the triggered branch returns before it.
        /// </summary>
        private void DeviationsRecyclerViewScrollChange(object sender, View.ScrollChangeEventArgs point)
        {
            if (!IsValid || LastKnownDataContext?.ModelObject == null) return;
            int pos = (sender as MvxRecyclerView).ComputeHorizontalScrollOffset();
            if (_horizontalDeviationsScrollCoordinate == pos)
            {
                if (_isTriggeredDeviationsScroll) _isTriggeredDeviationsScroll = false;
                return;
            }

            _horizontalDeviationsScrollCoordinate = pos;
            if (!_isTriggeredDeviationsScroll)
            {
                var kpiVm = LastKnownDataContext?.ModelObject;
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new DeviationScrollMessage(this,
                    kpiVm, new PointF(_horizontalDeviationsScrollCoordinate, 0)));
            }
            else
            {
                _isTriggeredDeviationsScroll = false;
                return;
            }

            _deviationsRecyclerViewAdapter.StopScrollAtNeighboringBorder(_deviationsRecyclerView);
        }

        /// <summary>
        /// Another row's deviation offset is followed when the scale groups match. It is also
        /// followed when this row's selected group has more than one deviation value, even if the
        /// scale groups differ.
        /// </summary>
        private void HandleDeviationScrollMessage(DeviationScrollMessage msg)
        {
            // The sender is identified by its model object, and a message whose model object is
            // this row's own is skipped.
            if (!IsValid || LastKnownDataContext?.ModelObject == null || msg.ScrollingItemModelObject == null ||
                msg.ScrollingItemModelObject == LastKnownDataContext.ModelObject) return;

            var x = (int) msg.ContentOffset.X;

            if (_horizontalDeviationsScrollCoordinate != x)
            {
                if (msg.ScrollingItemModelObject is KpiVm scrollingItemKpiVm)
                {
                    if ((LastKnownDataContext.ModelObject as KpiVm).ScaleGroupId ==
                        scrollingItemKpiVm.ScaleGroupId || (LastKnownDataContext.ModelObject as KpiVm).SelectedKpiValueGroup.DeviationValues.Count > 1)
                    {
                        if (IsValid)
                        {
                            _isTriggeredDeviationsScroll = true;
                            _deviationsRecyclerView.ScrollBy(x - _deviationsRecyclerView.ComputeHorizontalScrollOffset(),
                                0);
                        }

                        _horizontalDeviationsScrollCoordinate = x;
                    }
                }
            }
        }

        /// <summary>
        /// Records whether the selected group has any deviation values. A null anywhere in the
        /// chain lifts the comparison with 0 to false. It then sizes and re-scrolls the lists
        /// through SetDeviationsSize.
        /// </summary>
        public void ParentCalledCreateBindings()
        {
            TreeItem temp = LastKnownDataContext;
            _hasDeviationValue = (LastKnownDataContext?.ModelObject as KpiVm)?.SelectedKpiValueGroup?.DeviationValues?.Count > 0;
            SetDeviationsSize();
        }

        /// <summary>
        /// When the row returns to the window, the deviations list is scrolled back to the view
        /// model's selected deviation value by passing it through the SelectedDeviationValue
        /// setter. This happens only if ParentCalledCreateBindings found deviation values.
        /// </summary>
        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            if ((DataContext?.ModelObject as KpiVm)?.SelectedKpiValueGroup is KpiValueGroupVm kpiValueGroupVm && _hasDeviationValue)
            {
                SelectedDeviationValue = kpiValueGroupVm.SelectedDeviationValue;
            }
        }

        /// <summary>
        /// Disposing each subscription token ends delivery of that message type to this cell.
        /// Removing the ScrollChange handlers stops the cell from publishing further offsets.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _periodScrollMessage.Dispose();
                _periodsRecycler.ScrollChange -= PeriodsRecyclerViewScrollChange;
                _valueGroupScrollMessage.Dispose();
                _valueGroupsRecycler.ScrollChange -= ValueGroupsRecylcerViewScrollChange;
                _deviationScrollMessage.Dispose();
                _deviationsRecyclerView.ScrollChange -= DeviationsRecyclerViewScrollChange;
                // The animatable bindings are disposed so they stop observing the selected group. They
                // are still null if the cell is disposed before a data context was bound.
                _animatableTitleLabelBinding?.Dispose();
                _animatableBackgroundColorBinding?.Dispose();
                _animatableValueCaptionBorderTrailingConstraintBinding?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
