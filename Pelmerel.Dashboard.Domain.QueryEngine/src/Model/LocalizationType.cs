/*
 * Kinds of localized text; only Name exists, valued one, so zero matches none.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public enum LocalizationType
{
    Name = 1,
}
