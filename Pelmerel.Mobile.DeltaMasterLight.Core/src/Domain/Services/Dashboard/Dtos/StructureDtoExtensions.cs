/*
 * Returns a structure's DisplayName unless it is null, empty or whitespace, and otherwise the
 * localized unnamed text. A null structure throws.
 */
using Ardalis.GuardClauses;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;

public static class StructureDtoExtensions
{
    public static string? GetStructureDisplayName(this StructureDto structure)
    {
        Guard.Against.Null(structure, nameof(structure));

        if (!string.IsNullOrWhiteSpace(structure.DisplayName))
        {
            return structure.DisplayName;
        }

        return Strings.Unnamed;
    }
}
