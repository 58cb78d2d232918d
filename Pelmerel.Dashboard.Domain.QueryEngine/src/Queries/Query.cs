using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public abstract record Query
{
    /// <summary>
    /// Gets the KPI as which the query should be executed
    /// </summary>
    public required Kpi Kpi { get; init; }

    /// <summary>
    /// Check paremters are all valid
    /// </summary>
    /// <param name="errorMessage">Only set if the query is not valid</param>
    public virtual bool IsValid(out string errorMessage)
    {
        // The base query has no rules of its own. Overrides such as StatusStructureQuery start
        // from this result and add their checks.
        errorMessage = string.Empty;
        return true;
    }
}
