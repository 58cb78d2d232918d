/*
 * Represents one row in a list of structure filters. It shows a filter's element name and its
 * structure's display name, plus a delete command that asks the owning StructureFiltersVm to
 * remove this row.
 */
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.StructureFilter
{
    public class StructureFilterEntryVm : MvxViewModel
    {
        private readonly KpiVm _kpi;

        public DrillStructureFilter Filter { get; }
        public string StructureElementName { get => Filter.ElementName; }
        /// <summary>
        /// Looks up the structure on the KPI by the filter's id. If none is found, the
        /// null-conditional yields null and the text is just ":".
        /// </summary>
        public string StructureName { get => _kpi.Kpi.GetStructureByName(Filter.FilterDto.StructureNameId)?.DisplayName + ":"; }
        public string DeleteButtonText { get => Strings.Delete; }

        public IMvxCommand DeleteCommand { get; }

        public StructureFilterEntryVm(StructureFiltersVm structureFiltersVm, DrillStructureFilter filter, KpiVm kpi)
        {
            Guard.Against.Null(structureFiltersVm);
            _kpi = Guard.Against.Null(kpi);
            Filter = Guard.Against.Null(filter);

            // The owning list is captured only by this lambda and not stored in a field.
            DeleteCommand = new MvxCommand(() => structureFiltersVm.DeleteEntry(this));
        }
    }
}
