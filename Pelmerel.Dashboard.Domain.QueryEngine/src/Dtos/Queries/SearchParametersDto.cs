#nullable disable
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos.Queries;

/// <summary>
/// Represents the parameters for a search request.
/// </summary>
public record SearchParametersDto
{
    /// <summary>
    /// Gets the dashboard id.
    /// </summary>
    public required int DashboardId { get; init; }
    /// <summary>
    /// Gets the Kpi id to limit the search scope.
    /// </summary>
    public int? KpiId { get; init; }
    /// <summary>
    /// Gets the value group id per Kpi. All <see cref="KpiValue"/>s with that id are returned in the search result.
    /// </summary>
    public required IDictionary<int, int> SelectedValueGroupIdPerKpi { get; init; }
    /// <summary>
    /// Gets the KPI drill filters, representing the analytical context.
    /// </summary>
    public IReadOnlyList<KpiDrillStructureFilterDto> ActiveFilters { get; init; } = [];
    /// <summary>
    /// Gets the search term.
    /// </summary>
    public required string SearchTerm { get; init; }
    /// <summary>
    /// Gets the maximum number of requested search results.
    /// </summary>
    public int? Limit { get; init; }
    /// <summary>
    /// Gets the type of search operator.
    /// </summary>
    public SearchOperator SearchOperator { get; init; }
    /// <summary>
    /// Gets the language for the search queries.
    /// </summary>
    public CultureInfo Language { get; init; }
    /// <summary>
    /// Gets the current active period id per Kpi. The <see cref="ActiveFilters"/> will filter on these time structure limitations.
    /// </summary>
    public IDictionary<int, string> SelectedPeriodIdPerKpi { get; init; } = new Dictionary<int, string>();

    /// <summary>
    /// Initializes a new instance of the <see cref="SearchParametersDto"/> class.
    /// </summary>
    public SearchParametersDto()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SearchParametersDto"/> class with required parameters.
    /// </summary>
    /// <param name="original">The original object which will be cloned.</param>
    [SetsRequiredMembers]
    protected SearchParametersDto(SearchParametersDto original)
    {
        // Used by `with` expressions. Every property must be assigned here; one left out gets its
        // initializer default in the copy instead of the original's value.
        DashboardId = original.DashboardId;
        KpiId = original.KpiId;
        // The dictionaries and the filter list are shared by reference, not copied, so changes
        // made through the copy also show in the original.
        SelectedValueGroupIdPerKpi = original.SelectedValueGroupIdPerKpi;
        ActiveFilters = original.ActiveFilters;
        SearchTerm = original.SearchTerm;
        Limit = original.Limit;
        SearchOperator = original.SearchOperator;
        // May be null, since it is neither required nor initialized.
        Language = original.Language;
        SelectedPeriodIdPerKpi = original.SelectedPeriodIdPerKpi;
    }
}
