/*
 * Runs an action on a value and returns that same value, so that calls can be chained.
 */
namespace Pelmerel.Mobile.Commons;

using System;

public static class FunctionalExtensions
{
	public static T Apply<T>(this T o, Action<T> action)
	{
		action(o);
		return o;
	}
}
