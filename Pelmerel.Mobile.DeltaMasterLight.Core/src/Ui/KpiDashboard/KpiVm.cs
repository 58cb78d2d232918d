/*
 * Wraps one KPI as a dashboard cell: the constructor builds a child view model for each of the
 * KPI's value groups and selects the default one. It then assigns background colours and scaled
 * font heights, then asks each group to set its layout. Colours and heights are measured against
 * other KPIs in the same scale group, or against this KPI's own groups when it is alone in its
 * group. Later calls refresh the KPI data, filter it by drill structure, and lay out sparklines
 * whose reference levels come from the parent dashboard. Selection changes after the first one are
 * published through the MvvmCross messenger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    public class KpiVm : MvxViewModel, IDashboardCellViewModel
    {
        /// <summary>
        /// Starts as an empty collection, so Filters.Any() in GetStructureIdOfLastFilter works
        /// before any filter has been applied.
        /// </summary>
        private ObservableCollection<DrillStructureFilter> _filters = new ObservableCollection<DrillStructureFilter>();
        private KpiDto _kpi;
        private bool _isEditable;
        private bool _isExpanded;
        private ObservableCollection<KpiValueGroupVm> _kpiValueGroups;
        private KpiValueGroupVm _selectedKpiValueGroup;


        public int ScaleGroupId => Kpi.ScaleGroupId;

        public KpisDashboardVm Parent { get; }

        public KpiDto Kpi
        {
            get => _kpi;
            private set
            {
                // Both dependent properties read from Kpi, so they are re-raised only when the
                // reference actually changed.
                if (SetProperty(ref _kpi, value))
                {
                    RaisePropertyChanged(nameof(ScaleGroupId));
                    RaisePropertyChanged(nameof(ColorInterpretation));
                }
            }
        }

        /// <summary>
        /// A null Kpi or IsPositive() returning false both give Negative.
        /// </summary>
        public ColorInterpretation ColorInterpretation =>
            Kpi?.IsPositive() == true ? ColorInterpretation.Positive : ColorInterpretation.Negative;

        public bool IsEditable
        {
            get => _isEditable;
            set => SetProperty(ref _isEditable, value);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        public ObservableCollection<DrillStructureFilter> Filters
        {
            get => _filters;
            set => SetProperty(ref _filters, value);
        }

        public ObservableCollection<KpiValueGroupVm> KpiValueGroups
        {
            get => _kpiValueGroups;
            private set => SetProperty(ref _kpiValueGroups, value);
        }

        public KpiValueGroupVm SelectedKpiValueGroup
        {
            get => _selectedKpiValueGroup;
            set
            {
                // Checked by hand before SetProperty because the publish decision below needs the
                // old value.
                if (_selectedKpiValueGroup == value)
                {
                    return;
                }

                // The first assignment, made from CreateViewModels during construction, finds no
                // previous selection, so it selects silently. Only later changes, such as a swipe,
                // publish a message.
                var valueGroupWasPreviouslySet = _selectedKpiValueGroup != null;

                SetProperty(ref _selectedKpiValueGroup, value);

                if (valueGroupWasPreviouslySet)
                {
                    PublishKpiValueGroupUpdatedMessage();
                }
            }
        }

        /// <summary>
        /// Gives -1 when nothing is selected or the selection is not in KpiValueGroups.
        /// </summary>
        public int IndexOfSelectedKpiValueGroup => KpiValueGroups.IndexOf(SelectedKpiValueGroup);

        public NumberPresentationMode NumberPresentationMode => Parent.NumberPresentationMode;

        public int CellHeight => 82;

        public KpiVm(KpisDashboardVm parent, KpiDto kpi, IEnumerable<KpiDto> kpis,
            IDashboardService dashboardService)
        {
            // Kpi is assigned before kpis and dashboardService are checked.
            Parent = parent ?? throw new ArgumentNullException(nameof(parent));
            Kpi = kpi ?? throw new ArgumentNullException(nameof(kpi));

            if (kpis == null)
            {
                throw new ArgumentNullException(nameof(kpis));
            }

            ArgumentNullException.ThrowIfNull(dashboardService);

            // The order matters: ApplyPelmerelNumbers indexes KpiValueGroups, so the groups must
            // exist first, and layout runs only after colours and heights are set.
            CreateViewModels(dashboardService);
            ApplyPelmerelNumbers(kpis);
            SetLayoutValues();
        }

        /// <summary>
        /// Only the data of existing groups is refreshed. Colours and font heights are not
        /// recomputed here; UpdatePelmerelNumbers does that through the parent.
        /// </summary>
        public void Update(KpiDto newKpi)
        {
            Kpi = newKpi;

            UpdateKpiValueGroups();
        }

        private void UpdateKpiValueGroups()
        {
            var valueGroupDtos = Kpi.ValueGroups;

            foreach (var vm in KpiValueGroups)
            {
                // Single throws if the new KPI lacks a group with this id or has it twice. Groups
                // that exist only in the new DTO get no view model.
                var valueGroupDto = valueGroupDtos.Single(g => g.Id == vm.ValuesGroupId);

                vm.Update(valueGroupDto);
            }
        }

        public async Task OnModelChanged(IDashboardEditingService dashboardService, ModelChangedEventArgs e)
        {
            // Ignores change batches that touch no KPI with both this dashboard id and this KPI
            // id.
            if (!e.Changes.Any(c => c.DashboardId == Kpi.DashboardId && c.KpiId == Kpi.Id))
            {
                return;
            }

            // Reloads the KPI in the parent's current language, then lets each existing group
            // re-read its model instead of rebuilding the groups.
            var kpi = await dashboardService.GetKpiAsync(
                new KpiQueryDto {DashboardId = Kpi.DashboardId, KpiId = Kpi.Id, Language = Parent.CurrentLanguage});

            Kpi = kpi;

            foreach (var kpiValueGroupVm in KpiValueGroups)
            {
                kpiValueGroupVm.RefreshModel();
            }
        }

        private void CreateViewModels(IDashboardService dashboardService)
        {
            KpiValueGroups = new ObservableCollection<KpiValueGroupVm>();
            // The view models keep the order of Kpi.ValueGroups. The structured colouring and
            // scaling rely on this, because they match groups across KPIs by position.
            foreach (var valueGroupDto in Kpi.ValueGroups)
            {
                var valueGroupVm = new KpiValueGroupVm(this, valueGroupDto, dashboardService);
                KpiValueGroups.Add(valueGroupVm);

                // Compared with ==. The matching group becomes the initial selection without
                // publishing a message.
                if (Kpi.GetDefaultValueGroup() == valueGroupDto)
                {
                    SelectedKpiValueGroup = valueGroupVm;
                }
            }
        }

        private void ApplyPelmerelNumbers(IEnumerable<KpiDto> kpis)
        {
            // A scale group id of 0 skips all colouring and font scaling, leaving the groups' own
            // defaults.
            if (Kpi.ScaleGroupId == 0)
            {
                return;
            }

            var kpisWithinSameGroup = kpis.Where(k => k.ScaleGroupId == Kpi.ScaleGroupId).ToArray();

            // One match normally means this KPI is alone in its scale group. Its groups are then
            // compared with each other rather than with other KPIs.
            if (kpisWithinSameGroup.Length == 1)
            {
                SetBiColorForNoneStructuredKpi();
                SetNumberHeightForNoneStructuredKpi();
                return;
            }

            SetBiColorForStructuredKpis(kpisWithinSameGroup);
            SetNumberHeightForStructuredKpis(kpisWithinSameGroup);
        }

        private void SetBiColorForStructuredKpis(KpiDto[] kpisWithinSameGroup)
        {
            // For group position index, the i-th value group of every KPI in the scale group is
            // read. The first value maps to InformationValue, the second to DeviationValues[0] and
            // the third to DeviationValues[1]. Every KPI in the group needs at least index+1 value
            // groups, or ValueGroups[index] throws.
            for (var index = 0; index < KpiValueGroups.Count; index++)
            {
                var currentKpiValueGroup = KpiValueGroups[index];

                //InformationValue
                var informationBackgroundColorValues = kpisWithinSameGroup
                    .Where(kpi => kpi.ValueGroups[index].Values.FirstOrDefault()?.Value.HasValue == true)
                    .Select(kpi => kpi.ValueGroups[index].Values.First().Value.Value)
                    .ToArray();
                // The reference is the largest absolute value among peers. For example, 40, -120
                // and 80 give 120. With no peer values it is 0.
                var max1 = informationBackgroundColorValues.Any()
                    ? informationBackgroundColorValues.Max(v => Math.Abs(v))
                    : 0;
                currentKpiValueGroup.InformationValue.BackgroundColor =
                    DetermineColorForValue(currentKpiValueGroup.InformationValue, max1);

                if (currentKpiValueGroup.DeviationValues.Count == 0)
                {
                    continue;
                }

                //FirstBackgroundColor
                var firstDeviationBackgroundColorValues = kpisWithinSameGroup
                    .Where(kpi => kpi.ValueGroups[index].Values.SecondOrDefault()?.Value.HasValue == true)
                    .Select(kpi => kpi.ValueGroups[index].Values.Second().Value.Value)
                    .ToArray();
                var max2 = firstDeviationBackgroundColorValues.Any()
                    ? firstDeviationBackgroundColorValues.Max(v => Math.Abs(v))
                    : 0;
                var kpiBackgroundColor = DetermineColorForValue(
                    currentKpiValueGroup.DeviationValues.First(), max2);


                // The cell's overall background mirrors the colour of the first deviation value.
                currentKpiValueGroup.DeviationValues.First().BackgroundColor = kpiBackgroundColor;
                currentKpiValueGroup.KpiBackgroundColor = kpiBackgroundColor;

                if (currentKpiValueGroup.DeviationValues.Count == 1)
                {
                    continue;
                }

                //SecondBackgroundColor
                var secondDeviationBackgroundColorValues = kpisWithinSameGroup
                    .Where(kpi => kpi.ValueGroups[index].Values.ThirdOrDefault()?.Value.HasValue == true)
                    .Select(kpi => kpi.ValueGroups[index].Values.Third().Value.Value)
                    .ToArray();
                var max3 = secondDeviationBackgroundColorValues.Any()
                    ? secondDeviationBackgroundColorValues.Max(v => Math.Abs(v))
                    : 0;
                var backgroundColor4 = DetermineColorForValue(
                    currentKpiValueGroup.DeviationValues.Second(), max3);
                currentKpiValueGroup.DeviationValues.Second().BackgroundColor = backgroundColor4;
            }
        }


        /// <summary>
        /// Groups are split by how many deviation values they have, and each set is coloured on its
        /// own. A group is thus only compared with groups of the same shape. Groups whose
        /// DeviationValues is null fall into none of the sets and stay uncoloured.
        /// </summary>
        private void SetBiColorForNoneStructuredKpi()
        {
            SetKpiColor(KpiValueGroups.Where(kpi => kpi.DeviationValues?.Count == 2).ToList());
            SetKpiColor(KpiValueGroups.Where(kpi => kpi.DeviationValues?.Count == 1).ToList());
            SetKpiColor(KpiValueGroups.Where(kpi => kpi.DeviationValues?.Count == 0).ToList());
        }

        private void SetKpiColor(List<KpiValueGroupVm> kpiViewModels)
        {
            // Every group in the list has the same deviation count, so indexing DeviationValues[0]
            // and [1] on the peers cannot go out of range.
            foreach (var kpiVm in kpiViewModels)
            {
                // The maximum is taken over the whole list, not just the current group. For
                // example, information values 5 and -15 give 15 for both groups.
                var informationBackgroundColorValues = kpiViewModels.Where(v => v.InformationValue.Value.HasValue)
                    .Select(v => v.InformationValue.Value.Value).ToArray();
                var informationMaxBackgroundColorValue = informationBackgroundColorValues.Any()
                    ? informationBackgroundColorValues.Max(v => Math.Abs(v))
                    : 0;
                kpiVm.InformationValue.BackgroundColor =
                    DetermineColorForValue(kpiVm.InformationValue, informationMaxBackgroundColorValue);

                if (kpiVm.DeviationValues.Count == 0)
                {
                    continue;
                }

                var firstDeviationBackgroundColorValues = kpiViewModels.Where(v => v.DeviationValues[0].Value.HasValue)
                    .Select(v => v.DeviationValues[0].Value.Value).ToArray();

                var firstMaxBackgroundColorValue = firstDeviationBackgroundColorValues.Any()
                    ? firstDeviationBackgroundColorValues.Max(v => Math.Abs(v))
                    : 0;

                kpiVm.KpiBackgroundColor = kpiVm.DeviationValues[0].BackgroundColor =
                    DetermineColorForValue(kpiVm.DeviationValues[0], firstMaxBackgroundColorValue);


                // Only groups with exactly two deviation values get a second deviation colour.
                if (kpiVm.DeviationValues.Count != 2)
                {
                    continue;
                }

                var secondDeviationBackgroundColorValues = kpiViewModels.Where(v => v.DeviationValues[1].Value.HasValue)
                    .Select(v => v.DeviationValues[1].Value.Value).ToArray();

                var secondMaxBackgroundColorValue = secondDeviationBackgroundColorValues.Any()
                    ? secondDeviationBackgroundColorValues.Max(v => Math.Abs(v))
                    : 0;

                kpiVm.DeviationValues[1].BackgroundColor =
                    DetermineColorForValue(kpiVm.DeviationValues[1], secondMaxBackgroundColorValue);
            }
        }

        /// <summary>
        /// Dynamic colouring takes precedence and ignores maxValue. Information values are coloured
        /// against the figure's thresholds and scale factor. Deviation values use the
        /// two-colour overload. In every branch the returned colour is used and the out parameter
        /// is discarded.
        /// </summary>
        public Color DetermineColorForValue(KpiValueVm kpiValue, double maxValue)
        {
            if (kpiValue.IsDynamicColoringActive)
            {
                return BusinessColor.DetermineBusinessColorForDynamicValue(
                    kpiValue.KpiValue.DynamicColorValue);
            }

            if (kpiValue.KpiValueType == KpiValueType.Information)
            {
                return BusinessColor.DetermineBusinessColor(Kpi.BiColorThresholds, kpiValue.Value, 0, maxValue,
                    out var color, ColorInterpretation, Kpi.ScaleFactor);
            }

            // Deviation values are coloured without the KPI's thresholds or scale factor.
            return BusinessColor.DetermineBusinessColor(kpiValue.Value, 0, maxValue, out var turquoiseOrGray,
                ColorInterpretation);
        }

        /// <summary>
        /// Unlike the colouring, this does not split groups by shape. Each value is scaled against
        /// every group of this KPI that has a value in the same slot.
        /// </summary>
        private void SetNumberHeightForNoneStructuredKpi()
        {
            foreach (var kpi in KpiValueGroups)
            {
                if (kpi.DeviationValues.Count > 1)
                {
                    // Peers are groups with at least two deviation values whose second value is
                    // set. The largest absolute value among them becomes the reference for the
                    // font size.
                    var deviationValue0Values = KpiValueGroups.Where(kpi =>
                            kpi.DeviationValues?.Count > 1 && kpi.DeviationValues.Second().Value.HasValue)
                        .Select(kpi => kpi.DeviationValues.Second().Value.Value)
                        .ToArray();
                    var max0 = deviationValue0Values.Any() ? deviationValue0Values.Max(v => Math.Abs(v)) : 0;
                    kpi.DeviationValues.Second().ScaledFontHeight =
                        FontScaling.FontSize(kpi.DeviationValues.Second().Value, max0);
                }

                if (kpi.DeviationValues.Count > 0)
                {
                    // Peers for the first deviation value are all groups with at least one
                    // deviation value whose first value is set.
                    var deviationValue1Values = KpiValueGroups.Where(kpi =>
                            kpi.DeviationValues?.Count > 0 && kpi.DeviationValues?.First()?.Value.HasValue == true)
                        .Select(kpi => kpi.DeviationValues.First().Value.Value).ToArray();
                    var max1 = deviationValue1Values.Any() ? deviationValue1Values.Max(v => Math.Abs(v)) : 0;
                    kpi.DeviationValues.First().ScaledFontHeight =
                        FontScaling.FontSize(kpi.DeviationValues.First().Value, max1);
                }

                // Information values are compared across all groups of this KPI. For example, 10
                // and -50 give a reference of 50.
                var informationValues = KpiValueGroups
                    .Where(kpi => kpi.InformationValue.Value.HasValue)
                    .Select(kpi => kpi.InformationValue.Value.Value).ToArray();
                var informationMax = informationValues.Any() ? informationValues.Max(v => Math.Abs(v)) : 0;
                kpi.InformationValue.ScaledFontHeight = FontScaling.FontSize(kpi.InformationValue.Value, informationMax);
            }
        }

        private void SetNumberHeightForStructuredKpis(KpiDto[] kpisWithinSameGroup)
        {
            // Uses the same position mapping as SetBiColorForStructuredKpis: first, second and
            // third values feed the information value, first deviation and second deviation font
            // heights.
            for (var index = 0; index < KpiValueGroups.Count; index++)
            {
                var currentKpiValueGroup = KpiValueGroups[index];

                //InformationValue
                var informationValues = kpisWithinSameGroup
                    .Where(kpi => kpi.ValueGroups[index].Values.FirstOrDefault()?.Value.HasValue == true)
                    .Select(kpi => kpi.ValueGroups[index].Values.First().Value.Value).ToArray();
                // Falls back to 0 when no KPI in the scale group has an information value at this
                // position.
                var max0 = informationValues.Any() ? informationValues.Max(v => Math.Abs(v)) : 0;
                currentKpiValueGroup.InformationValue.ScaledFontHeight =
                    FontScaling.FontSize(currentKpiValueGroup.InformationValue.Value, max0);

                if (currentKpiValueGroup.DeviationValues.Count == 0)
                {
                    continue;
                }


                //First DeviationValue
                var firstDeviationValues = kpisWithinSameGroup
                    .Where(kpi => kpi.ValueGroups[index].Values.SecondOrDefault()?.Value.HasValue == true)
                    .Select(kpi => kpi.ValueGroups[index].Values.Second().Value.Value).ToArray();

                var max1 = firstDeviationValues.Any() ? firstDeviationValues.Max(v => Math.Abs(v)) : 0;
                currentKpiValueGroup.DeviationValues.First().ScaledFontHeight =
                    FontScaling.FontSize(currentKpiValueGroup.DeviationValues.First().Value, max1);

                if (currentKpiValueGroup.DeviationValues.Count == 1)
                {
                    continue;
                }

                //Second DeviationValue
                var secondDeviationValues = kpisWithinSameGroup
                    .Where(kpi => kpi.ValueGroups[index].Values.ThirdOrDefault()?.Value.HasValue == true)
                    .Select(kpi => kpi.ValueGroups[index].Values.Third().Value.Value).ToArray();

                var max2 = secondDeviationValues.Any() ? secondDeviationValues.Max(v => Math.Abs(v)) : 0;
                currentKpiValueGroup.DeviationValues.Second().ScaledFontHeight =
                    FontScaling.FontSize(currentKpiValueGroup.DeviationValues.Second().Value, max2);
            }
        }

        /// <summary>
        /// Called only from the constructor, after the colours and font heights are assigned.
        /// </summary>
        private void SetLayoutValues()
        {
            foreach (var kpiValueGroupVm in KpiValueGroups)
            {
                kpiValueGroupVm.SetLayoutValues();
            }
        }

        private void PublishKpiValueGroupUpdatedMessage()
        {
            // The messenger is resolved from the MvvmCross container on each call. The message
            // names this cell, the new selection and a swipe gesture.
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(
                new KpiValueGroupUpdatedMessage(this, SelectedKpiValueGroup, Gesture.Swipe));
        }

        public async Task UpdateFilterAsync(IEnumerable<DrillStructureFilter> filters)
        {
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }

            // Keeps only filters on structures this KPI has, in their original order.
            // GetStructureIdOfLastFilter therefore sees the last applicable filter.
            Filters = new ObservableCollection<DrillStructureFilter>(
                filters.Where(f => Kpi.HasStructure(f.FilterDto.StructureNameId)).ToList());

            await UpdateAvailabilityOfGroups();
        }

        private async Task UpdateAvailabilityOfGroups()
        {
            // Groups are updated one after another, each awaited before the next starts.
            foreach (var group in KpiValueGroups)
            {
                await group.UpdateAvailabilityAsync();
            }
        }

        public void UpdatePelmerelNumbers()
        {
            // Scaling depends on the other KPIs in the scale group, so the parent recomputes the
            // whole dashboard rather than this cell alone.
            Parent.ApplyPelmerelNumbersToDashboard();
        }

        public void DisplaySparkline(bool isVisible)
        {
            foreach (var group in KpiValueGroups)
            {
                group.DisplaySparkline(isVisible);
            }
        }

        public void LayoutSparkline(SparklineStateChange stateChange)
        {
            // Both levels stay null unless level scaling is switched on, so the selected group
            // lays out without shared reference levels.
            double? upperSparklineReferenceLevel = null;
            double? lowerSparklineReferenceLevel = null;

            if (stateChange.NewState == SparklineActivationState.ActivatedWithLevelScaling)
            {
                upperSparklineReferenceLevel = GetMaxHistoricValue();
                lowerSparklineReferenceLevel = GetMinHistoricValue();
            }

            // Only the selected group's sparkline is laid out. The other groups are not touched.
            SelectedKpiValueGroup.LayoutSparkline(stateChange, upperSparklineReferenceLevel, lowerSparklineReferenceLevel);
        }

        public async Task SelectedSparklineBarChanged(SparklineBarSelectedEventArgs e)
        {
            await Parent.SelectedSparklineBarChanged(e);
        }

        public int? GetStructureIdOfLastFilter()
        {
            // Returns null when there are no filters or the KPI has no structure matching the last
            // filter.
            return Filters.Any()
                ? Kpi.GetStructureByName(Filters.Last().FilterDto.StructureNameId)?.Id
                : null;
        }

        private double? GetMaxHistoricValue()
        {
            // Looks at the selected group of every KPI in this scale group, as supplied by the
            // parent. Groups without a positive historic value are skipped. For example, 12, none
            // and 30 give 30.
            var kpiHistoricValues = Parent.GetSelectedKpiValueGroupsByScaleGroup(ScaleGroupId)
                .Select(v => v.GetBiggestPositiveHistoricValue()).Where(v => v.HasValue)
                .Select(v => v.Value).ToArray();

            // Null when no group has a value, which leaves the upper sparkline level unset.
            return kpiHistoricValues.Length == 0
                ? null
                : kpiHistoricValues.Max();
        }

        private double? GetMinHistoricValue()
        {
            // Mirrors GetMaxHistoricValue with the smallest negative values. For example, -5 and
            // -20 give -20, or null when none exists.
            var kpiHistoricValues = Parent.GetSelectedKpiValueGroupsByScaleGroup(ScaleGroupId)
                .Select(v => v.GetSmallestNegativeHistoricValue()).Where(v => v.HasValue)
                .Select(v => v.Value).ToArray();

            return kpiHistoricValues.Length == 0
                ? null
                : kpiHistoricValues.Min();
        }
    }
}
