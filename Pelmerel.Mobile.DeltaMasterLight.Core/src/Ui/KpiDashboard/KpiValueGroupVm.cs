/*
 * View model for one group of KPI values inside a KpiVm. The first value of the group DTO becomes
 * the information value and every later value becomes a deviation value; each is wrapped in a
 * KpiValueVm and indexed by id in Values. The SortType field decides the scale mode, the active
 * value, the drill sort order and which outlier flag applies. The selection commands change
 * SortType and publish messenger messages. ApplyPelmerelNumbers then sets font heights and colors
 * for that scale mode. Period and sparkline-bar selection go up through
 * Parent.SelectedSparklineBarChanged and come back down through SelectSparklineBar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Editors;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;
using SortTypeDto = Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.SortType;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
	/// <summary>
	/// Each KpiValueVm this group creates receives this instance as a constructor argument, along
	/// with the information or deviation value type.
	/// </summary>
	public class KpiValueGroupVm : MvxViewModel, IValueContainerVm
	{
		#region Dependencies

		/// <summary>
		/// Used only for the drill query that decides whether an all-zero group is unavailable.
		/// </summary>
		private readonly IDashboardService _dashboardService;

		#endregion

		#region Values

		/// <summary>
		/// Starts hidden. A background long touch toggles it, and HideOutlierButton forces it
		/// hidden again; the setter also refreshes OutlierButtonText.
		/// </summary>
		private bool _isOutlierButtonHidden = true;
		/// <summary>
		/// White while the sparkline is hidden. DisplaySparkline and UpdateSparklineColors switch
		/// it to KpiColor when the sparkline shows.
		/// </summary>
		private System.Drawing.Color _captionsTextColor = System.Drawing.Color.White;
		/// <summary>
		/// Placeholder until CreateViewModels assigns the real collection of deviation values.
		/// </summary>
		private ObservableCollection<KpiValueVm> _deviationValues = new ObservableCollection<KpiValueVm>();
		/// <summary>
		/// Null until CreateViewModels sets it. SetSelectedDeviationValue uses the null-to-value
		/// transition to skip messages on that first assignment.
		/// </summary>
		private KpiValueVm _selectedDeviationValue;

		#endregion

		#region Parent KpiVm

		private KpiVm _parent;

		/// <summary>
		/// Gets or sets the KpiVm that contains this <see cref="KpiValueGroupVm"/>
		/// </summary>
		public KpiVm Parent
		{
			get => _parent;
			// Unsubscribes from the old parent before swapping, so a replaced parent no longer
			// holds a handler pointing at this group.
			private set
			{
				if (_parent != null)
				{
					_parent.PropertyChanged -= OnParentPropertyChanged;
				}

				// SetProperty returns true only when the reference actually changed, so assigning
				// the same parent again never adds a second subscription.
				if (SetProperty(ref _parent, value))
				{
					_parent.PropertyChanged += OnParentPropertyChanged;
				}
			}
		}

		/// <inheritdoc />
		public override void ViewDestroy(bool viewFinishing = true)
		{
			// Detaches from the parent's PropertyChanged so the parent's event no longer
			// references this group once its view is gone.
			if (_parent != null)
			{
				_parent.PropertyChanged -= OnParentPropertyChanged;
			}
			base.ViewDestroy(viewFinishing);
		}

		/// <summary>
		/// Gets the position of this group relative to the selected group.
		/// Returns 0 if this is the selected group,
		/// negative values if it is to the left of it,
		/// positive values if it is the right of it.
		/// Returns <see cref="int.MaxValue"/> if <see cref="Parent"/> is null.
		/// </summary>
		public int OffsetRelativeToSelectedGroup
		{
			get
			{
				if (Parent == null)
				{
					return int.MaxValue;
				}

				// Example: this group at index 3 with the selected group at index 1 gives 3 - 1 =
				// 2, meaning two places to the right.
				var indexOfThis = Parent.KpiValueGroups.IndexOf(this);
				var indexOfSelectedGroup = Parent.IndexOfSelectedKpiValueGroup;
				return indexOfThis - indexOfSelectedGroup;
			}
		}

		/// <summary>
		/// The constructor rejects a null parent, so this and the other pass-through properties
		/// dereference Parent directly.
		/// </summary>
		private string KpiName => Parent.Kpi.Name;

		#endregion

		#region Model

		private KpiValueGroupDto _valueGroup;

		public KpiValueGroupDto ValueGroup
		{
			get => _valueGroup;
			private set => SetProperty(ref _valueGroup, value);
		}

		public int DashboardId => Parent.Kpi.DashboardId;

		public int KpiId => Parent.Kpi.Id;

		public bool IsEditable => Parent.IsEditable;

		/// <summary>
		/// Used as the key for finding this group's DTO again in RefreshModel, for the drill query
		/// and for editor updates.
		/// </summary>
		public int ValuesGroupId => ValueGroup.Id;

		public NumberPresentationMode NumberPresentationMode => Parent.NumberPresentationMode;

		public TimeStructureType TimeStructureType { get => Parent.Kpi.TimeStructureType; }

		/// <summary>
		/// Set to mid grey (127,127,127) at creation and later to the active deviation color.
		/// SetLayoutValues copies it into KpiColor when deviation values exist.
		/// </summary>
		private Color _kpiBackgroundColor;

		public Color KpiBackgroundColor
		{
			private get => _kpiBackgroundColor;
			set => SetProperty(ref _kpiBackgroundColor, value);
		}

		/// <summary>
		/// Initialised to IndicatorValueClass(0) in CreateViewModels.
		/// </summary>
		private IndicatorValueClass? _valueClass;

		public IndicatorValueClass? ValueClass
		{
			get => _valueClass;
			set => SetProperty(ref _valueClass, value);
		}

		private KpiValueVm _informationValue;

		public KpiValueVm InformationValue
		{
			get => _informationValue;
			set => SetProperty(ref _informationValue, value);
		}

		#endregion

		#region Representation

		public ColorInterpretation ColorInterpretation => Parent.ColorInterpretation;

		public BiColorThresholdsDto BiColorThresholds => Parent.Kpi.BiColorThresholds;

		#endregion

		#region Commands

		public IMvxCommand StructureSelectionCommand { get; }

		public IMvxCommand InformationValueSelectionCommand { get; }

		public IMvxCommand DeviationValueSelectionCommand { get; }

		public IMvxAsyncCommand TitleTouchCommand { get; }

		public IMvxCommand LongTouchBackgroundCommand { get; }

		public IMvxCommand ShowStructureFiltersViewCommand { get; }

		public IMvxCommand OutlierSelectionCommand { get; }

		#endregion

		#region Sort and Selection

		/// <summary>
		/// When there are no deviation values, SelectedDeviationValue is a standalone placeholder
		/// that is not in the collection, so IndexOf returns -1.
		/// </summary>
		public int IndexOfSelectedDeviationValue => DeviationValues.IndexOf(SelectedDeviationValue);

		public bool HasDeviationValue => DeviationValues?.Count > 0;

		/// <summary>
		/// Decides availability in UpdateAvailabilityAsync. A group is only checked against the
		/// drill query when all of its values are zero.
		/// </summary>
		public bool HasNonZeroValues => InformationValue.IsNonZero || DeviationValues.Any(v => v.IsNonZero);

		public bool IsUnavailable { get; private set; }

		public float PeriodBorderHeight => 23;

		public bool HasHistoryData { get; private set; }


		/// <summary>
		/// True when the value driving the current sort has no value, or when it is flagged as an
		/// outlier under that sort.
		/// </summary>
		public bool IsExcludedFromScaling =>
			!ActiveValue.HasValue || IsInformationValueExcludedFromScaling || IsDeviationValueExcludedFromScaling;

		private SortType _sortType;

		public SortType SortType
		{
			get => _sortType;
			private set => SetProperty(ref _sortType, value);
		}

		/// <summary>
		/// Evaluation sorts use DeviationValues[0] and navigation sorts use DeviationValues[1], as
		/// ActiveValue and SetValuesForScaleModeDeviation show.
		/// </summary>
		private bool IsSortedByDeviationValue => SortType == SortType.NegativeEvaluationValue ||
		                                         SortType == SortType.PositiveEvaluationValue ||
		                                         SortType == SortType.NegativeNavigationValue ||
		                                         SortType == SortType.PositiveNavigationValue;

		private bool IsSortedByInformationValue => SortType == SortType.NegativeInformationValue ||
		                                           SortType == SortType.PositiveInformationValue;

		/// <summary>
		/// Sorted by the evaluation value while the user has selected the second deviation value
		/// (index 1).
		/// </summary>
		private bool IsSortedByEvaluationValueButNotSelected => (SortType == SortType.NegativeEvaluationValue ||
		                                                         SortType == SortType.PositiveEvaluationValue) &&
		                                                        IndexOfSelectedDeviationValue == 1;

		/// <summary>
		/// Sorted by the navigation value while the user has selected the first deviation value
		/// (index 0).
		/// </summary>
		private bool IsSortedByNavigationValueButNotSelected => (SortType == SortType.NegativeNavigationValue ||
		                                                         SortType == SortType.PositiveNavigationValue) &&
		                                                        IndexOfSelectedDeviationValue == 0;

		/// <summary>
		/// True when the deviation sort and the selected deviation value agree.
		/// SelectDeviationValue re-sorts when this is false.
		/// </summary>
		private bool IsDeviationValueSortingMatchingWithSelection =>
			!IsSortedByEvaluationValueButNotSelected && !IsSortedByNavigationValueButNotSelected;


		/// <summary>
		/// &amp;&amp; binds tighter than ||. The information value is excluded when it is an
		/// outlier and either the sort is by information, or the sort is by deviation with no
		/// deviation values, where the deviation sort falls back to the information value.
		/// </summary>
		private bool IsInformationValueExcludedFromScaling =>
			IsInformationValueOutlier && IsSortedByInformationValue ||
			IsInformationValueOutlier && IsSortedByDeviationValue && !HasDeviationValue;

		private bool IsDeviationValueExcludedFromScaling => IsSortedByDeviationValue && IsDeviationValueOutlier;

		public bool IsSparklineVisible => DisplayedSparkline?.IsVisible ?? false;

		public string Title => Parent.Filters.Any()
			? $"{KpiName},\u00A0{string.Join(",\u00A0", Parent.Filters.Select(f => f.ElementName))}"
			: KpiName;

		private bool _isDeviationValueOutlier;

		public bool IsDeviationValueOutlier
		{
			get => _isDeviationValueOutlier;
			// With no deviation values the flag is redirected to IsInformationValueOutlier,
			// because the information value then stands in for the deviation value in scaling and
			// outlier handling.
			private set
			{
				if (HasDeviationValue)
				{
					SetProperty(ref _isDeviationValueOutlier, value);
				}
				else
				{
					IsInformationValueOutlier = value;
				}
			}
		}

		private bool _isInformationValueOutlier;

		public bool IsInformationValueOutlier
		{
			get => _isInformationValueOutlier;
			private set => SetProperty(ref _isInformationValueOutlier, value);
		}

		public bool IsOutlierButtonHidden
		{
			get => _isOutlierButtonHidden;
			private set
			{
				// The button text is refreshed even when the hidden state did not change, so it
				// always reflects the current outlier flags.
				SetProperty(ref _isOutlierButtonHidden, value);
				UpdateOutlierButtonText();
			}
		}

		private void UpdateOutlierButtonText()
		{
			// Offers "include" when the active value is currently excluded from scaling and
			// "exclude" otherwise.
			OutlierButtonText = IsDeviationValueExcludedFromScaling || IsInformationValueExcludedFromScaling
				? Strings.IncludeInScaling
				: Strings.ExcludeFromScaling;
		}

		private string _outlierButtonText;

		public string OutlierButtonText
		{
			get => _outlierButtonText;
			private set => SetProperty(ref _outlierButtonText, value);
		}

		/// <summary>
		/// 0 with no deviation values. -155 after SetLayoutValues and in deviation scale mode. -110
		/// in structure or information scale mode when deviation values exist.
		/// </summary>
		private int _valueCaptionBorderTrailingConstant;

		public int ValueCaptionBorderTrailingConstant
		{
			get => _valueCaptionBorderTrailingConstant;
			private set => SetProperty(ref _valueCaptionBorderTrailingConstant, value);
		}

		private Color _kpiColor;

		public Color KpiColor
		{
			// The stored color is kept while the group is unavailable, so it reappears unchanged
			// once IsUnavailable becomes false.
			get => IsUnavailable ? Ui.MidLightGreyColor : _kpiColor;
			private set => SetProperty(ref _kpiColor, value);
		}

		#endregion

		#region Sparkline

		private SparklineVm _displayedSparkline;

		public SparklineVm DisplayedSparkline
		{
			get => _displayedSparkline;
			set => SetProperty(ref _displayedSparkline, value);
		}

		private int _sparklineLeadingConstant;

		public int SparklineLeadingConstant
		{
			get => _sparklineLeadingConstant;
			set => SetProperty(ref _sparklineLeadingConstant, value);
		}

		private Color? _captionsBackgroundColor;

		public Color? CaptionsBackgroundColor
		{
			get => _captionsBackgroundColor;
			set => SetProperty(ref _captionsBackgroundColor, value);
		}

		public Color CaptionsTextColor
		{
			get => _captionsTextColor;
			set => SetProperty(ref _captionsTextColor, value);
		}

		/// <summary>
		/// Null until the first layout with level scaling. It is computed once in LayoutSparkline
		/// and then reused for later state changes.
		/// </summary>
		public bool? AnimateBaseLine { get; private set; }

		#endregion

		#region Period

		private PeriodVm _selectedPeriod;

		public PeriodVm SelectedPeriod
		{
			get => _selectedPeriod;
			// Public writes go through SetSelectedPeriod with notify, which forwards to the
			// parent. Internal code assigns _selectedPeriod directly and raises PropertyChanged to
			// avoid that round trip.
			set => SetSelectedPeriod(value, true);
		}

		private ObservableCollection<PeriodVm> _periods;

		public ObservableCollection<PeriodVm> Periods
		{
			get => _periods;
			set => SetProperty(ref _periods, value);
		}

		#endregion

		#region Configuration

		public bool CanChangePeriod => ValueGroup.Values.All(v => v.HasHistoryData);

		/// <summary>
		/// Keyed by the DTO value id. Dictionary.Add throws on a duplicate id within one group.
		/// </summary>
		public IDictionary<KpiValueIdDto, KpiValueBaseVm> Values { get; private set; }

		public KpiValueGroupVm(KpiVm parent, KpiValueGroupDto valueGroup, IDashboardService dashboardService)
		{
			// Commands are created before CreateViewModels because it assigns
			// InformationValueSelectionCommand and DeviationValueSelectionCommand to the value
			// view models as ClickedCommand.
			Parent = parent ?? throw new ArgumentNullException(nameof(parent));
			ValueGroup = valueGroup ?? throw new ArgumentNullException(nameof(valueGroup));
			_dashboardService = dashboardService ?? throw new ArgumentNullException(nameof(dashboardService));

			StructureSelectionCommand = new MvxCommand(() => SelectStructure(true));
			InformationValueSelectionCommand = new MvxCommand(() => SelectInformationValue(true));
			DeviationValueSelectionCommand = new MvxCommand(() => SelectDeviationValue(true));
			TitleTouchCommand = new MvxAsyncCommand(ExecuteTitleTouchAsync);
			LongTouchBackgroundCommand = new MvxAsyncCommand(ExecuteBackgroundLongTouchAsync);
			OutlierSelectionCommand = new MvxCommand(ExecuteOutlierSelection);
			// Publishes only when the parent has filters, so there is always something to show.
			ShowStructureFiltersViewCommand = new MvxCommand(() =>
			{
				if (Parent.Filters.Any())
				{
					Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new ShowStructureFiltersViewMessage(this, Parent));
				}
			});
			CreateViewModels();
		}

		private void CreateViewModels()
		{
			Values = new Dictionary<KpiValueIdDto, KpiValueBaseVm>();
			// The first DTO value is the information value. First() throws when the group has no
			// values.
			var valueDto = ValueGroup.Values.First();
			ValueClass = new IndicatorValueClass(0);
			InformationValue = new KpiValueVm(valueDto, formatValueWithPositiveSign: false, this, KpiValueType.Information)
			{
				ClickedCommand = InformationValueSelectionCommand
			};
			Values.Add(valueDto.Id, InformationValue);
			InitPeriods(valueDto);
			var deviationValue = new ObservableCollection<KpiValueVm>();
			foreach (var dtoDeviation in ValueGroup.Values.Skip(1))
			{
				var kpiValueDeviation = new KpiValueVm(dtoDeviation, formatValueWithPositiveSign: true, this, KpiValueType.Deviation)
				{
					ClickedCommand = DeviationValueSelectionCommand
				};
				deviationValue.Add(kpiValueDeviation);
				Values.Add(dtoDeviation.Id, kpiValueDeviation);
			}

			DeviationValues = deviationValue;
			KpiBackgroundColor = InformationValue.BackgroundColor = Color.FromArgb(127, 127, 127);
			// A fresh KpiValueVm stands in when there are no deviation values, so
			// SelectedDeviationValue is never null afterwards. This first assignment publishes
			// nothing because no value was set before.
			SelectedDeviationValue = DeviationValues.Count > 0 ? DeviationValues[0] : new KpiValueVm();
			DisplayedSparkline = InformationValue.Sparkline;
			// The displayed sparkline is the information value's sparkline, and bar selections on
			// it are routed to the parent.
			DisplayedSparkline.SelectedBarChanged += HandleSelectedSparklineBarChanged;
			HasHistoryData = valueDto.HasHistoryData;
			// Must run after DeviationValues is assigned, because it reads the first deviation
			// value.
			InitSortType();
			// Also clears both outlier flags, so a new group starts included in scaling.
			SetLayoutValues();
		}

		private void InitPeriods(KpiValueDto value)
		{
			// One PeriodVm per historic entry, numbered 0..n-1. Without history a single period is
			// built from the group's own Period.
			if (value.HasHistoryData && value.HistoricData?.Any() == true)
			{
				Periods = new ObservableCollection<PeriodVm>(value.HistoricData.Select((h, i) => new PeriodVm(this, i, h.Period)));
			}
			else // Main time structure does not exist
			{
				Periods = new ObservableCollection<PeriodVm>
				{
					new PeriodVm(this, 0, ValueGroup.Period),
				};
			}

			// notify is false, so the initial selection does not trigger sparkline bar changes.
			SetSelectedPeriod(Periods[0], false);
		}

		private void InitSortType()
		{
			if (DeviationValues.Count > 0)
			{
				// Example: a first deviation of -3.2 gives NegativeEvaluationValue. A null value
				// also fails >= 0 and gives the negative sort.
				SortType = DeviationValues[0].Value >= 0 ? SortType.PositiveEvaluationValue : SortType.NegativeEvaluationValue;
			}
			else
			{
				SortType = InformationValue.Value >= 0 ? SortType.PositiveInformationValue : SortType.NegativeInformationValue;
			}
		}

		public ObservableCollection<KpiValueVm> DeviationValues
		{
			get => _deviationValues;
			set => SetProperty(ref _deviationValues, value);
		}

		public KpiValueVm SelectedDeviationValue
		{
			get => _selectedDeviationValue;
			set => SetSelectedDeviationValue(value, true);
		}

		public void SetSelectedDeviationValue(KpiValueVm value, bool notify)
		{
			// Assigning the current value again does nothing, not even a PropertyChanged event.
			if (_selectedDeviationValue == value)
			{
				return;
			}

			bool hadValue = _selectedDeviationValue != null;
			_selectedDeviationValue = value;
			RaisePropertyChanged(nameof(SelectedDeviationValue));
			// The first assignment, from null, only raises the property change. It neither
			// publishes nor re-sorts.
			if (!hadValue)
			{
				return;
			}

			// A user-driven change is announced to other listeners. A silent change only hides the
			// outlier button.
			if (notify)
			{
				Mvx.IoCProvider.Resolve<IMvxMessenger>()
					.Publish(new KpiValueGroupDeviationChangedMessage(this, this));
			}
			else
			{
				HideOutlierButton();
			}

			// Re-sorting is skipped while sorted by structure or information value, because the
			// selected deviation value does not drive those sorts.
			if (SortType != SortType.Structure && !IsSortedByInformationValue)
			{
				SelectDeviationValue(notify);
			}
		}

		#endregion

		#region Scaling

		public ScaleMode ScaleMode
		{
			get
			{
				// Any SortType outside these cases throws ArgumentOutOfRangeException.
				switch (SortType)
				{
					case SortType.Structure:
						return ScaleMode.Structure;
					case SortType.PositiveInformationValue:
					case SortType.NegativeInformationValue:
						return ScaleMode.Information;
					case SortType.PositiveEvaluationValue:
					case SortType.NegativeEvaluationValue:
					case SortType.PositiveNavigationValue:
					case SortType.NegativeNavigationValue:
						return ScaleMode.Deviation;
				}

				throw new ArgumentOutOfRangeException();
			}
		}

		public string ActiveScaleGroupName => ActiveValueType.ToString();

		/// <summary>
		/// Evaluation sorts with no deviation values fall back to the information value. A
		/// navigation sort with fewer than two deviation values matches no case and throws.
		/// </summary>
		public System.ValueType ActiveValueType
		{
			get
			{
				switch (SortType)
				{
					case SortType.Structure:
					case SortType.PositiveInformationValue:
					case SortType.NegativeInformationValue:
						return InformationValue.ValueType;
					case SortType.NegativeEvaluationValue when DeviationValues.Count == 0:
					case SortType.PositiveEvaluationValue when DeviationValues.Count == 0:
						return InformationValue.ValueType;
					case SortType.NegativeEvaluationValue when DeviationValues.Count > 0:
					case SortType.PositiveEvaluationValue when DeviationValues.Count > 0:
						return DeviationValues[0].ValueType;
					case SortType.NegativeNavigationValue when DeviationValues.Count > 1:
					case SortType.PositiveNavigationValue when DeviationValues.Count > 1:
						return DeviationValues[1].ValueType;
				}

				throw new ArgumentOutOfRangeException();
			}
		}

		public double? ActiveValue
		{
			get
			{
				// Same mapping as ActiveValueType, but returns the nullable value of the chosen
				// value view model.
				switch (SortType)
				{
					case SortType.Structure:
					case SortType.PositiveInformationValue:
					case SortType.NegativeInformationValue:
						return InformationValue.Value;
					case SortType.NegativeEvaluationValue when DeviationValues.Count == 0:
					case SortType.PositiveEvaluationValue when DeviationValues.Count == 0:
						return InformationValue.Value;
					case SortType.NegativeEvaluationValue when DeviationValues.Count > 0:
					case SortType.PositiveEvaluationValue when DeviationValues.Count > 0:
						return DeviationValues[0].Value;
					case SortType.NegativeNavigationValue when DeviationValues.Count > 1:
					case SortType.PositiveNavigationValue when DeviationValues.Count > 1:
						return DeviationValues[1].Value;
				}

				throw new ArgumentOutOfRangeException();
			}
		}

		#endregion

		public int? GetStructureIdOfLastFilter() => Parent.GetStructureIdOfLastFilter();

		public SortTypeDto DrillSortType
		{
			get
			{
				// Positive sorts map to ascending and negative sorts to descending; InvertSign
				// swaps both. Example: NegativeEvaluationValue with InvertSign false gives
				// ByValueDescending.
				switch (SortType)
				{
					case SortType.Structure:
						return SortTypeDto.ByNameAscending;
					case SortType.PositiveInformationValue:
					case SortType.PositiveEvaluationValue:
					case SortType.PositiveNavigationValue:
						return Parent.Kpi.InvertSign ? SortTypeDto.ByValueDescending : SortTypeDto.ByValueAscending;
					case SortType.NegativeInformationValue:
					case SortType.NegativeEvaluationValue:
					case SortType.NegativeNavigationValue:
						return Parent.Kpi.InvertSign ? SortTypeDto.ByValueAscending : SortTypeDto.ByValueDescending;
				}

				throw new ArgumentOutOfRangeException();
			}
		}

		#region Sort and Selection

		public void SelectStructure(bool notify)
		{
			// Any tap on the structure area hides the outlier button first.
			HideOutlierButton();
			// While the parent is expanded, the sort is left alone and only an update message
			// flagged true is published.
			if (Parent.IsExpanded)
			{
				if (notify)
				{
					Mvx.IoCProvider.Resolve<IMvxMessenger>()
						.Publish(new KpiValueGroupUpdatedMessage(this, this, Gesture.Selection, true));
				}

				return;
			}

			// A first tap switches to structure sort and announces it. A tap while already sorted
			// by structure publishes an update flagged false.
			if (SortType != SortType.Structure)
			{
				SortType = SortType.Structure;
				if (notify)
				{
					Mvx.IoCProvider.Resolve<IMvxMessenger>()
						.Publish(new SortTypeChangedMessage(this, this, SortType));
				}
			}
			else if (SortType == SortType.Structure)
			{
				if (notify)
				{
					Mvx.IoCProvider.Resolve<IMvxMessenger>()
						.Publish(new KpiValueGroupUpdatedMessage(this, this, Gesture.Selection, false));
				}
			}
		}

		public void SelectInformationValue(bool notify)
		{
			// While the outlier button is showing, a tap only dismisses it and quietly re-applies
			// the information sort without publishing anything.
			if (!IsOutlierButtonHidden)
			{
				HideOutlierButton();
				SortByInformationValue(false);
			}
			else if (Parent.IsExpanded)
			{
				if (notify)
				{
					Mvx.IoCProvider.Resolve<IMvxMessenger>()
						.Publish(new KpiValueGroupUpdatedMessage(this, this, Gesture.Selection, true));
				}

				return;
			}
			else if (!IsSortedByInformationValue)
			{
				SortByInformationValue(notify);
			}
			else if (IsSortedByInformationValue)
			{
				if (notify)
				{
					Mvx.IoCProvider.Resolve<IMvxMessenger>()
						.Publish(new KpiValueGroupUpdatedMessage(this, this, Gesture.Selection, false));
				}
			}
		}

		/// <summary>
		/// async void, so callers cannot await it. Sparklines are deactivated on the grandparent
		/// only for user-driven selections (notify true).
		/// </summary>
		public async void SelectDeviationValue(bool notify)
		{
			if (Parent.Parent.SparklineActivationState != SparklineActivationState.Deactivated && notify)
			{
				await Parent.Parent.ActivateAllSparklinesAsync(SparklineGesture.Deactivate);
			}

			// While the outlier button is showing, it is dismissed. Only a silent call also
			// re-applies the deviation sort.
			if (!IsOutlierButtonHidden)
			{
				HideOutlierButton();
				if (!notify)
				{
					SortByDeviationValue(false);
				}
			}
			else if (Parent.IsExpanded)
			{
				if (notify)
				{
					Mvx.IoCProvider.Resolve<IMvxMessenger>()
						.Publish(new KpiValueGroupUpdatedMessage(this, this, Gesture.Selection, true));
				}

				return;
			}
			else if (SortType == SortType.Structure ||
			         IsSortedByInformationValue ||
			         !IsDeviationValueSortingMatchingWithSelection)
			{
				SortByDeviationValue(notify);
			}
			else if (IsSortedByDeviationValue)
			{
				if (notify && IsOutlierButtonHidden)
				{
					Mvx.IoCProvider.Resolve<IMvxMessenger>()
						.Publish(new KpiValueGroupUpdatedMessage(this, this, Gesture.Selection, false));
				}
			}
		}

		private void SortByInformationValue(bool notify)
		{
			// The sign of the information value picks the direction. A null value gives the
			// negative sort.
			SortType = InformationValue.Value >= 0 ? SortType.PositiveInformationValue : SortType.NegativeInformationValue;
			if (notify)
			{
				Mvx.IoCProvider.Resolve<IMvxMessenger>()
					.Publish(new SortTypeChangedMessage(this, this, SortType));
			}
		}

		private void SortByDeviationValue(bool notify)
		{
			if (DeviationValues.Count > 0)
			{
				// Example: the selected value at index 1 with value -0.5 gives
				// NegativeNavigationValue. Index 0 with 2.0 gives PositiveEvaluationValue.
				SortType = IndexOfSelectedDeviationValue == 0
					? SelectedDeviationValue.Value >= 0 ? SortType.PositiveEvaluationValue : SortType.NegativeEvaluationValue
					: SelectedDeviationValue.Value >= 0 ? SortType.PositiveNavigationValue : SortType.NegativeNavigationValue;
			}
			else
			{
				// Without deviation values this evaluation sort resolves to the information value
				// in ActiveValue and ActiveValueType.
				SortType = SortType.PositiveEvaluationValue;
			}

			if (notify)
			{
				Mvx.IoCProvider.Resolve<IMvxMessenger>()
					.Publish(new SortTypeChangedMessage(this, this, SortType));
			}
		}

		#endregion

		#region Pelmerel Numbers

		/// <summary>
		/// Resets colors, scaled values and the caption border to their unscaled layout, and clears
		/// both outlier flags. With no deviation values, clearing the deviation flag also goes to
		/// the information flag.
		/// </summary>
		public void SetLayoutValues()
		{
			if (DeviationValues.Count > 0)
			{
				KpiColor = KpiBackgroundColor;

				foreach (var deviationValues in DeviationValues)
				{
					deviationValues.SetScaledDeviationValues();
				}
			}
			else
			{
				KpiColor = InformationValue.BackgroundColor;
			}

			InformationValue.SetScaledDeviationValues();
			ValueCaptionBorderTrailingConstant = DeviationValues.Count == 0 ? 0 : -155;
			IsDeviationValueOutlier = false;
			IsInformationValueOutlier = false;
		}

		public void ApplyPelmerelNumbers(double maxValue)
		{
			// Font heights are reset to 13 before the scale mode branch, so values outside the
			// active mode fall back to the base size.
			InformationValue.ScaledFontHeight = 13;
			DeviationValues.Apply(dv => dv.ScaledFontHeight = 13);
			if (ScaleMode == ScaleMode.Structure)
			{
				SetValuesForScaleModeStructure(maxValue);
			}

			if (ScaleMode == ScaleMode.Deviation && HasDeviationValue)
			{
				SetValuesForScaleModeDeviation(maxValue);
			}

			// Deviation mode with no deviation values is handled like information mode, because
			// the information value is the active value then.
			if (ScaleMode == ScaleMode.Information
			    || (ScaleMode == ScaleMode.Deviation && !HasDeviationValue))
			{
				if (DeviationValues.Count > 0)
				{
					foreach (var valueVm in DeviationValues)
					{
						valueVm.SetUnscaledValues(SortType, true);
					}
				}

				ValueCaptionBorderTrailingConstant = HasDeviationValue ? -110 : 0;
				SetValuesForScaleModeInformation(maxValue);
			}
		}

		private void SetValuesForScaleModeStructure(double maxValue)
		{
			// The parent derives the color from the information value and maxValue, and the same
			// color is used for both the group and the information value.
			KpiColor = InformationValue.BackgroundColor = Parent.DetermineColorForValue(InformationValue, maxValue);
			InformationValue.ScaledFontHeight = 13;
			InformationValue.FontHeight = 13;
			// Percent and time-span values have no decimals in compact mode and use the detailed
			// format otherwise. Every other value type always uses the with-decimal format.
			if (InformationValue.IsPercent || InformationValue.IsTimeSpan)
			{
				InformationValue.UpdateDisplayedValueAndFormat(
					NumberPresentationMode == NumberPresentationMode.Compact
						? NumberFormat.WithoutDecimal
						: NumberFormat.Detailed);
			}
			else
			{
				InformationValue.UpdateDisplayedValueAndFormat(NumberFormat.WithDecimal);
			}

			ValueCaptionBorderTrailingConstant = HasDeviationValue ? -110 : 0;
			UpdateSparklineColors();
			if (!HasDeviationValue)
			{
				return;
			}

			foreach (var value in DeviationValues)
			{
				value.SetUnscaledValues(SortType, true);
			}
		}

		private void SetValuesForScaleModeInformation(double maxValue)
		{
			// Presentation without Pelmerel numbers keeps a fixed font height of 13 instead of scaling by value.
			InformationValue.ScaledFontHeight = NumberPresentationMode == NumberPresentationMode.DetailedNoPelmerelNumbers ? 13 : FontScaling.FontSize(InformationValue.Value, maxValue);
			// An outlier is drawn unscaled and in mid grey, so it no longer takes the group color
			// from the parent.
			if (IsInformationValueExcludedFromScaling)
			{
				InformationValue.SetUnscaledValues(SortType, false);
				KpiColor = InformationValue.BackgroundColor = Ui.MidGreyColor;
			}
			else
			{
				InformationValue.SetScaledDeviationValues();
				KpiColor = InformationValue.BackgroundColor = Parent.DetermineColorForValue(InformationValue, maxValue);
			}

			UpdateSparklineColors();
		}

		private void SetValuesForScaleModeDeviation(double maxValue)
		{
			// Index 0 for evaluation sorts and 1 for navigation sorts. A missing index, such as a
			// navigation sort with one deviation value, leaves every value unchanged.
			var i = SortType == SortType.NegativeEvaluationValue || SortType == SortType.PositiveEvaluationValue ? 0 : 1;
			if (i >= DeviationValues.Count)
			{
				return;
			}

			DeviationValues[i].ScaledFontHeight = NumberPresentationMode == NumberPresentationMode.DetailedNoPelmerelNumbers ? 13 : FontScaling.FontSize(DeviationValues[i].Value, maxValue);
			// The chained assignment gives the group background, the active deviation value and
			// KpiColor one color: mid grey for an outlier, otherwise the color the parent derives.
			KpiBackgroundColor = DeviationValues[i].BackgroundColor = KpiColor = IsDeviationValueOutlier ? Ui.MidGreyColor : Parent.DetermineColorForValue(DeviationValues[i], maxValue);
			ValueCaptionBorderTrailingConstant = -155;
			InformationValue.FontHeight = 13;
			InformationValue.UpdateDisplayedValueAndFormat(NumberPresentationMode == NumberPresentationMode.Compact ? NumberFormat.WithoutDecimal : NumberFormat.Detailed);
			foreach (var deviationValue in DeviationValues)
			{
				// The outlier flag is group-wide, so it switches every deviation value between
				// unscaled and scaled, not only the active one.
				if (IsDeviationValueOutlier)
				{
					deviationValue.SetUnscaledValues(SortType, true);
				}
				else
				{
					deviationValue.SetScaledDeviationValues();
				}
			}
		}

		#endregion

		public async Task UpdateAvailabilityAsync()
		{
			// Only a group whose values are all zero is checked against the server. Any non-zero
			// value marks it available.
			if (HasNonZeroValues)
			{
				IsUnavailable = false;
			}
			else
			{
				IsUnavailable = await HasFilteredStructureButNotElementAsync();
			}
		}

		/// <summary>
		/// Checks if the selected structure has a filter applied but not for this group
		/// </summary>
		private async Task<bool> HasFilteredStructureButNotElementAsync()
		{
			// Without filters there is no filter element to be missing, so the group counts as
			// available.
			if (!Parent.Filters.Any())
			{
				return false;
			}

			var query = new KpiDrillQueryDto()
			{
				DashboardId = DashboardId,
				KpiId = KpiId,
				GroupByStructureId = Parent.GetStructureIdOfLastFilter().Value,
				ValueGroupIds = new [] { ValuesGroupId },
				Language = Parent.Parent.CurrentLanguage,

				// Required to ensure the Structure Element does not have an AggregationNode
				ExcludeAggregations = true,
			};

			// A null drill result is treated as available.
			var result = await _dashboardService.DrillKpiAsync(query);
			if (result == null)
			{
				return false;
			}

			// True when no row belongs to the last filter element. An empty Rows sequence also
			// yields true.
			return result.Rows.All(IsRowNotLastFilterElement);
		}

		private bool IsRowNotLastFilterElement(KpiDrillRowDto row)
		{
			// Null-conditional access yields null when parent, filters or last filter is missing,
			// and the comparison then does not match any element id.
			return row.StructureElement.Id != Parent?.Filters?.Last()?.FilterDto.ElementId;
		}

		public void RefreshModel()
		{
			// Looks up this group's DTO again by id in the parent's KPI. First() throws if it is
			// gone.
			var kpiValueGroupDto = Parent.Kpi.ValueGroups.First(g => g.Id == ValuesGroupId);
			ValueGroup = kpiValueGroupDto;
			InitPeriods(ValueGroup.Values.First());
			RaisePropertyChanged(() => SelectedPeriod);
			InformationValue.Update(ValueGroup.Values.First());
			for (int index = 0; index < DeviationValues.Count; index++)
			{
				// Updates by position, so the refreshed DTO needs at least DeviationValues.Count +
				// 1 values, with the deviation values following the information value.
				DeviationValues[index].Update(ValueGroup.Values[index + 1]);
			}

			RaisePropertyChanged(() => Title);
		}

		#region Command Handling

		private async Task ExecuteTitleTouchAsync()
		{
			// Editable dashboards open the editor. Otherwise a title tap removes the most recent
			// structure filter, if there is one.
			if (IsEditable)
			{
				await ShowEditor();
			}
			else if (Parent.Filters.Any())
			{
				Mvx.IoCProvider.Resolve<IMvxMessenger>()
					.Publish(new RemoveStructureFilterMessage(this, Parent.Filters.Last()));
			}
		}

		private async Task ExecuteBackgroundLongTouchAsync()
		{
			if (IsEditable)
			{
				await ShowEditor();
			}

			// IsEditable is read again after the editor closes. The outlier button toggles only on
			// non-editable groups that are not sorted by structure and have no visible sparkline.
			if (!IsEditable && SortType != SortType.Structure && !IsSparklineVisible)
			{
				IsOutlierButtonHidden = !IsOutlierButtonHidden;
			}
		}

		private void ExecuteOutlierSelection()
		{
			// The information flag toggles when the information value is the active value, either
			// sorted by information or under a deviation sort with no deviation values. Otherwise
			// the deviation flag toggles.
			if (IsSortedByDeviationValue && !HasDeviationValue || IsSortedByInformationValue)
			{
				IsInformationValueOutlier = !IsInformationValueOutlier;
			}
			else
			{
				IsDeviationValueOutlier = !IsDeviationValueOutlier;
			}

			HideOutlierButton();
			// The parent recomputes the numbers across groups, since toggling an outlier changes
			// which values count toward scaling.
			Parent.UpdatePelmerelNumbers();
		}

		public void HideOutlierButton()
		{
			IsOutlierButtonHidden = true;
		}

		#endregion

		private async Task ShowEditor()
		{
			// The snapshot taken here is what HasChanged compares against later. A null
			// information value is written as 0.
			var originalEditorData = new KpiValueGroupEditorData
			{
				Period = Periods[0].Date.Id,
				KpiName = KpiName,
				Factor = Parent.Kpi.Factor,
				ValueName = InformationValue.Caption,
				Value = InformationValue.Value.GetValueOrDefault(),
			};

			var parameter = new KpiValueGroupEditorParameter(originalEditorData, async (newData) =>
			{
				// The update is sent only when the editor returns data, confirms it with IsOk and
				// reports a change. Cancelling or saving unchanged data writes nothing.
				if (newData != null && newData.IsOk && newData.HasChanged(originalEditorData))
				{
					await Parent.Parent.DashboardEditingService.UpdateKpiValueGroupAsync(new KpiValueGroupUpdate
					{
						DashboardId = DashboardId,
						KpiId = KpiId,
						Period = newData.Period,
						Name = newData.KpiName,
						Factor = newData.Factor,
						GroupId = ValuesGroupId,
						ValueId = ValueGroup.Values.First().Id.ValueId,
						Value = newData.Value,
					});
				}
			});

			await Mvx.IoCProvider.Resolve<IMvxNavigationService>()
				.Navigate<KpiValueGroupEditorVm, KpiValueGroupEditorParameter>(parameter);
		}

		#region Update of KPI values

		public void Update(KpiValueGroupDto newValueGroup)
		{
			// UpdateKpiValues reads the new DTO, so it has to be assigned first.
			ValueGroup = newValueGroup;
			UpdateKpiValues();
		}

		#endregion

		#region Update of historic (inner) values

		private void UpdateKpiValues()
		{
			var mainValue = ValueGroup.Values.First();
			// Positional update again: the new DTO must carry at least as many deviation values as
			// DeviationValues holds, or the indexing throws.
			var evaluationValues = ValueGroup.Values.Count > 1 ? ValueGroup.Values.Skip(1).ToArray() : new KpiValueDto[0];
			InformationValue.Update(mainValue);
			for (int index = 0; index < DeviationValues.Count; index++)
			{
				DeviationValues[index].Update(evaluationValues[index]);
			}

			// When no sparkline bar is selected (index -1), the period snaps back to the first one
			// without notifying the parent.
			if (DisplayedSparkline.SelectedBarIndex == -1)
			{
				_selectedPeriod = Periods[0];
				RaisePropertyChanged(() => SelectedPeriod);
			}

			// The new values may have changed sign, so the current sort is re-derived silently to
			// keep its positive or negative direction right.
			UpdateSorting();
		}

		private void UpdateSorting()
		{
			// SortByDeviationValue never produces an information sort, so at most one of these
			// branches changes SortType.
			if (IsSortedByDeviationValue)
			{
				SortByDeviationValue(false);
			}

			if (IsSortedByInformationValue)
			{
				SortByInformationValue(false);
			}
		}

		#endregion

		#region Sparkline handling

		private void OnParentPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The title is built from the parent's filters, so it is refreshed whenever they
			// change.
			if (e.PropertyName == nameof(Parent.Filters))
			{
				RaisePropertyChanged(nameof(Title));
			}
		}

		public void DisplaySparkline(bool isVisible)
		{
			DisplayedSparkline.IsVisible = isVisible;
			// A visible sparkline shows captions in the KPI color on white. When hidden, the
			// captions go back to white text with no background, and KpiColor is re-raised so
			// bindings repaint.
			if (IsSparklineVisible)
			{
				CaptionsTextColor = KpiColor;
				CaptionsBackgroundColor = Color.White;
			}
			else
			{
				CaptionsBackgroundColor = null;
				CaptionsTextColor = System.Drawing.Color.White;
				RaisePropertyChanged(() => KpiColor);
			}
		}

		public void LayoutSparkline(SparklineStateChange stateChange, double? maxValue, double? minValue)
		{
			// An outlier information value is laid out without bounds, so it is left out of the
			// shared sparkline scale.
			if (IsInformationValueExcludedFromScaling)
			{
				minValue = null;
				maxValue = null;
			}

			if (AnimateBaseLine == null && stateChange.NewState == SparklineActivationState.ActivatedWithLevelScaling)
			{
				// Decided once, on the first switch to level scaling, and true only when both
				// bounds are non-null and non-zero. Example: max 50 and min 0 gives false.
				AnimateBaseLine = maxValue != null && maxValue != 0 && minValue != null &&
				                  minValue != 0;
			}

			stateChange.AnimateBaseLine = AnimateBaseLine.GetValueOrDefault();
			DisplayedSparkline.LayoutBars(stateChange, maxValue, minValue);
			DisplayedSparkline.UpdateColors(IsInformationValueExcludedFromScaling);
		}

		private void UpdateSparklineColors()
		{
			// Skipped while the sparkline is hidden, because the captions then keep their fixed
			// white colors.
			if (!IsSparklineVisible)
			{
				return;
			}

			CaptionsTextColor = KpiColor;
			DisplayedSparkline.UpdateColors(IsInformationValueExcludedFromScaling);
		}

		/// <summary>
		/// async void event handler, so exceptions from the parent are not returned to the raiser
		/// of the event.
		/// </summary>
		public async void HandleSelectedSparklineBarChanged(object sender, SparklineBarSelectedEventArgs e)
		{
			await ChangeSelectedSparkline(e);
		}

		private async void SetSelectedPeriod(PeriodVm newValue, bool notify)
		{
			// Reselecting the current period does nothing.
			if (SelectedPeriod == newValue)
			{
				return;
			}

			_selectedPeriod = newValue;
			if (notify)
			{
				// The parent receives the new period index and may call back into
				// SelectSparklineBar for this and other groups.
				await ChangeSelectedSparkline(SparklineBarSelectedEventArgs.CreateArgs(_selectedPeriod.Index, TimeStructureType, !IsSparklineVisible));
			}
		}

		private async Task ChangeSelectedSparkline(SparklineBarSelectedEventArgs e)
		{
			await Parent.SelectedSparklineBarChanged(e);
		}

		public void SelectSparklineBar(SparklineBarSelectedEventArgs e)
		{
			// Events for another time structure type are ignored unless they reset the selection.
			if (e.TimeStructureType != TimeStructureType && !e.IsResetting)
			{
				return;
			}

			var historicData = InformationValue.KpiValue.HistoricData;
			if (!HasHistoryData || historicData == null || !historicData.Any())
			{
				return;
			}

			// When some deviation value has no history and the sparkline is hidden, selections are
			// ignored, since those values cannot follow the period change. Resets still pass
			// through.
			if (DeviationValues.Any(d => !d.HasHistoryData) && !IsSparklineVisible && !e.IsResetting)
			{
				return;
			}

			// Clamps to the last historic entry. Example: index 12 with 10 entries selects bar 9.
			// Index -1 (no selection) passes through unchanged.
			var barIndex = e.SelectedIndex >= historicData.Count ? historicData.Count - 1 : e.SelectedIndex;

			DisplayedSparkline.SelectedBarIndex = barIndex;
			DisplayedSparkline.UpdateBarsOpacity(barIndex);
			InformationValue.DisplayHistoricData(barIndex);
			if (barIndex < 0 || historicData[barIndex].SparklineDeviationValue == null || !IsSparklineVisible)
			{
				InformationValue.DisplayedSparklineDeviation = string.Empty;
			}
			else
			{
				var displayValue = (double)historicData[barIndex].SparklineDeviationValue;
				// A negative scale factor and InvertSign each flip the sign, so both together
				// leave it unchanged.
				if (Math.Sign(Parent.Kpi.ScaleFactor) < 0)
					displayValue *= -1;
				if (Parent.Kpi.InvertSign)
					displayValue *= -1;

				// Shown as a percentage with one decimal and an explicit sign. Example: 0.0234
				// gives 2.34, rounded to 2.3, then "+2.3". Zero uses the first section and gives
				// "+0.0".
				InformationValue.DisplayedSparklineDeviation =Math.Round( displayValue*100, 1).ToString("+#0.0;-#0.0");

			}

			foreach (var deviationValue in DeviationValues)
			{
				deviationValue.DisplayHistoricData(barIndex);
			}

			// A reset (-1) selects the first period. The backing field is set directly so the
			// parent is not notified again.
			_selectedPeriod = barIndex == -1 ? Periods[0] : Periods[barIndex];
			RaisePropertyChanged(() => SelectedPeriod);
		}

		#endregion

		public string GetPeriodIdForDrill()
		{
			// Returns the selected period only when history exists and that period differs from
			// the group's own period. Otherwise it returns null.
			return HasHistoryData && ValueGroup?.Period?.Id != SelectedPeriod.Date.Id
				? SelectedPeriod.Date.Id
				: null;
		}

		/// <summary>
		/// Gets the biggest valid positive historic value, or null if none be found,
		/// or the information value has been marked as an outlier.
		/// </summary>
		public double? GetBiggestPositiveHistoricValue()
		{
			// Both historic lookups return null while the information value is flagged as an
			// outlier, whatever its history holds.
			return !IsInformationValueOutlier ? InformationValue.GetBiggestPositiveHistoricValue() : null;
		}

		/// <summary>
		/// Gets the smallest valid negative value, or null if none be found.
		/// </summary>
		public double? GetSmallestNegativeHistoricValue()
		{
			return !IsInformationValueOutlier ? InformationValue.GetSmallestNegativeHstoricValue() : null;
		}

		public SparklineVm ConstructSparkline(KpiValueBaseVm kpiValue)
		{
			// The sparkline uses this group's color interpretation, time structure type and
			// bicolor thresholds, all taken from the parent KPI.
			return new SparklineVm(kpiValue, ColorInterpretation, TimeStructureType, BiColorThresholds);
		}

		internal KpiValueIdDto GetActiveValueId(OrderType orderType)
		{
			// Evaluation orders use DeviationValues[0] and navigation orders use
			// DeviationValues[1]; those indexes throw if the deviation values are missing. Every
			// other order, including the default case, uses the information value.
			switch (orderType)
			{
				case OrderType.ByInformationValue:
				case OrderType.ByInformationValueInverted:
				case OrderType.BySortId:
				case OrderType.ByName:
				case OrderType.ByNameInverted:
					return InformationValue.KpiValue.Id;
				case OrderType.ByEvaluationValue:
				case OrderType.ByEvaluationValueInverted:
					return DeviationValues[0].KpiValue.Id;
				case OrderType.ByNavigationValue:
				case OrderType.ByNavigationValueInverted:
					return DeviationValues[1].KpiValue.Id;
				default:
					return InformationValue.KpiValue.Id;
			}
		}
	}
}
