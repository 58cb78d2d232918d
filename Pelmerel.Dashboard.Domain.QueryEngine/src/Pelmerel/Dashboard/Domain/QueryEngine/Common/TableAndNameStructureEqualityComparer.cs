/*
 * Compares structures by name plus their StructureTableName additional info, through one shared
 * instance.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using System;
using System.Collections.Generic;

namespace Pelmerel.Dashboard.Domain.QueryEngine.Common;

public class TableAndNameStructureEqualityComparer : IEqualityComparer<Structure>
{
    public static readonly TableAndNameStructureEqualityComparer Instance = new();

    private TableAndNameStructureEqualityComparer()
    {
    }

    public bool Equals(Structure? x, Structure? y)
    {
        return x?.Name == y?.Name && x?.GetAdditionalInfo(SqliteAdditionalModelInfo.StructureTableName) == y?.GetAdditionalInfo(SqliteAdditionalModelInfo.StructureTableName);
    }

    public int GetHashCode(Structure obj)
    {
        // Hashes the same two values that Equals compares, so equal structures get equal hash
        // codes.
        return HashCode.Combine(obj.Name, obj.GetAdditionalInfo(SqliteAdditionalModelInfo.StructureTableName));
    }
}
