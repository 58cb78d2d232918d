/*
 * Labels a structure element with its DisplayName, and uses the localized unnamed text only when
 * that name is exactly one space.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;

public static class StructureElementDtoExtensions
{
    public static string GetDisplayName(this StructureElementDto structureElement)
    {
        return (structureElement.DisplayName != " ") ? structureElement.DisplayName : Strings.Unnamed;
    }
}
