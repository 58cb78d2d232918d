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
}
