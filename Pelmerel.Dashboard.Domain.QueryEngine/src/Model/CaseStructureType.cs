namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public enum CaseStructureType
{
    /// <summary>
    /// Inactive is 0, so an unset value is Inactive.
    /// </summary>
    Inactive = 0,
    Automatic = 1,
    WithExpression = 2,

    /// <summary>
    /// The converter's names: a snowflake dimension links elements to other KPIs by itself, a
    /// business case structure works through the values' case and switch expressions.
    /// </summary>
    NotACaseStructure = Inactive,
    SnowflakeDimension = Automatic,
    BusinessCaseStructure = WithExpression,
}
