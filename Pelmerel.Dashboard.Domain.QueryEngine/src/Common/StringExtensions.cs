using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Common;

public static class StringExtensions
{
    /// <summary>
    /// Matches "timespan" followed by one digit, a comma and one digit anywhere in the string, e.g.
    /// "timespan1,2".
    /// </summary>
    private static readonly Regex TimeSpanRegex = new("timespan[0-9]{1},[0-9]{1}");

    private static readonly Regex UnicodeRegex = new("(?:\\\\u[0-9a-fA-F]{4}|\\\\U[0-9a-fA-F]{8})");

    private const string PercentagePointFormat = "%-pt";

    public static ValueType DetermineValueType(this string format)
    {
        if (string.IsNullOrWhiteSpace(format))
        {
            return ValueType.Absolute;
        }

        // The exact "%-pt" test must run before the percent-sign test, because "%-pt" contains '%'
        // and would otherwise be classed as Percent.
        return IsPercentagePointFormat(format)
            ? ValueType.PercentagePoint
            : TimeSpanRegex.IsMatch(format)
                ? ValueType.TimeSpan
                : !IsAnyPercentageFormat(format) ? ValueType.Absolute : ValueType.Percent;
    }

    public static bool IsPercentagePointFormat(this string format)
    {
        return format == PercentagePointFormat;
    }

    public static bool IsAnyPercentageFormat(this string? format)
    {
        return format?.Contains('%') == true;
    }

    public static string UnescapeUnicodePoints(this string input)
    {
        return UnicodeRegex.Replace(input, m =>
        {
            try
            {
                // For the eight-digit \U form the prefix is stripped and the rest parsed as hex
                // into a UTF-32 code point, which can become two UTF-16 chars.
                if (m.Value.IndexOf("\\U", StringComparison.Ordinal) > -1)
                {
                    return char.ConvertFromUtf32(int.Parse(m.Value.Replace("\\U", "", StringComparison.Ordinal), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                }

                return Regex.Unescape(m.Value);
            }
            catch (Exception)
            {
                // A match that int.Parse or ConvertFromUtf32 rejects, such as a code point above
                // 0x10FFFF, is left unchanged in the output.
                return m.Value;
            }
        });
    }
}
