/*
 * Converts drill filter DTOs into query structure filters for one KPI, resolving each filter's
 * structure name to that KPI's structure id.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions.Model;

public static class KpiExtensions
{
    internal static IReadOnlyList<KpiQueryStructureFilter> GetQueryFilters(this Kpi kpi, IReadOnlyList<KpiDrillStructureFilterDto> filters)
    {
        ArgumentNullException.ThrowIfNull(kpi, nameof(kpi));
        
        // Null or empty filters return the shared empty array.
        if (filters == null || filters.Count == 0)
        {
            return Array.Empty<KpiQueryStructureFilter>();
        }

        // A filter naming a structure this KPI lacks is dropped without error, so the result can
        // be shorter than the input.
        return filters
                .Where(f => kpi.HasStructure(f.StructureNameId))
                .Select(f => new KpiQueryStructureFilter(kpi.GetStructureByName(f.StructureNameId).Id, f.ElementId))
                .ToArray();
    }
}
