/*
 * Holds the constant value that marks a dynamic color as not active.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Common;

public static class BusinessColor
{
    public const double DynamicColorNotActive = -2d;
}
