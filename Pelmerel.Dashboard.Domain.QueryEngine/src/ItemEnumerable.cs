using System.Collections;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService;

/// <summary>
/// A sequence of exactly one item.
/// </summary>
public sealed class ItemEnumerable<T>(T item) : IEnumerable<T>
{
    public IEnumerator<T> GetEnumerator()
    {
        yield return item;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
