/*
 * Builds the view model for one drilled structure row of a KPI value group. The row's first KPI
 * value becomes the information value, each further value becomes a deviation, and all of them are
 * kept in Values by id. The constructor wires the commands and picks the first selected deviation
 * from the gesture. It then copies percentage mode and the selected sparkline period from the
 * first element of Parent and from the group. SetLayoutValues derives number formats and layout
 * constants from the sort type and from whether deviations exist, and writes some of them to the
 * shared Parent. User actions go out as messenger messages, while sparkline bar taps are handed to
 * KpiValueGroupVm and come back through SelectSparklineBar.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Threading.Tasks;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.Commons.Core;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using MvvmCross;
using MvvmCross.Commands;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    public class ElementVm : BaseElementVm, IValueContainerVm
    {
        /// <summary>
        /// The default branch of SetLayoutValues uses this as
        /// DeviationCollectionViewLeadingConstant; structure and value sorts use
        /// DeviationCollectionViewWidth below.
        /// </summary>
        private const int DeviationCollectionViewWidthScaled = -140;
        private const int DeviationCollectionViewWidth = -93;
        /// <summary>
        /// HighlightTitle waits this long between each change of the title color.
        /// </summary>
        private static readonly TimeSpan HighlightBlinkDuration = TimeSpan.FromMilliseconds(500);
        private static readonly Color HighlightColor = Color.Blue;

        public DrilledKpiValueVm InformationValue { get; set; }
        public SparklineVm DisplayedSparkline { get; set; }

        public IMvxCommand SelectCommand { get; }
        public IMvxCommand AddToFilterCommand { get; }
        public IMvxCommand ShowInformationValuePercentageCommand { get; }
        public IMvxCommand ShowDeviationValuePercentageCommand { get; }
        public KpiDrillRowDto KpiDrillRow { get; }
        public KpiValueGroupVm KpiValueGroupVm { get; }

        private IndicatorValueClass? ValueClass { get; }

        /// <summary>
        /// -1 when no deviation is selected, since IndexOf returns -1 for null or for an item not
        /// in the collection.
        /// </summary>
        public int IndexOfSelectedDeviationValue => DeviationValues.IndexOf(SelectedDeviationValue);
        public NumberPresentationMode NumberPresentationMode => KpiValueGroupVm.NumberPresentationMode;
        public BiColorThresholdsDto BiColorThresholds => KpiValueGroupVm.BiColorThresholds;
        public bool IsSparklineVisible => DisplayedSparkline?.IsVisible ?? false;
        public SortType SortType => KpiValueGroupVm.SortType;

        /// <summary>
        /// Every KPI value of the row, including the information value, keyed by its id;
        /// TogglePercentageMode and SynchronizePercentageModeWithSibling look values up here.
        /// </summary>
        public IDictionary<KpiValueIdDto, KpiValueBaseVm> Values { get; private set; }

        private string _elementName;
        private Color _titleColor = Color.Gray;
        /// <summary>
        /// Starts as an empty collection so Count and Any stay valid when the row has no deviations
        /// and CreateDeviations leaves it untouched.
        /// </summary>
        private ObservableCollection<DrilledKpiValueVm> _deviationValues = new ObservableCollection<DrilledKpiValueVm>();
        private int _deviationCollectionViewLeadingConstant;
        private int _valueFormatLabelTrailingConstant;
        private DrilledKpiValueVm _selectedDeviationValue;

        /// <summary>
        /// Needs a row with at least one KPI value, because First() throws on an empty list. The
        /// order of steps matters: deviations must exist before the layout and the initial
        /// selection read them, and DisplayedSparkline must be set before SynchronizeSelectedPeriod
        /// reaches it through SelectSparklineBar. Example: a row with three KPI values gives one
        /// information value, two deviations and three Values entries; a repeated value id makes
        /// Dictionary.Add throw.
        /// </summary>
        public ElementVm(KpiDrillRowDto row, KpiValueGroupVm kpiValueGroupVm, StructureVm structureVm, Gesture gesture) 
            : base(structureVm)
        {
            KpiDrillRow = row ?? throw new ArgumentNullException(nameof(row));
            KpiValueGroupVm = kpiValueGroupVm ?? throw new ArgumentNullException(nameof(kpiValueGroupVm));

            SelectCommand = new MvxCommand(Select);
            AddToFilterCommand = new MvxCommand(AddToFilter);
            ShowInformationValuePercentageCommand = new MvxCommand(ShowInformationValuePercentage, CanShowInformationValuePercentage);
            ShowDeviationValuePercentageCommand = new MvxCommand(ShowDeviationValuePercentage, CanShowDeviationValuePercentage);

            ElementName = row.StructureElement.GetDisplayName();
            Values = new Dictionary<KpiValueIdDto, KpiValueBaseVm>();

            InformationValue = new DrilledKpiValueVm(this, row.KpiValues.First(), isDeviation: false, KpiValueGroupVm.Parent.Kpi.InvertSign, KpiValueGroupVm.Parent.Kpi.ScaleFactor, NumberPresentationMode, BiColorThresholds, KpiValueType.Information)
            {
                ClickedCommand = SelectCommand,
            };

            InformationValue.PropertyChanged += ValuePropertyChanged;
            Values.Add(row.KpiValues.First().Id, InformationValue);

            CreateDeviations();

            DisplayedSparkline = InformationValue.Sparkline;
            DisplayedSparkline.SelectedBarChanged += HandleSelectedSparklineBarChanged;
            DisplayedSparkline.IsVisible = KpiValueGroupVm.IsSparklineVisible;

            SetLayoutValues(SortType);

            // With no deviations, null equals the current field, so the setter returns early and
            // leaves Parent's selected index untouched.
            SelectedDeviationValue = DeviationValues.Count > 0 
                ? DeviationValues[GetInitialIndexOfSelectedDeviationValue(gesture)]
                : null;

            SynchronizePercentageModeWithSibling();
            SynchronizeSelectedPeriod();
        }

        /// <summary>
        /// Extend takes the index from the first element already in Parent, or from the group when
        /// Parent has none; SortByDeviationValue takes Parent's own index; any other gesture uses
        /// the group's index. Example: a group index of 1 with two deviations selects
        /// DeviationValues[1], which is the row's third KPI value.
        /// </summary>
        private int GetInitialIndexOfSelectedDeviationValue(Gesture gesture)
        {
            if (gesture == Gesture.Extend)
            {
                ElementVm foremostElementVm = Parent.Elements.FirstOrDefault();
                if (foremostElementVm == null)
                {
                    return KpiValueGroupVm.IndexOfSelectedDeviationValue;
                }

                return foremostElementVm.IndexOfSelectedDeviationValue;
            }

            if (gesture == Gesture.SortByDeviationValue)
            {
                return Parent.IndexOfSelectedDeviationValue;
            }

            return KpiValueGroupVm.IndexOfSelectedDeviationValue;
        }

        private void CreateDeviations()
        {
            // A single KPI value is only the information value, so there is nothing to add as a
            // deviation.
            if (KpiDrillRow.KpiValues.Count <= 1)
            {
                return;
            }

            var deviations = new ObservableCollection<DrilledKpiValueVm>();
            // Skip(1) leaves out the information value, which the constructor has already built
            // from the first KPI value.
            foreach (var value in KpiDrillRow.KpiValues.Skip(1))
            {
                var deviation = new DrilledKpiValueVm(
                    this, value, isDeviation: true, KpiValueGroupVm.Parent.Kpi.InvertSign, KpiValueGroupVm.Parent.Kpi.ScaleFactor, NumberPresentationMode, BiColorThresholds, KpiValueType.Deviation)
                {
                    ClickedCommand = SelectCommand,
                };

                deviation.PropertyChanged += ValuePropertyChanged;
                deviations.Add(deviation);

                Values.Add(value.Id, deviation);
            }

            // The property is assigned only after the loop, so listeners receive the filled
            // collection in one change.
            DeviationValues = deviations;
        }

        /// <summary>
        /// Looks up each of this element's value ids in the first element of Parent, and wherever
        /// that sibling has percentage mode active, calls TogglePercentageMode on the matching
        /// value here. Ids the sibling lacks, and values that are not DrilledKpiValueVm, are
        /// skipped.
        /// </summary>
        private void SynchronizePercentageModeWithSibling()
        {
            var parentElement = Parent.Elements.FirstOrDefault();
            if (parentElement == null)
            {
                return;
            }

            foreach (var valuePair in Values)
            {
                if (parentElement.Values.TryGetValue(valuePair.Key, out var sibling))
                {
                    if (sibling is DrilledKpiValueVm differingValue && differingValue.IsPercentageModeActive)
                    {
                        (valuePair.Value as DrilledKpiValueVm)?.TogglePercentageMode();
                    }
                }
            }
        }

        private void SynchronizeSelectedPeriod()
        {
            // -1 means the group's information value has no historic bar selected, so the current
            // values are kept.
            if (KpiValueGroupVm.InformationValue.SelectedHistoricDataIndex == -1)
            {
                return;
            }
            
            SelectSparklineBar(SparklineBarSelectedEventArgs.CreateArgs(
                KpiValueGroupVm.InformationValue.SelectedHistoricDataIndex, 
                KpiValueGroupVm.TimeStructureType));
        }

        /// <summary>
        /// Height is built from the biggest value font, so a FontHeight change on any value must
        /// raise Height again for the cell to resize.
        /// </summary>
        private void ValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DrilledKpiValueVm.FontHeight))
            {
                RaisePropertyChanged(() => Height);
            }
        }

        public string ElementName
        {
            get { return _elementName; }
            set { SetProperty(ref _elementName, value); }
        }

        public Color TitleColor
        {
            get { return _titleColor; }
            private set { SetProperty(ref _titleColor, value); }
        }

        public int DeviationCollectionViewLeadingConstant
        {
            get => _deviationCollectionViewLeadingConstant;
            private set => SetProperty(ref _deviationCollectionViewLeadingConstant, value);
        }

        public int ValueFormatLabelTrailingConstant
        {
            get => _valueFormatLabelTrailingConstant;
            private set => SetProperty(ref _valueFormatLabelTrailingConstant, value);
        }

        public Color BackgroundColor => ValueClass?.Color ?? Ui.White;

        /// <summary>
        /// Example: a last item with the sparkline shown is 10 + 34 = 44; an inner item whose
        /// largest font height is 20 is 8 + 20 = 28.
        /// </summary>
        public override int Height => (IsLastItem ? 10 : 8) + BiggestFontHeight();

        public ObservableCollection<DrilledKpiValueVm> DeviationValues
        {
            get => _deviationValues;
            set => SetProperty(ref _deviationValues, value);
        }

        public DrilledKpiValueVm SelectedDeviationValue
        {
            get => _selectedDeviationValue;
            set
            {
                // Returning on an equal value also skips the write to Parent below.
                if (_selectedDeviationValue == value)
                {
                    return;
                }

                SetProperty(ref _selectedDeviationValue, value);
                // Gives this element's choice to Parent as an index; a null value writes -1.
                Parent.IndexOfSelectedDeviationValue = _deviationValues.IndexOf(value);
            }
        }

        private void Select()
        {
            if (KpiDrillRow == null)
            {
                return;
            }

            // The messenger is resolved from the MvvmCross IoC container on each call, and this
            // element is both the sender and the selected element.
            Mvx.IoCProvider.Resolve<MvvmCross.Plugin.Messenger.IMvxMessenger>()
                .Publish(new ElementSelectedMessage(this, this));
        }

        /// <summary>
        /// The filter pairs the row's structure element id with Parent's NameId and carries the
        /// display name; whoever subscribes to AddStructureFilterMessage applies it.
        /// </summary>
        public void AddToFilter()
        {
            var filter = new DrillStructureFilter
            {
                FilterDto = new KpiDrillStructureFilterDto
                {
                    ElementId = KpiDrillRow.StructureElement.Id,
                    StructureNameId = Parent.NameId,
                },
                ElementName = KpiDrillRow.StructureElement.GetDisplayName()
            };

            Mvx.IoCProvider.Resolve<MvvmCross.Plugin.Messenger.IMvxMessenger>()
                .Publish(new AddStructureFilterMessage(this, filter));
        }

        private void ShowInformationValuePercentage()
        {
            ShowValuePercentage(InformationValue);
        }

        private bool CanShowInformationValuePercentage()
        {
            return CanShowValuePercentage(InformationValue);
        }

        private void ShowDeviationValuePercentage()
        {
            ShowValuePercentage(SelectedDeviationValue);
        }

        private bool CanShowDeviationValuePercentage()
        {
            return CanShowValuePercentage(SelectedDeviationValue);
        }

        private void ShowValuePercentage(DrilledKpiValueVm valueVm)
        {
            // Sends Parent and the KPI value id rather than the view model; TogglePercentageMode
            // below takes that same id.
            Mvx.IoCProvider.Resolve<MvvmCross.Plugin.Messenger.IMvxMessenger>()
                .Publish(new ShowPercentageMessage(this, Parent, valueVm.KpiValue.Id));
        }

        /// <summary>
        /// False for a null value, as when no deviation is selected, and false whenever the
        /// sparkline is shown.
        /// </summary>
        private bool CanShowValuePercentage(DrilledKpiValueVm valueVm)
        {
            return valueVm?.CanTogglePercentageMode() == true && !IsSparklineVisible;
        }

        /// <summary>
        /// SetStartLayoutValues sets the base formats first and the branches below override parts
        /// of them, so the order can't be swapped. Parent.SortDeviationValueViewLeadingConstant is
        /// a single value on Parent that every element's pass overwrites, so the last call wins.
        /// </summary>
        public void SetLayoutValues(SortType sortType)
        {
            SetStartLayoutValues();

            if (!DeviationValues.Any())
            {
                SetLayoutWithoutDeviation(sortType);
                return;
            }

            // Structure sort and the four evaluation and navigation sorts use
            // DeviationCollectionViewWidth; any other sort type falls to default, which uses the
            // scaled width and -155 on Parent.
            switch (sortType)
            {
                case SortType.Structure:
                 SetLayoutForStructureSortType();
                 break;

                case SortType.PositiveEvaluationValue:
                case SortType.NegativeEvaluationValue:
                case SortType.PositiveNavigationValue:
                case SortType.NegativeNavigationValue:
                 SetLayoutForValueSortType();
                 break;

                default:
                 ValueFormatLabelTrailingConstant = -16;
                 DeviationCollectionViewLeadingConstant = DeviationCollectionViewWidthScaled;
                 Parent.SortDeviationValueViewLeadingConstant = -155;
                 InformationValue.SetDisplayedValueAndFormat();
                 break;
            }
        }

        private void SetStartLayoutValues()
        {
            if (DeviationValues.Count > 0)
            {
                // Compact mode drops decimals; otherwise the information value keeps them.
                InformationValue.UpdateDisplayedValueAndFormat(NumberPresentationMode == NumberPresentationMode.Compact
                    ? NumberFormat.WithoutDecimal
                    : NumberFormat.WithDecimal);

                // While the sparkline is visible the parent constant is 0 instead of -155.
                Parent.SortDeviationValueViewLeadingConstant = IsSparklineVisible ? 0 : -155;
                foreach (var deviationValueVm in DeviationValues)
                {
                    deviationValueVm.SetDisplayedValueAndFormat();
                }
            }
            else
            {
                InformationValue.UpdateDisplayedValueAndFormat(NumberFormat.WithoutDecimal);
                Parent.SortDeviationValueViewLeadingConstant = 0;
            }
        }

        private void SetLayoutForStructureSortType()
        {
            ValueFormatLabelTrailingConstant = DeviationValues.Any() ? -16 : 0;
            DeviationCollectionViewLeadingConstant = DeviationCollectionViewWidth;
            Parent.SortDeviationValueViewLeadingConstant = IsSparklineVisible ? 0 : -110;

            // Only percent and time span information values follow the compact rule here; plain
            // numbers always show decimals under structure sort.
            if (InformationValue.IsPercent || InformationValue.IsTimeSpan)
            {
                InformationValue.UpdateDisplayedValueAndFormat(NumberPresentationMode == NumberPresentationMode.Compact ? NumberFormat.WithoutDecimal : NumberFormat.WithDecimal);
            }
            else
            {
                InformationValue.UpdateDisplayedValueAndFormat(NumberFormat.WithDecimal);
            }

            foreach (var deviationValueVm in DeviationValues)
            {
                // Percent and time span deviations keep the format that SetDisplayedValueAndFormat
                // gave them in SetStartLayoutValues.
                if (!deviationValueVm.IsPercent && !deviationValueVm.IsTimeSpan)
                {
                    deviationValueVm.UpdateDisplayedValueAndFormat(NumberFormat.WithDecimal);
                }
            }
        }

        private void SetLayoutForValueSortType()
        {
            DeviationCollectionViewLeadingConstant = DeviationCollectionViewWidth;
            ValueFormatLabelTrailingConstant = DeviationValues.Any() ? -16 : 0;
            InformationValue.SetDisplayedValueAndFormat();
            Parent.SortDeviationValueViewLeadingConstant = IsSparklineVisible ? 0 : -110;
        }

        /// <summary>
        /// Used whenever the row has no deviations, whatever the sort type, and it resets all three
        /// layout constants to 0.
        /// </summary>
        private void SetLayoutWithoutDeviation(SortType sortType)
        {
            ValueFormatLabelTrailingConstant = 0;
            DeviationCollectionViewLeadingConstant = 0;
            Parent.SortDeviationValueViewLeadingConstant = 0;
            // Sorting by the information value uses the value's own display format; otherwise
            // plain numbers drop decimals and percent or time span values follow the compact rule.
            if (sortType == SortType.NegativeInformationValue ||
                sortType == SortType.PositiveInformationValue)
            {
                InformationValue.SetDisplayedValueAndFormat();
            }
            else if (InformationValue.IsPercent || InformationValue.IsTimeSpan)
            {
                InformationValue.UpdateDisplayedValueAndFormat(NumberPresentationMode == NumberPresentationMode.Compact ? NumberFormat.WithoutDecimal : NumberFormat.WithDecimal);
            }
            else
            {
                InformationValue.UpdateDisplayedValueAndFormat(NumberFormat.WithoutDecimal);
            }
        }

        /// <summary>
        /// Returns a fixed 34 while the sparkline is shown; otherwise it returns the largest
        /// FontHeight among the information value and all deviations. If InformationValue is null,
        /// the running value is null, every comparison with it is false, and 14 is returned.
        /// </summary>
        public int BiggestFontHeight()
        {
            if (IsSparklineVisible)
            {
                return 34;
            }

            var fontHeight = InformationValue?.FontHeight;
            foreach (var deviation in DeviationValues)
            {
                var differingFontHeight = deviation.FontHeight;
                if (differingFontHeight > fontHeight)
                {
                    fontHeight = deviation.FontHeight;
                }
            }

            return fontHeight ?? 14;
        }

        /// <summary>
        /// Lets Parent update the selected deviation of the other elements, with this element as
        /// the source; nothing happens when Parent is null.
        /// </summary>
        public void OnSelectedDeviationChanged()
        {
            Parent?.UpdateSelectedDeviationOfElements(this);
        }

        /// <summary>
        /// Unknown ids are ignored. After a toggle the layout is rebuilt, because the value formats
        /// depend on the mode.
        /// </summary>
        public void TogglePercentageMode(KpiValueIdDto kpiValueId)
        {
            if (Values.TryGetValue(kpiValueId, out var value))
            {
                (value as DrilledKpiValueVm)?.TogglePercentageMode();
                SetLayoutValues(SortType);
            }
        }

        /// <summary>
        /// Bar taps on this element's sparkline are handed to KpiValueGroupVm instead of being
        /// applied here.
        /// </summary>
        private void HandleSelectedSparklineBarChanged(object sender, SparklineBarSelectedEventArgs e)
        {
            KpiValueGroupVm.HandleSelectedSparklineBarChanged(sender, e);
        }

        /// <summary>
        /// Applies a selected period to the sparkline, the information value and every deviation,
        /// then rebuilds the layout because the displayed values change. Events for another time
        /// structure are ignored unless they are resetting.
        /// </summary>
        public void SelectSparklineBar(SparklineBarSelectedEventArgs e)
        {
            if (e.TimeStructureType != KpiValueGroupVm.TimeStructureType && !e.IsResetting)
            {
                return;
            }

            var historicData = InformationValue.KpiValue.HistoricData;
            if (historicData == null || historicData.Count == 0)
            {
                return;
            }

            // If any deviation has no history and the sparkline is hidden, a selection that is not
            // resetting is dropped.
            var hasNoSparkline = DeviationValues.Any(d => !d.HasHistoryData);
            if (hasNoSparkline && !IsSparklineVisible && !e.IsResetting)
            {
                return;
            }
            
            // Clamps the index to the last point: with 12 historic points, a SelectedIndex of 15
            // becomes 11.
            var index = e.SelectedIndex >= historicData.Count
                ? historicData.Count - 1
                : e.SelectedIndex;

            DisplayedSparkline.SelectedBarIndex = index;
            DisplayedSparkline.UpdateBarsOpacity(index);
            InformationValue.DisplayHistoricData(index);
            foreach (var deviationValue in DeviationValues)
            {
                deviationValue.DisplayHistoricData(index);
            }

            SetLayoutValues(SortType);
        }

        /// <summary>
        /// Height depends on sparkline visibility through BiggestFontHeight, so it is raised again
        /// here.
        /// </summary>
        public void DisplaySparkline(bool isVisible)
        {
            DisplayedSparkline.IsVisible = isVisible;
            RaisePropertyChanged(() => Height);
        }

        public void LayoutSparkline(SparklineStateChange stateChange, double? absoluteMaxValue, double? absoluteMinValue)
        {
            // The base line animates only when leaving an activated state and the group asks for it.
            stateChange.AnimateBaseLine = stateChange.OldState != SparklineActivationState.Deactivated
                                          && KpiValueGroupVm?.AnimateBaseLine == true;
            DisplayedSparkline.LayoutBars(stateChange, absoluteMaxValue, absoluteMinValue);
            DisplayedSparkline.UpdateColors(false);
        }

        /// <summary>
        /// Leaves the title in HighlightColor. It sets the highlight, waits 500 ms, restores the
        /// previous color, waits 500 ms and then sets the highlight again.
        /// </summary>
        public async Task HighlightTitle()
        {
            var currentColor = TitleColor;
            TitleColor = HighlightColor;
            await Task.Delay(HighlightBlinkDuration);
            TitleColor = currentColor;
            await Task.Delay(HighlightBlinkDuration);
            TitleColor = HighlightColor;
        }
    }
}
