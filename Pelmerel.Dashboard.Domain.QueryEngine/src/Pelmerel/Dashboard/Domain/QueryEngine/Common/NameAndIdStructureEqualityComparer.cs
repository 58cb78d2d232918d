using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using System;
using System.Collections.Generic;

namespace Pelmerel.Dashboard.Domain.QueryEngine.Common;

public class NameAndIdStructureEqualityComparer : IEqualityComparer<Structure>
{
    public static readonly NameAndIdStructureEqualityComparer Instance = new();

    private NameAndIdStructureEqualityComparer()
    {
    }

    /// <summary>
    /// Only the name and the id count, so structures of two KPIs match when both agree.
    /// </summary>
    public bool Equals(Structure? x, Structure? y)
    {
        return x?.Name == y?.Name && x?.Id == y?.Id;
    }

    public int GetHashCode(Structure obj)
    {
        return HashCode.Combine(obj.Name, obj.Id);
    }
}
