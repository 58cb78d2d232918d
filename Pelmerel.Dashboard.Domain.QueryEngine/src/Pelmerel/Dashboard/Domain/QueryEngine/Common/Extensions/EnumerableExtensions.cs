/*
 * LINQ-style helpers for null-tolerant sequence equality and hashing, plain and indexed ForEach,
 * and dropping nulls from a sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;

public static class EnumerableExtensions
{
    /// <summary>
    /// The same reference, including two nulls, counts as equal, and a single null does not.
    /// Otherwise the elements are compared in order with default equality.
    /// </summary>
    public static bool AreSequencesEqual<T>(this IEnumerable<T>? x, IEnumerable<T>? y)
    {
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        if (x == null)
        {
            return false;
        }

        if (y == null)
        {
            return false;
        }

        return x.SequenceEqual(y);
    }

    public static int GetSequenceHashCode<T>(this IEnumerable<T?>? sequence)
    {
        int hash = 0;

        if (sequence == null)
        {
            return hash;
        }

        // Materializes the sequence once so it is not enumerated twice, and reuses an array as it
        // is.
        T?[] fields = sequence as T?[] ?? sequence.ToArray();
        foreach (T? item in fields)
        {
            int hc = item?.GetHashCode() ?? 0;
            // The first element's hash seeds the result and later ones fold in as hash*397 XOR hc.
            // For example, hash codes 1 and 2 give 1*397^2 = 399.
            if (ReferenceEquals(item, fields.First()))
            {
                hash = hc;
                continue;
            }

            unchecked
            {
                // The unchecked block lets the multiplication wrap on overflow instead of throwing
                // in a checked build.
                hash = (hash * 397) ^ hc;
            }
        }

        return hash;
    }

    /// <summary>
    /// A null action returns at once without enumerating the source.
    /// </summary>
    public static void ForEach<T>(this IEnumerable<T> source, Action<T>? action)
    {
        if (action == null)
        {
            return;
        }

        foreach (T item in source)
        {
            action(item);
        }
    }

    /// <summary>
    /// Passes each item's zero-based position as the second argument.
    /// </summary>
    public static void ForEach<T>(this IEnumerable<T> source, Action<T, int>? action)
    {
        if (action == null)
        {
            return;
        }

        int i = 0;
        foreach (T item in source)
        {
            action(item, i);
            i++;
        }
    }

    /// <summary>
    /// Drops nulls and returns the items typed as non-nullable, with evaluation deferred until the
    /// result is enumerated.
    /// </summary>
    public static IEnumerable<T> NotNull<T>(this IEnumerable<T?> source)
        where T : class
    {
        return source
            .Where(item => item is not null)
            .Select(item => item!);
    }
}
