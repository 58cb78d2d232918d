/*
 * Lists the drill structure filters of one filtered KPI as deletable entries and hands the deleted
 * filters to the caller on close. Prepare sets up the entries, an empty removal list and the
 * callback, so it must run before DeleteEntry or CloseCommand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.StructureFilter;

public class StructureFiltersVm : MvxViewModel<StructureFiltersParameter>
{
  private IList<DrillStructureFilter> _filtersToRemove;
  private Func<IList<DrillStructureFilter>, Task> _onFinished;
  private ObservableCollection<StructureFilterEntryVm> _entries;

  public IMvxAsyncCommand CloseCommand { get; }

  public ObservableCollection<StructureFilterEntryVm> Entries
  {
    get => _entries;
    private set => SetProperty(ref _entries, value);
  }

  public StructureFiltersVm(IMvxNavigationService navigationService)
  {
    ArgumentNullException.ThrowIfNull(navigationService);

    CloseCommand = new MvxAsyncCommand(async () =>
    {
      await navigationService.Close(this);
      // Runs only after the view has closed; if nothing was deleted, the callback receives an
      // empty list.
      await _onFinished(_filtersToRemove);
    });
  }

  public void DeleteEntry(StructureFilterEntryVm structureFilter)
  {
    ArgumentNullException.ThrowIfNull(structureFilter);

    Entries.Remove(structureFilter);
    _filtersToRemove.Add(structureFilter.Filter);
  }

  public override void Prepare(StructureFiltersParameter parameters)
  {
    ArgumentNullException.ThrowIfNull(parameters);

    Entries = new ObservableCollection<StructureFilterEntryVm>(
      parameters.FilteredKpi.Filters
        .Select(f => new StructureFilterEntryVm(this, f, parameters.FilteredKpi)));
    // Sized to the entry count, which bounds how many filters can be deleted.
    _filtersToRemove = new List<DrillStructureFilter>(Entries.Count);
    _onFinished = parameters.OnFinished;
  }
}
