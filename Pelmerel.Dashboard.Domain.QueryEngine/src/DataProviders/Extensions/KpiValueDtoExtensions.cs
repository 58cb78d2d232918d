using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.DataProviders.Extensions;

public static class KpiValueDtoExtensions
{
    /// <summary>
    /// Status structures key their texts by integer status value; the DTO keys them by value.
    /// </summary>
    public static void SetStatusTexts(this KpiValueDto kpiValueDto, IReadOnlyDictionary<int, string>? statusTextsByValue)
    {
        kpiValueDto.SetStatusTexts(statusTextsByValue?.ToDictionary(t => (double)t.Key, t => t.Value));
    }
}
