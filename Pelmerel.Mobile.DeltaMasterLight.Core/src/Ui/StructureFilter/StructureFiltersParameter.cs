/*
 * Carries the KPI being filtered and an async callback that receives the resulting filter list.
 * Both are stored as given, without null checks.
 */
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.StructureFilter
{
    public class StructureFiltersParameter
    {
        public KpiVm FilteredKpi { get; }
        public Func<IList<DrillStructureFilter>, Task> OnFinished { get; }

        public StructureFiltersParameter(KpiVm filteredKpi, Func<IList<DrillStructureFilter>, Task> onFinished)
        {
            FilteredKpi = filteredKpi;
            OnFinished = onFinished;
        }
    }
}
