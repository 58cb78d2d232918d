/*
 * Three scaling modes, with Structure as the zero default.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

public enum ScaleMode
{
    Structure = 0,
    Information = 1,
    Deviation = 2,
}
