/*
 * Small helpers that wrap a single value as a sequence or array, or swap it for null.
 */
namespace Pelmerel.Mobile.Commons;

using System.Collections.Generic;
using System.Linq;

public static class ObjectExtensions
{
	/// <summary>
	/// A negative count makes Enumerable.Repeat throw ArgumentOutOfRangeException.
	/// </summary>
	public static IEnumerable<T> Repeat<T>(this T element, int count)
	{
		return Enumerable.Repeat(element, count);
	}

	/// <summary>
	/// Never ends, so callers must bound it, for example with Take.
	/// </summary>
	public static IEnumerable<T> RepeatForever<T>(this T element)
	{
		while (true)
		{
			yield return element;
		}
	}

	public static IEnumerable<T> AsSingleElementEnumerable<T>(this T element)
	{
		yield return element;
	}

	public static T[] AsSingleElementArray<T>(this T element)
	{
		return new T[] { element };
	}

	public static T ButNullIf<T>(this T @object, bool condition) where T : class
	{
		return condition ? null : @object;
	}
}
