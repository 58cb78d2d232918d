/*
 * Localized entity that also has a settable name.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public interface INamedEntity : ILocalizedEntity
{
    string Name { get; set; }
}
