using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelmerel.Mobile.Commons.Core.Extensions;

public static class EnumerableExtensions
{
	public static void Apply<T>(this IEnumerable<T> list, Action<T> action) =>
		Pelmerel.Mobile.Commons.EnumerableExtensions.Apply(list, action);

	public static Int32 IndexOf(this IEnumerable<Object> list, Object value) =>
		Pelmerel.Mobile.Commons.EnumerableExtensions.IndexOf(list, value);

	public static T Second<T>(this IEnumerable<T> list) => list.ElementAt(1);

	public static T SecondOrDefault<T>(this IEnumerable<T> list) => list.ElementAtOrDefault(1);

	public static T Third<T>(this IEnumerable<T> list) => list.ElementAt(2);

	public static T ThirdOrDefault<T>(this IEnumerable<T> list) => list.ElementAtOrDefault(2);

	/// <summary>
	/// Wraps the items around for endless scrolling: a copy of the last item in front, a copy of
	/// the first at the end, e.g. (a, b, c) gives (c, a, b, c, a).
	/// </summary>
	public static Object[] AddDummies(this Object[] items) =>
		items.Skip(items.Length - 1).Concat(items).Concat(items.Take(1)).ToArray();
}
