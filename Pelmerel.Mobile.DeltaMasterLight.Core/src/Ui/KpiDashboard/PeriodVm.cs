using System;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Mobile.Commons.Core.Mvx.ViewModels;
using MvvmCross.Logging;
using MvvmCross.Presenters.Results;
using MvvmCross.ViewModels;
using System.Linq.Expressions;
using Ardalis.GuardClauses;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    /// <summary>
    /// Represents a period in the values column
    /// Corresponds to a whole value group (i.e. all values for all cells in a structure for a certain period)
    /// </summary>
    public class PeriodVm : MvxViewModel
    {
        private PeriodDto _date;

        public PeriodVm(KpiValueGroupVm parent, int index, PeriodDto period)
        {
            // Parent, index and period are all required; a negative index is rejected here.
            Guard.Against.Null(parent, nameof(parent));
            Guard.Against.Negative(index, nameof(index));
            Guard.Against.Null(period, nameof(period));

            Parent = parent;
            Index = index;
            _date = period;
        }

        public KpiValueGroupVm Parent { get; }

        public int Index { get; }

        public PeriodDto Date
        {
            get => _date;
            set
            {
                // DisplayValue is derived from Date, so bindings to it must be told separately
                // whenever Date changes.
                SetProperty(ref _date, value);
                RaisePropertyChanged(() => DisplayValue);
            }
        }

        /// <summary>
        /// Throws if Date has been set to null after construction, since only the constructor
        /// guards against null.
        /// </summary>
        public string DisplayValue => Date.Value;
    }
}
