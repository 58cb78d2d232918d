namespace Pelmerel.Mobile.Commons;

using System;
using System.Collections.Generic;
using System.Linq;

public static class EnumerableExtensions
{
	public static String Join(this IEnumerable<String> strings)
	{
		// Uses a single space as separator, e.g. ("a", "b") gives "a b".
		return strings.Join(" ");
	}

	public static String Join(this IEnumerable<String> strings, String separator)
	{
		return String.Join(separator, strings);
	}

	#region IndexOf
	public static Int32 IndexOf<T>(this IEnumerable<T> list, T value)
	{
		return list.IndexOf(value, EqualityComparer<T>.Default);
	}

	/// <summary>
	/// Returns the zero-based position of the first match. Returns -1 when nothing matches or the
	/// sequence is empty.
	/// </summary>
	public static Int32 IndexOf<T>(this IEnumerable<T> list, T value, IEqualityComparer<T> comparer)
	{
		var index = 0;
		foreach (var current in list)
		{
			if (comparer.Equals(current, value))
			{
				return index;
			}
			++index;
		}

		return -1;
	}
	#endregion

	#region Chunk

	/// <summary>
	/// Chunks an <see cref="IEnumerable{T}"/> list into a enumerable containing <see cref="IEnumerable{T}"/> chunks of the specified size.
	/// 
	/// It is safe to:
	/// * chunk empty enumerables to yield empty chunk enumerable
	/// 
	/// It is NOT safe too:
	/// * use this extension method on large or infinite enumerables
	/// * use LINQ operations on the chunks individually, you should only enumerate the list once
	/// 
	/// Example:
	/// * Chunk("12345", 2) -> ("12", "34", "5")
	/// * Chunk("123", 1) -> ("1", "2", "3")
	/// * Chunk("", 2) -> ()
	/// * Chunk("1", 0) -> throws <see cref="ArgumentOutOfRangeException"/>
	/// 
	/// If the chunk size is less that 1, an <see cref="ArgumentOutOfRangeException"/> must be thrown.
	/// </summary>
	/// <typeparam name="T">The type of the elements in <paramref name="enumerable" />.</typeparam>
	/// <param name="enumerable">The enumerable to chunk</param>
	/// <param name="chunkSize">The size of the chunks. Must be at least 1.</param>
	/// <returns>An enumerable of chunk enumerables.</returns>
	public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> enumerable, Int32 chunkSize)
	{
		// Because this is an iterator, the exception surfaces on first enumeration, not at the
		// call.
		if (chunkSize < 1)
		{
			throw new ArgumentOutOfRangeException(nameof(chunkSize));
		}

		// All chunks share this one enumerator, so each chunk must be fully enumerated, in order
		// and only once, before the next is requested.
		using var enumerator = enumerable.GetEnumerator();
		while (enumerator.MoveNext())
		{
			yield return GetChunk(enumerator, chunkSize);
		}
	}

	/// <summary>
	/// The outer MoveNext has already moved onto the chunk's first element, so Current is yielded
	/// before advancing. The pre-decrement stops after chunkSize items, e.g. size 2 yields Current
	/// and then one more.
	/// </summary>
	private static IEnumerable<T> GetChunk<T>(this IEnumerator<T> enumerator, Int32 chunkSize)
	{
		do
		{
			yield return enumerator.Current;
		}
		while (--chunkSize > 0 && enumerator.MoveNext());
	}

	#endregion

	#region MaxItem

	/// <summary>
	/// Returns the max item in the enumerable, where the first one is returned if there are several equal ones.
	/// 
	/// It is safe to:
	/// * have empty items (will return null instead)
	///
	/// All elements are compared with each other.
	/// This means you can even get the currently *minimum* by switching the parameters:
	///
	///   var max = items.MaxItem((i1, i2) => i1.Size.CompareTo(i2.Size));
	///   var min = items.MaxItem((i1, i2) => i2.Size.CompareTo(i1.Size));
	/// </summary>
	public static TItem MaxItem<TItem>(this IEnumerable<TItem> items, Func<TItem, TItem, Int32> compare)
		where TItem : class
	{
		TItem maxItem = null;

		foreach (var item in items)
		{
			// Only a strictly greater result replaces the current item, so the first of several
			// equal items is kept.
			if (maxItem != null && compare(item, maxItem) <= 0)
			{
				continue;
			}

			maxItem = item;
		}

		return maxItem;
	}

	/// <summary>
	/// Returns the max item in the enumerable and the value of the specified property, where the first one is
	/// returned if there are several equal ones.
	/// 
	/// Do not set the <paramref name="maxValue"/> to an initial value, it will always be overwritten with the
	/// real max value, even if there are no items. To be able to differentiate the 0 your normally would set
	/// it to, you should declare your property as nullable (i.e. Int32? instead of just Int32), and set it to
	/// null initially, this way set property will never never be null.
	/// 
	/// It is safe to:
	/// * have empty items (will return null instead)
	/// * have nulls in the items (will be ignored)
	/// </summary>
	public static TItem MaxItem<TItem, TValue>(this IEnumerable<TItem> items, Func<TItem, TValue> selector, out TValue maxValue)
		where TItem : class
		where TValue : IComparable
	{
		TItem maxItem = null;
		maxValue = default(TValue);

		foreach (var item in items)
		{
			if (item == null)
			{
				continue;
			}

			var value = selector(item);
			// A null maxItem means no value has been taken yet, so the first non-null item is
			// taken whatever its value is compared to default.
			if ((maxItem != null) && (value.CompareTo(maxValue) <= 0))
			{
				continue;
			}

			maxValue = value;
			maxItem = item;
		}

		return maxItem;
	}

	/// <summary>
	/// Returns the max item in the enumerable, equal ones are ignored.
	/// </summary>
	public static TItem MaxItem<TItem, TValue>(this IEnumerable<TItem> items, Func<TItem, TValue> selector)
		where TItem : class
		where TValue : IComparable
	{
		// The max value is discarded. Among equal values, the first item is returned.
		return items.MaxItem(selector, out _);
	}

	#endregion

	#region Slice and SkipTake
	/// <summary>
	/// Slices a collection, this is a convenience method for Skip, SkipWhile, TakeWhile and Take
	/// </summary>
	public static IEnumerable<T> Slice<T>(this IEnumerable<T> collection, Int32 inclusiveStart, Int32 exclusiveEnd)
	{
		// Lists are indexed directly. The loop also stops at Count, so an end past the list just
		// shortens the result.
		if (collection is IList<T> list)
		{
			for (var c = inclusiveStart; c < exclusiveEnd && c < list.Count; ++c)
			{
				yield return list[c];
			}
		}
		else
		{
			var index = 0;
			// Other sources are walked from the start and left as soon as exclusiveEnd is reached,
			// so later elements are never pulled.
			foreach (var item in collection)
			{
				if (index >= inclusiveStart)
				{
					if (index < exclusiveEnd)
					{
						yield return item;
					}
					else
					{
						break;
					}
				}
				++index;
			}
		}
	}

	/// <summary>
	/// Returns a collection with the elements you specified to skip and take, can be useful with databases
	/// where the underlying enumerable is still the database result we need, and not an in-memory collection.
	/// 
	/// Will use list indexing if supported, so please avoid if you need more than 1M items or so.
	/// </summary>
	public static IEnumerable<T> SkipTake<T>(this IEnumerable<T> collection, Int32 skipCount, Int32 takeCount)
	{
		if (collection is IList<T> list)
		{
			// For example, skip 2 and take 3 on a 4-item list yields indexes 2 and 3.
			for (var c = skipCount; c - skipCount < takeCount && c < list.Count; ++c)
			{
				yield return list[c];
			}
		}
		else
		{
			foreach (var item in collection.Skip(skipCount).Take(takeCount))
			{
				yield return item;
			}
		}
	}
	#endregion

	/// <summary>
	/// Calls the generator until it returns null. Null itself is never yielded, and a generator
	/// that never returns null gives an endless sequence.
	/// </summary>
	public static IEnumerable<T> Generate<T>(Func<T> generator) where T : class
	{
		while (true)
		{
			var next = generator();
			if (next == null)
			{
				break;
			}

			yield return next;
		}
	}

	/// <summary>
	/// Same as the class version, but stops on a null Nullable and yields the unwrapped values.
	/// </summary>
	public static IEnumerable<T> Generate<T>(Func<T?> generator) where T : struct
	{
		while (true)
		{
			var next = generator();
			if (next == null)
			{
				break;
			}

			yield return next.Value;
		}
	}

	/// <summary>
	/// Runs eagerly, unlike Do, which acts only as its result is enumerated.
	/// </summary>
	public static void Apply<T>(this IEnumerable<T> list, Action<T> action)
	{
		foreach (var o in list)
		{
			action(o);
		}
	}

	/// <summary>
	/// The action runs for each element as it is enumerated, and runs again on every
	/// re-enumeration.
	/// </summary>
	public static IEnumerable<T> Do<T>(this IEnumerable<T> list, Action<T> action)
	{
		foreach (var o in list)
		{
			action(o);
			yield return o;
		}
	}

	public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> list)
	{
		foreach (var o in list)
		{
			if (o != null)
			{
				yield return o;
			}
		}
	}
}
