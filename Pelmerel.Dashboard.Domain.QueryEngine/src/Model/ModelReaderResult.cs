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

    /// <summary>
    /// The names the readers and the app use for the same results.
    /// </summary>
    ModelVersionNotSupported = IncompatibleModel,
    IncompatibleModelVersion = IncompatibleModel,
    ModelNotCompatible = InvalidModel,
    ModelStructureElementIsMissing = InvalidStructureElements,
    UnknownStructureElements = InvalidStructureElements,
}
