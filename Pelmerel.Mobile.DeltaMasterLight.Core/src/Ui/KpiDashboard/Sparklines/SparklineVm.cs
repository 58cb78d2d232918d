/*
 * Builds and lays out a sparkline's bars from the parent KPI value's historic data. The
 * constructor resolves the dimensions service and calls SetValues, which creates or updates one
 * bar per historic entry. SetValues also computes the sign mix, the average and the largest
 * magnitude. LayoutBars runs on a state change while the sparkline is visible and sized; it
 * derives the baseline and maximum bar height, then writes heights, animation durations and
 * baseline onto every bar. UpdateColors recolors the average and the bars, and the command methods
 * track the selected bar and raise SelectedBarChanged. GlobalState is static, so scroll state is
 * shared by all instances.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common;


namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines
{
    public class SparklineVm : MvxViewModel
    {
        #region members

        /// <summary>
        /// Caps the bar count used in SetWidths; with more historic values, widths are still sized
        /// so that 13 bars and their gaps fit AvailableWidth.
        /// </summary>
        public const int MaxVisibleBars = 13;
        public const int MinBarHeight = 1;
        /// <summary>
        /// Used as the selected index when nothing is selected; UpdateBarsOpacity then gives every
        /// bar full opacity.
        /// </summary>
        public const int NoBarSelectedIndex = -1;

        private readonly ISparklineDimensions _sparklineDimensions;
        private ValuesSigns _valuesSigns;
        private double _maxDistanceToAverage;
        private Size _availableSize;

        #endregion members

        #region public members

        public event EventHandler<SparklineBarSelectedEventArgs> SelectedBarChanged;

        private ObservableCollection<SparklineBarVm> _bars;
        public ObservableCollection<SparklineBarVm> Bars
        {
            get => _bars;
            set => SetProperty(ref _bars, value);
        }

        public int AvailableHeight => _availableSize.Height;

        public int AvailableWidth => _availableSize.Width;

        private int _barWidth;
        public int BarWidth
        {
            get => _barWidth;
            set => SetProperty(ref _barWidth, value);
        }

        private int _barMargin;
        public int BarMargin
        {
            get => _barMargin;
            set => SetProperty(ref _barMargin, value);
        }

        private int _selectedBarIndex = NoBarSelectedIndex;
        public int SelectedBarIndex
        {
            get => _selectedBarIndex;
            set => SetProperty(ref _selectedBarIndex, value);
        }

        /// <summary>
        /// Set by LayoutBars from the caller's max and min. When it is null, heights and colors
        /// fall back to InternalAbsoluteMaxValue.
        /// </summary>
        public double? ExternalAbsoluteMaxValue
        {
            get => _externalAbsoluteMaxValue;
            private set => _externalAbsoluteMaxValue = value;
        }
        private double? _externalAbsoluteMaxValue;

        private bool _isVisible;
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (Bars.Count == 0) //If no bars now, then a later change in visiblity won't have any effect
                {
                    return;
                }
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        private int _actualWidth;
        public int ActualWidth
        {
            get => _actualWidth;
            set => SetProperty(ref _actualWidth, value);
        }

        public double InternalAbsoluteMaxValue { get; private set; }

        public ColorInterpretation ColorInterpretation { get; private set; }

        public double AverageValue { get; private set; }

        public Color AverageValueColor { get; private set; }

        public SparklineActivationState CurrentState { get; private set; }

        public float BaseLineHeight { get; private set; }

        public SparklineStateVm GlobalState => InternalGlobalState;
        /// <summary>
        /// Static, so every SparklineVm shares one state object; ScrollBars writes scroll state
        /// here, where all sparklines read it.
        /// </summary>
        private static readonly SparklineStateVm InternalGlobalState = new SparklineStateVm();

        public KpiValueBaseVm ParentValue { get; }

        public TimeStructureType TimeStructureType { get; }

        public BiColorThresholdsDto BiColorThresholds { get; }

        #endregion public members

        #region commands

        public IMvxCommand<int> SelectBarCommand { get; }

        public IMvxCommand<SparklineScrollState> ScrollBarsCommand { get; }

        public IMvxCommand TouchSparklineCommand { get; }

        #endregion commands

        #region constructors

        public SparklineVm(KpiValueBaseVm kpiValue, ColorInterpretation colorInterpretation, TimeStructureType timeStructureType, BiColorThresholdsDto biColorThresholds)
        {
            ParentValue = kpiValue;
            TimeStructureType = timeStructureType;
            BiColorThresholds = biColorThresholds;
            ColorInterpretation = colorInterpretation;

            SelectBarCommand = new MvxCommand<int>(SelectBar);
            ScrollBarsCommand = new MvxCommand<SparklineScrollState>(ScrollBars);
            TouchSparklineCommand = new MvxCommand(TouchSparkline);

            _sparklineDimensions = Mvx.IoCProvider.Resolve<ISparklineDimensions>();
            // The available size must be known before SetValues runs, because SetWidths divides
            // AvailableWidth among the bars.
            _availableSize = _sparklineDimensions.GetAvailableSize(ParentValue);
            BarMargin = _sparklineDimensions.SpaceBetweenBars;

            SetValues();
        }

        #endregion constructors

        #region methods

        public void Update()
        {
            // Existing bars are updated in place when the count matches. Opacity is then reapplied
            // so that rebuilt bars also follow the current selection.
            SetValues(true);

            UpdateBarsOpacity(SelectedBarIndex);
        }

        private void SetValues(bool updateExistingBars = false)
        {
            // Without historic data the sparkline gets an empty, non-null collection. LayoutBars
            // then returns early and the IsVisible setter ignores changes.
            if (ParentValue?.KpiValue?.HistoricData == null)
            {
                Bars = new ObservableCollection<SparklineBarVm>();
                return;
            }

            if (updateExistingBars && Bars != null && Bars.Count == ParentValue.KpiValue.HistoricData.Count)
            {
                //As the updated historic values are sorted by time, we only need to copy them to the bars with the same index
                for (int index = 0; index < Bars.Count; index++)
                {
                    Bars[index].UpdateValue(ParentValue.KpiValue.HistoricData[index]);
                }
            }
            else
            {
                // A count change rebuilds every bar, so widths are recomputed and copied onto each
                // new bar.
                Bars = new ObservableCollection<SparklineBarVm>(ParentValue.KpiValue.HistoricData
                    .Select(h => new SparklineBarVm(h, this, ParentValue.ScaleFactor, ParentValue.InvertSign)));
                SetWidths();
                foreach (var bar in Bars)
                {
                    bar.BarWidth = BarWidth;
                }
            }

            _valuesSigns = GetPresentValuesSigns();

            foreach (var bar in Bars)
            {
                bar.UpdateValuesSigns(_valuesSigns);
            }

            // Missing values count as 0 here, and DefaultIfEmpty yields 0 for an empty list
            // instead of throwing. Example: values 2, null and 4 give an average of 2 and a
            // maximum distance of 2.
            AverageValue = Bars.Select(v => v.Value ?? 0).DefaultIfEmpty().Average();
            _maxDistanceToAverage = Bars.Select(v => Math.Abs((v.Value ?? 0) - AverageValue)).DefaultIfEmpty().Max();

            // Largest magnitude among the present values, so -5 and 3 give 5; it is 1 when no bar
            // has a value.
            InternalAbsoluteMaxValue = Bars.Any(h => h.Value.HasValue)
                ? Bars.Select(h => h.Value).Where(v => v.HasValue).Select(v => (double)Math.Abs(v.Value)).Max()
                : 1;
        }

        public void LayoutBars(SparklineStateChange stateChange, double? maxValue, double? minValue)
        {
            var maxBarHeight = 0;
            var showAverageStep = false;
            var height = 0d;

            // Computed before the early returns, so it is stored even when no layout happens.
            // Example: max 3 and min -7 give 7, only min -4 gives 4, and a max given alone passes
            // through unchanged.
            ExternalAbsoluteMaxValue = (maxValue, minValue) switch
            {
                { maxValue: not null, minValue: not null } => Math.Max(maxValue.Value, Math.Abs(minValue.Value)),
                { maxValue: null, minValue: null } => default(double?),
                { maxValue: null } => Math.Abs(minValue.Value),
                _ => maxValue
            };

            if (AvailableHeight == 0 || AvailableWidth == 0)
            {
                return;
            }

            if (Bars.Count == 0)
            {
                return;
            }

            if (!IsVisible)
            {
                return;
            }

            // A null stateChange compares equal to itself and returns here, so stateChange is
            // non-null below; an unchanged state also skips the relayout.
            if (stateChange?.OldState == stateChange?.NewState)
            {
                return;
            }

            // CurrentState must be set before DefineMaxBarHeight, which reads it to decide whether
            // the external limits apply.
            CurrentState = stateChange.NewState;

            maxBarHeight = DefineMaxBarHeight(maxValue, minValue);
            showAverageStep = stateChange.NewState == SparklineActivationState.ActivatedWithIndividualScaling;

            // The average step gets a real height only under individual scaling; otherwise it gets
            // 1.
            height = showAverageStep
                ? CalculateBarHeight(stateChange, AverageValue, maxBarHeight)
                : 1;

            foreach (var bar in Bars)
            {
                bar.ShowAverageStep = showAverageStep;
                bar.HeightAnimationDuration = CalculateHeightAnimationDuration(stateChange, bar.ShowAverageStep, bar.Value);
                bar.AverageHeight = height < 1 ? MinBarHeight : (int)height;
                var barHeight = CalculateBarHeight(stateChange, bar.Value, maxBarHeight);
                bar.Height = barHeight < 1 ? MinBarHeight : (int)barHeight;
                bar.BaseLineHeight = BaseLineHeight;
                // Bars that grow upward sit one unit further from BaseLineHeight than bars that
                // grow downward.
                bar.BaseLineHeight = bar.BarGrowsDownwards
                    ? bar.BaseLineHeight
                    : bar.BaseLineHeight + 1;
                bar.AnimateBaseLine = stateChange.AnimateBaseLine;
                bar.IsFilterChange = stateChange.IsFilterAnimation;
            }
        }

        private double CalculateBarHeight(SparklineStateChange stateChange, double? value, int maxBarHeight)
        {
            if (stateChange?.IsDeactivating == true || !IsVisible)
            {
                return 1d;  //The smallest bar that we can show
            }

            // Status values always scale against their own largest magnitude and ignore any
            // external maximum.
            var externalAbsoluteMaxValue = ParentValue.IsStatus
                ? InternalAbsoluteMaxValue
                : ExternalAbsoluteMaxValue ?? InternalAbsoluteMaxValue;

            // Height is the value's share of the maximum magnitude: maxBarHeight 40, value -3 and
            // maximum 6 give 20. Null and zero both give the 1-unit minimum.
            return value != null && value != 0
                ? Math.Abs(maxBarHeight * ((double)value / externalAbsoluteMaxValue))
                : 1; //The smallest bar that we can show
        }

        private ValuesSigns GetPresentValuesSigns()
        {
            if (Bars.Count == 0)
            {
                return ValuesSigns.Positive;
            }

            // Missing values count as sign 0, and the sorted distinct signs decide the result.
            // {0}, {1} and {0,1} give Positive; {-1} and {-1,0} give Negative; {-1,1} and {-1,0,1}
            // give Mixed.
            var vs = Bars
                .Select(h => h.Value)
                .Select(v => v.HasValue ? Math.Sign((double)v) : 0)
                .Distinct()
                .OrderBy(dv => dv)
                .ToArray();

            if (vs.Length == 1)
            {
                return vs[0] < 0
                    ? ValuesSigns.Negative
                    : ValuesSigns.Positive;
            }

            if (vs.Length == 3)
            {
                return ValuesSigns.Mixed;
            }

            return vs[0] != -1
                ? ValuesSigns.Positive
                : vs[1] != 0
                    ? ValuesSigns.Mixed
                    : ValuesSigns.Negative;
        }

        private int DefineMaxBarHeight(double? externalMaxValue, double? externalMinValue)
        {
            var values = Bars
                .Where(bar => bar.Value.HasValue).Select(bar => (double)bar.Value.Value);
            // An external bound is used only under level scaling and only when it is given.
            // Otherwise maxValue is the largest positive value (0 if there is none), and minValue
            // is the smallest negative value (0 if there is none).
            double maxValue = CurrentState == SparklineActivationState.ActivatedWithLevelScaling && externalMaxValue.HasValue
                ? (double)externalMaxValue.Value
                : values.Where(value => value > 0).DefaultIfEmpty().Max();
            double minValue = CurrentState == SparklineActivationState.ActivatedWithLevelScaling && externalMinValue.HasValue
                ? (double)externalMinValue.Value
                : values.Where(value => value < 0).DefaultIfEmpty().Min();


            //Adjust maxValue and minValue if they are on the wrong side of zero
            if (maxValue < 0)
            {
                maxValue = 0;
            }
            if (minValue > 0)
            {
                minValue = 0;
            }
            // When one side is empty, bars use the full height and BaseLineHeight goes to an edge:
            // AvailableHeight - 1 when nothing is negative, 0 when nothing is positive.
            if (maxValue == 0 && minValue == 0)
            {
                BaseLineHeight = AvailableHeight - 1;
                return AvailableHeight;
            }
            if (maxValue == 0)
            {
                BaseLineHeight = 0;
                return AvailableHeight;
            }
            if (minValue == 0)
            {
                BaseLineHeight = AvailableHeight - 1;
                return AvailableHeight;
            }

            // With both external bounds this is the larger magnitude of the two; otherwise it is
            // the largest magnitude among the bars' values.
            var absoluteMaximum = externalMaxValue.HasValue && externalMinValue.HasValue
                ? Math.Max(maxValue, Math.Abs(minValue))
                : values.Max((Func<double, double>)Math.Abs);

            // The height is split between the positive and negative ranges. Example:
            // AvailableHeight 40, max 30 and min -10 give baseLine 30 (kept within 1 to 39) and a
            // return of 30 * 40 / 40 = 30, so a -10 bar later gets height 10.
            var baseLine = maxValue * AvailableHeight / (maxValue + Math.Abs(minValue));
            if (baseLine < 1)
            {
                baseLine = 1;
            }
            else if (baseLine >= AvailableHeight)
            {
                baseLine = AvailableHeight - 1;
            }

            BaseLineHeight = (int)baseLine;
            return (int)(absoluteMaximum * AvailableHeight / (maxValue + Math.Abs(minValue)));
        }

        private void SetWidths()
        {
            if (Bars.Count == 0)
            {
                return;
            }

            // Example: AvailableWidth 300, gap 4 and 20 bars are sized as 13 bars. Integer
            // division gives (300 - 14 * 4) / 13 = 18, which MaximumBarWidth may cap further, and
            // ActualWidth is then 13 * 18 + 14 * 4 = 290.
            var numberOfBars = Bars.Count >= MaxVisibleBars
                ? MaxVisibleBars
                : Bars.Count;
            var width = (AvailableWidth - (numberOfBars + 1) * _sparklineDimensions.SpaceBetweenBars) / numberOfBars;
            BarWidth = Math.Min(width, _sparklineDimensions.MaximumBarWidth);
            ActualWidth = numberOfBars * BarWidth + (numberOfBars + 1) * _sparklineDimensions.SpaceBetweenBars;
        }

        private double CalculateHeightAnimationDuration(SparklineStateChange stateChange, bool showAverageStep, double? value)
        {
            // Activating into level scaling gives a duration proportional to the value's
            // magnitude, so 3 against a maximum of 6 gives 0.5.
            if (stateChange?.IsActivating == true && stateChange.NewState == SparklineActivationState.ActivatedWithLevelScaling)
            {
                return Math.Abs(value.GetValueOrDefault() / InternalAbsoluteMaxValue);
            }

            if (stateChange?.IsDeactivating == true)
            {
                return 0.5;
            }

            if (!showAverageStep)
            {
                return 1.0;
            }

            // With the average step shown, bars farther from the average animate longer, and the
            // farthest bar gets 1.
            return Math.Abs(value.GetValueOrDefault() - AverageValue) / _maxDistanceToAverage;
        }

        public void UpdateColors(bool isExcludedFromScaling)
        {
            // Excluded values get a neutral grey. Otherwise the average is colored against the
            // range from 0 to the external maximum, or the internal one when there is no external
            // maximum.
            AverageValueColor = isExcludedFromScaling
                ? Ui.MidGreyColor
                : BusinessColor.DetermineBusinessColor(BiColorThresholds, AverageValue, 0,
                    ExternalAbsoluteMaxValue ?? InternalAbsoluteMaxValue, out var _, ColorInterpretation, ParentValue.ScaleFactor);

            foreach (var bar in Bars)
            {
                // Each bar receives the external maximum before it recolors, so bar colors use the
                // same scale as the average.
                bar.ExternalAbsoluteMaxValue = ExternalAbsoluteMaxValue;
                bar.UpdateColor(isExcludedFromScaling);
            }
        }

        #endregion methods

        #region command methods

        private void SelectBar(int index)
        {
            SelectedBarIndex = index;
            // Only records the index and raises the event; opacity changes separately through
            // UpdateBarsOpacity.
            SelectedBarChanged?.Invoke(this, SparklineBarSelectedEventArgs.CreateArgs(index, TimeStructureType, false));
        }

        private void ScrollBars(SparklineScrollState scrollParameters)
        {
            GlobalState.ScrollState = scrollParameters;
        }

        public void UpdateBarsOpacity(int index)
        {
            for (int i = 0; i < Bars.Count; i++)
            {
                // NoBarSelectedIndex gives every bar full opacity; any other index highlights just
                // that bar.
                Bars[i].UpdateOpacity(i == index || index == NoBarSelectedIndex);
            }
        }

        private void TouchSparkline()
        {
            // Touching the sparkline clears the selection by selecting NoBarSelectedIndex.
            SelectBar(NoBarSelectedIndex);
        }

        #endregion command methods
    }
}
