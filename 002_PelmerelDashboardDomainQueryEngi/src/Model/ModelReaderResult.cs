namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public enum ModelReaderResult
{
    /// <summary>
    /// Ok is 0, so an unset result reads as success.
    /// </summary>
    Ok = 0,
    IncompatibleModel = 1,
    InvalidModel = 2,
    InvalidStructureElements = 3,
    Unknown = 4,
}
