namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public enum TimeStructureSemanticType
{
    /// <summary>
    /// Same numbers as the Dtos TimeStructureType, so a cast maps them.
    /// </summary>
    Other = 0,
    Year = 1,
    Quarter = 2,
    Month = 3,
    Week = 4,
    Day = 5,
}
