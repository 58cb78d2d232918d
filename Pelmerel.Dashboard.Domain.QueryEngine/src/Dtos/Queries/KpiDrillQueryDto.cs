using System.Collections.Generic;
using System.Globalization;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries
{
    /// <summary>
    /// Represents query parameter for kpi drilling.
    /// </summary>
    public record KpiDrillQueryDto
    {
        /// <summary>
        /// Gets the dashboard identifier.
        /// </summary>
        public int DashboardId { get; init; }

        /// <summary>
        /// Gets the root kpi identifier.
        /// </summary>
        public int KpiId { get; init; }

        /// <summary>
        /// Structure identifier, by which drill down instance is to be grouped.
        /// </summary>
        /// <value>
        /// The structure identifier to use.
        /// </value>
        public int GroupByStructureId { get; init; }

        /// <summary>
        /// Group ids, by which queried value rows are to be filtered.
        /// If no group ids are provided (empty = default), group by structure values are not filtered.
        /// </summary>
        /// <value>
        /// The group ids filter parameter.
        /// </value>
        public IReadOnlyList<int> ValueGroupIds { get; init; } = [];

        /// <summary>
        /// Filter selection parameters for structures, by which drill down instance values are to be filtered.
        /// </summary>
        /// <value>
        /// The structure filters.
        /// </value>
        public IReadOnlyList<KpiDrillStructureFilterDto> StructureFilters { get; init; } = [];

        /// <summary>
        /// Gets the sort parameter for queried value rows.
        /// </summary>
        /// <value>
        /// The sort parameter.
        /// </value>
        public KpiDrillSortParameterDto SortParameter { get; init; } = KpiDrillSortParameterDto.CreateForSortByStructure(SortType.BySortId);

        /// <summary>
        /// Gets the selected period identifier to narrow period down in a multi period dashboard.
        /// </summary>
        /// <value>
        /// The selected period.
        /// </value>
        public string SelectedPeriodId { get; init; }

        /// <summary>
        /// Gets the language.
        /// </summary>
        /// <value>
        /// The language.
        /// </value>
        public CultureInfo Language { get; init; }

        /// <summary>
        /// Gets a value indicating whether values are to be aggregated.
        /// No aggregated value is retrieved if this parameter is set to <c>true</c>.
        /// </summary>
        /// <value>
        /// <c>true</c> if values are to be aggregated; otherwise, <c>false</c>.
        /// </value>
        public bool ExcludeAggregations { get; init; } = false;

        /// <summary>
        /// Gets a value indicating whether result set is to be sorted by values in the root kpi
        /// in contrast to the values in the selected kpi.
        /// </summary>
        /// <value>
        ///   <c>true</c> if sort parameter value refers to querried root kpi; otherwise, <c>false</c>.
        /// </value>
        public bool SortByRootKpi { get; init; } = false;

        /// <summary>
        /// Gets the identity filter term to be applied to the <see cref="GroupByStructureId"/>.
        /// Can be used to reduce result set in internal to the backend operations to a known amount, e.g. 1 element.
        /// </summary>
        /// <value>
        /// The unique id of the filter term.
        /// </value>
        public string SingleElementId { get; init; }

        /// <summary>
        /// Gets the lower row number. Defines the (query) filter for the query results.
        /// </summary>
        /// <value>
        /// The lower row number.
        /// </value>
        public int LowerRowNumber { get; init; }

        /// <summary>
        /// Gets the upper row number. Defines the (query) filter for the query results.
        /// </summary>
        /// <value>
        /// The upper row number.
        /// </value>
        public int? UpperRowNumber { get; init; }
    }
}
