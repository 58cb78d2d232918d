/*
 * Holds the structures that can be chosen for one dashboard cell and which one is selected, and
 * announces selection changes. Every selection change after the first publishes a
 * StructureUpdatedMessage with a swipe gesture, unless it comes through
 * SetSelectedLevelWithoutMessagePublishing. Each structure gets this instance as Parent on
 * initialization. Sparkline and number-style calls are passed on only to the selected structure.
 */
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;

public class StructuresVm : MvxViewModel, IDashboardCellViewModel
{
    private bool _disableMessagePublishing;
    private ObservableCollection<StructureVm> _structures;
    private StructureVm _selectedStructure;

    public IValueContainerVm Parent { get; set; }

    /// <summary>
    /// A new id per instance; the copy constructor does not carry it over.
    /// </summary>
    public Guid HorizontalScrollGroupId { get; } = Guid.NewGuid();

    public OrderType OrderType { get; set; } = OrderType.ByEvaluationValue;

    public StructuresVm(List<StructureVm> structures, IValueContainerVm parent)
    {
        Guard.Against.Null(structures);
        Parent = Guard.Against.Null(parent);
        Initialize(structures);
    }

    /// <summary>
    /// Copies each structure with StructureVm's copy constructor and reparents the copies to this
    /// instance. The selection is restored by index through the field, so copying publishes no
    /// message.
    /// </summary>
    public StructuresVm(StructuresVm vm)
    {
        Guard.Against.Null(vm);
        Parent = vm.Parent;
        Initialize(vm.Structures.Select(d => new StructureVm(d)).ToList());
        if (vm.IndexOfSelectedStructure > -1)
        {
            _selectedStructure = Structures[vm.IndexOfSelectedStructure];
        }
    }

    private void Initialize(IEnumerable<StructureVm> structures)
    {
        Structures = new ObservableCollection<StructureVm>(structures);
        // Each structure must point back here, because its sort messages carry Parent.
        foreach (var structureVm in structures)
        {
            structureVm.Parent = this;
        }
    }

    public ObservableCollection<StructureVm> Structures
    {
        get => _structures;
        set => SetProperty(ref _structures, value);
    }

    public StructureVm SelectedStructure
    {
        get => _selectedStructure;
        set
        {
            if (_selectedStructure == value)
            {
                return;
            }

            // Going from no selection to the first one only sets the property; later changes also
            // publish the update message.
            var isChange = _selectedStructure is not null;

            SetProperty(ref _selectedStructure, value);
            if (isChange && !_disableMessagePublishing)
            {
                PublishStructureUpdatedMessage();
            }
        }
    }

    private bool _isUserInteractionEnabled = true;

    public bool IsUserInteractionEnabled
    {
        get => _isUserInteractionEnabled;
        set => SetProperty(ref _isUserInteractionEnabled, value);
    }

    public int CellHeight => 24;

    /// <summary>
    /// Is -1 when nothing is selected or the selection is no longer in Structures.
    /// </summary>
    public int IndexOfSelectedStructure => Structures.IndexOf(SelectedStructure);

    public IEnumerable<StructureVm> GetUnselectedStructures(IEnumerable<string> structureNamesUsedInFilter)
    {
        // Compares by NameId and reads SelectedStructure when the result is enumerated, so a
        // selection must exist by then.
        return Structures.Where(d => d.NameId != SelectedStructure.NameId && !structureNamesUsedInFilter.Contains(d.NameId));
    }

    private void PublishStructureUpdatedMessage()
    {
        Mvx.IoCProvider!.Resolve<IMvxMessenger>().Publish(new StructureUpdatedMessage(this, SelectedStructure, Gesture.Swipe));
    }

    public void UpdateTreeLevelForAllStructures(int level)
    {
        foreach (var structure in Structures)
        {
            structure.TreeLevel = level;
        }
    }

    public void SetSelectedLevelWithoutMessagePublishing(StructureVm newSelection)
    {
        _disableMessagePublishing = true;
        SelectedStructure = newSelection;
        _disableMessagePublishing = false;
    }

    public void UpdateAvailableStructures(IEnumerable<string> structureNamesUsedInFilter)
    {
        if (structureNamesUsedInFilter == null)
        {
            throw new ArgumentNullException(nameof(structureNamesUsedInFilter));
        }

        // Swaps in a filtered collection and raises a change for Structures; SelectedStructure is
        // left as it was.
        Structures = new ObservableCollection<StructureVm>(Structures.Where(s => !structureNamesUsedInFilter.Contains(s.NameId)));
    }

    public void SelectStructureByIndex(int index)
    {
        // Out-of-range indexes are ignored rather than thrown.
        if (index < 0 || Structures.Count == 0 || index >= Structures.Count)
        {
            return;
        }

        SelectedStructure = Structures[index];
    }

    #region KpiStyles

    public void ApplyPelmerelNumberValuesOnElementsOfSelectedStructure(SortType sortType, ColorInterpretation colorInterpretation)
    {
        var s = SelectedStructure;
        if (s == null)
        {
            return;
        }
        s.Elements.ApplyPelmerelNumberValues(sortType, colorInterpretation);
    }

    #endregion
    #region Sparklines

    public void DisplaySparkline(bool isVisible)
    {
        // Assumes a selection, unlike the sparkline layout below, which does nothing without one.
        SelectedStructure.DisplaySparkline(isVisible);
    }

    public void LayoutSparklinesOnElementsOfSelectedStructure(SparklineStateChange stateChange)
    {
        SelectedStructure?.LayoutElementSparklines(stateChange);
    }

    #endregion
}
