/*
 * Adds or strips square brackets; TrimBrackets removes every leading and trailing bracket, e.g.
 * "[[a]]" gives "a".
 */
using System;
namespace Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;

public static class StringExtensions
{
    public static string TrimBrackets(this string input)
    {
        return input.Trim('[', ']');
    }

    public static string SurroundWithBrackets(this string input)
    {
        return $"[{input}]";
    }
}
