/*
 * View model for one structure of a KPI. It owns the element view models shown under it and fans
 * sparkline, percentage and deviation updates out to each element. Sort commands and drill
 * expansion do not act locally. They publish a StructureUpdatedMessage through the MvvmCross
 * messenger, carrying an owner and a gesture. Parent is assigned after construction, so a sort
 * command run before that sends null as the owner.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;

public class StructureVm : MvxViewModel
{
    private readonly ILogger _logger = MvvmCross.Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<StructureVm>();
    public StructureDto Structure { get; }
    /// <summary>
    /// Defaults to an IndicatorValueClass built with 0; only the copy constructor replaces it.
    /// </summary>
    public IndicatorValueClass? ValueClass { get; } = new IndicatorValueClass(0);
    public int KpiId => Structure.KpiId;
    public int StructureId => Structure.Id;
    public string NameId => Structure.NameId ?? "";
    public string DisplayName => StructureDtoExtensions.GetStructureDisplayName(Structure);
    public int TreeLevel { get; set; }
    public int DrillResultLimit { get; set; }
    public int IndexOfSelectedDeviationValue { get; internal set; }
    private readonly List<ElementVm> _elementVms = new();

    public IEnumerable<ElementVm> Elements => _elementVms;

    public StructuresVm Parent { get; set; }

    public IMvxCommand SortByStructureCommand { get; }
    public IMvxCommand SortByInformationValueCommand { get; }
    public IMvxCommand SortByDeviationValueCommand { get; }

    /// <summary>
    /// Defaults to -155 and is not carried over by the copy constructor.
    /// </summary>
    private int _sortDeviationValueViewLeadingConstant = -155;
    public int SortDeviationValueViewLeadingConstant
    {
        get => _sortDeviationValueViewLeadingConstant;
        set => SetProperty(ref _sortDeviationValueViewLeadingConstant, value);
    }

    public StructureVm(StructureDto structure)
    {
        this.Structure = structure ?? throw new ArgumentNullException(nameof(structure));

        SortByStructureCommand = new MvxCommand(SortByStructure);
        SortByInformationValueCommand = new MvxCommand(SortByInformationValue);
        SortByDeviationValueCommand = new MvvmCross.Commands.MvxCommand(SortByDeviationValue);
    }

    /// <summary>
    /// Copies share the DTO, value class and element view models with the source, but get their own
    /// element list and commands. TreeLevel, DrillResultLimit and the selected deviation index
    /// restart at their defaults.
    /// </summary>
    public StructureVm(StructureVm vm)
    {
        Parent = vm.Parent;
        ValueClass = vm.ValueClass; 
        Structure = vm.Structure;
        _elementVms = new List<ElementVm>(vm._elementVms);

        SortByStructureCommand = new MvxCommand(SortByStructure);
        SortByInformationValueCommand = new MvxCommand(SortByInformationValue);
        SortByDeviationValueCommand = new MvvmCross.Commands.MvxCommand(SortByDeviationValue);
    }



    private void SortByStructure()
    {
        Mvx.IoCProvider!.Resolve<IMvxMessenger>().Publish(new StructureUpdatedMessage(Parent, this, Gesture.SortByStructure));
    }

    private void SortByDeviationValue()
    {
        Mvx.IoCProvider!.Resolve<IMvxMessenger>().Publish(new StructureUpdatedMessage(Parent, this, Gesture.SortByDeviationValue));
    }

    private void SortByInformationValue()
    {
        Mvx.IoCProvider!.Resolve<IMvxMessenger>().Publish(new StructureUpdatedMessage(Parent, this, Gesture.SortByInformationValue));
    }

    #region Element Management

    /// <summary>
    /// Replaces all elements; a null array just empties the list.
    /// </summary>
    public void SetElements(ElementVm[] elementVms)
    {
        _elementVms.Clear();
        if (elementVms is not null)
        {
            _elementVms.AddRange(elementVms);
        }
    }

    /// <summary>
    /// Appends without checking for duplicates; null is ignored.
    /// </summary>
    public void AddElements(ElementVm[] elementVms)
    {
        if (elementVms == null)
        {
            return;
        }

        _elementVms.AddRange(elementVms);
    }

    /// <summary>
    /// Copies the source element's selected deviation position to its siblings: with index 2, each
    /// other element takes its third deviation value. Elements without deviation values are
    /// skipped. Every other element must have more entries than that index.
    /// </summary>
    public void UpdateSelectedDeviationOfElements(ElementVm elementVm)
    {
        foreach (var element in _elementVms)
        {
            if (element == elementVm || element.DeviationValues.Count <= 0)
            {
                continue;
            }

            element.SelectedDeviationValue = element.DeviationValues[elementVm.IndexOfSelectedDeviationValue];
        }
    }

    #endregion Element Management

    #region Drill

    /// <summary>
    /// Unlike the sort commands, this structure is sent as both the owner and the subject of the
    /// message.
    /// </summary>
    public void ExpandDrill()
    {
        Mvx.IoCProvider!.Resolve<IMvxMessenger>().Publish(new StructureUpdatedMessage(this, this, Gesture.Extend));
    }

    #endregion Drill


    #region KpiStyles

    public void TogglePercentageMode(KpiValueIdDto kpiValueId)
    {
        foreach (var elementVm in _elementVms)
        {
            elementVm.TogglePercentageMode(kpiValueId);
        }
    }

    #endregion
    #region Sparklines

    public void DisplaySparkline(bool isVisible)
    {
        foreach (var elementVm in _elementVms)
        {
            elementVm.DisplaySparkline(isVisible);
        }
    }

    public void LayoutElementSparklines(SparklineStateChange stateChange)
    {
        double? worstPositiveValue = null;
        double? worstNegativeValue = null;
        
        // Only level scaling computes shared extremes across elements; for every other state both
        // stay null.
        if (stateChange.NewState == SparklineActivationState.ActivatedWithLevelScaling)
        {
            var bestPositiveValues = _elementVms.Select(vm => vm.InformationValue.GetBiggestPositiveHistoricValue())
                .Where(v => v.HasValue).Select(v => v!.Value).ToArray();
            // Takes the largest magnitude among the elements' biggest positive historic values,
            // and the smallest of their negative ones. Positives 3, none and 7 give 7; negatives
            // -2 and -5 give -5. No values at all give null.
            worstPositiveValue = bestPositiveValues.Length == 0 ? (double?)null : bestPositiveValues.Max(Math.Abs);

            var bestNegativeValues = _elementVms.Select(vm => vm.InformationValue.GetSmallestNegativeHstoricValue())
                .Where(v => v.HasValue).Select(v => v!.Value).ToArray();
            worstNegativeValue = bestNegativeValues.Length == 0 ? (double?)null : bestNegativeValues.Min();
        }

        foreach (var elementVm in _elementVms)
        {
            elementVm.LayoutSparkline(stateChange, worstPositiveValue, worstNegativeValue);
        }
    }

    #endregion
}
