/*
 * Shared ActivitySource under the query engine's name, for starting tracing activities.
 */
using System.Diagnostics;

namespace Pelmerel.Dashboard.Domain.QueryEngine.Common;

public static class Tracing
{
    public static ActivitySource ActivitySource { get; } = new("Pelmerel.Dashboard.Domain.QueryEngine");
}
