using System.Globalization;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

/// <summary>
/// Provides extensions to the <see cref="Period" /> class.
/// </summary>
public static class PeriodExtensions
{
    /// <summary>
    /// Gets the aggregation columns aliases for the specified period at the given <paramref name="periodIndex" />.
    /// </summary>
    /// <param name="period">The period for which to retrieve the aliases.</param>
    /// <param name="periodIndex">Zero-based index of the current period within the series. Used to distinguish aliases in cases where two consecutive series are compared.</param>
    /// <param name="shouldTrimBrackets">Whether brackets should be trimmed from the column names.</param>
    /// <returns>A tuple containing the alias for the average, minimum and maximum value columns.</returns>
    /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="period"/> is null.</exception>
    public static (string avgAlias, string minAlias, string maxAlias) GetAggregationColumnsAliases(
        this Period period,
        int periodIndex,
        bool shouldTrimBrackets = false)
    {
        ArgumentNullException.ThrowIfNull(period);

        // With trimming, the aliases are bare names, for example Avg_0 instead of [Avg_0].
        var openingBracket = shouldTrimBrackets ? "" : "[";
        var closingBracket = shouldTrimBrackets ? "" : "]";

        // The aliases differ only by periodIndex. For example, index 1 gives [Avg_1], [Min_1] and
        // [Max_1]. Formatting with the invariant culture keeps the number text independent of the
        // thread culture, including the minus sign of a negative index.
        var avgAlias =
            $"{openingBracket}Avg_{periodIndex.ToString(CultureInfo.InvariantCulture)}{closingBracket}";
        var minAlias =
            $"{openingBracket}Min_{periodIndex.ToString(CultureInfo.InvariantCulture)}{closingBracket}";
        var maxAlias =
            $"{openingBracket}Max_{periodIndex.ToString(CultureInfo.InvariantCulture)}{closingBracket}";

        return (avgAlias, minAlias, maxAlias);
    }
}
