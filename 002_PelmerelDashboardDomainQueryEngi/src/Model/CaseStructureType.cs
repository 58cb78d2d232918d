namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public enum CaseStructureType
{
    /// <summary>
    /// Inactive is 0, so an unset value is Inactive.
    /// </summary>
    Inactive = 0,
    Automatic = 1,
    WithExpression = 2,
}
