/*
 * Builds a text alias for a query value id by joining its group id and value id with an
 * underscore.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public static class KpiQueryValueIdExtensions
{
    /// <summary>
    /// GroupId 3 and ValueId 7 give "[3_7]", or "3_7" when shouldTrimBrackets is true.
    /// </summary>
    public static string GetMissingDynamicColorAlias(
        this KpiQueryValueId queryValueId,
        bool shouldTrimBrackets = false
    ) =>
        $@"{(shouldTrimBrackets ? string.Empty : @"[")}{queryValueId.GroupId}_{queryValueId.ValueId}{(shouldTrimBrackets ? string.Empty : @"]")}";
}
