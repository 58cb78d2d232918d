/*
 * Async string-keyed store of strings, whose reads return a nullable string.
 */
using System.Threading.Tasks;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public interface ICache
{
    Task<string?> GetStringAsync(string key);

    Task SetStringAsync(string key, string value);
}
