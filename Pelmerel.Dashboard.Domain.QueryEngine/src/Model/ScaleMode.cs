/*
 * Model-side scale modes, with the same names and values as the DTO ScaleMode.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public enum ScaleMode
{
    Structure = 0,
    Information = 1,
    Deviation = 2,
}
