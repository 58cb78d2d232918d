namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Common;

/// <summary>
/// Result of DetermineValueType. Absolute also covers null, empty or whitespace formats.
/// </summary>
public enum ValueType
{
    Absolute = 0,
    Percent = 1,
    PercentagePoint = 2,
    TimeSpan = 3,

    /// <summary>
    /// The names the app's value formatter uses for the same types.
    /// </summary>
    Percentpoint = PercentagePoint,
    Timespan = TimeSpan,
}
