/*
 * Helpers over a KpiDto: the sign of its factor, its default value group, and lookups of its
 * structures by NameId. Each helper that takes names throws ArgumentNullException on a null
 * argument before any filtering.
 */
using Ardalis.GuardClauses;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;

public static class KpiDtoExtensions
{
    /// <summary>
    /// A factor of 0 also gives true.
    /// </summary>
    public static bool IsPositive(this KpiDto dto)
    {
        return dto.Factor >= 0;
    }

    public static KpiValueGroupDto? GetDefaultValueGroup(this KpiDto dto)
    {
        return dto.ValueGroups.FirstOrDefault(vg => vg.Id == dto.DefaultValueGroupId);
    }

    /// <summary>
    /// The filter is deferred, so structureNames is read each time the result is enumerated.
    /// </summary>
    public static IEnumerable<StructureDto> GetStructuresOtherThan(this KpiDto dto, IEnumerable<string> structureNames)
    {
        if (structureNames is null) throw new ArgumentNullException(nameof(structureNames));

        return dto.Structures.Where(s => !structureNames.Contains(s.NameId));
    }

    /// <summary>
    /// Compares distinct names. For structures A and B, the names [A] give true and [A, B] give
    /// false.
    /// </summary>
    public static bool HasStructuresOtherThan(this KpiDto dto, IEnumerable<string> structureNames)
    {
        if (structureNames is null) throw new ArgumentNullException(nameof(structureNames));

        return dto.Structures.Select(s => s.NameId).Except(structureNames).Any();
    }

    public static bool HasStructure(this KpiDto dto, string structureName)
    {
        if (structureName is null) throw new ArgumentNullException(nameof(structureName));

        return dto.Structures.Any(s => s.NameId == structureName);
    }

    public static StructureDto? GetStructureByName(this KpiDto dto, string structureName)
    {
        if (structureName is null) throw new ArgumentNullException(nameof(structureName));

        return dto.Structures.FirstOrDefault(s => s.NameId == structureName);
    }
}
