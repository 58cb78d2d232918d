/*
 * Turns a nullable double into display text as a two-element array: the number and its unit
 * suffix. The raw board format is parsed first for a leading custom .NET pattern and a unit. The
 * number is then formatted from its absolute value by the custom pattern, as a timespan, or by the
 * requested NumberFormat, and the sign is prepended at the end so every path shares one sign rule.
 * Compact formatting also puts a magnitude word in front of the unit, and the compact and detailed
 * paths multiply percent types by 100.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Common;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using System;
using ValueType = Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Common.ValueType;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Common;

public static class ValueFormatter
{
    private const int MaxNumberOfCharacters = 5;
    // for example when the boards is configured with a format of #.## for a value
    private static readonly string[] PossibleCustomFormats = new string[] { "#.##", "#.#", "###", "#", "%.00", "%.0" }; 

    public static string[] FormatValue(double? input,
        string rawFormat, ValueType valueType, NumberFormat targetFormat, bool withPositiveSign = true)
    {
        (string customFormat, string valueTypeUnit) = GetCustomFormatAndUnit(rawFormat, valueType);
        // A null input still carries its unit, with the localized unavailable text as the number.
        if (input == null)
            return new[] {DataStrings.Unavailable, valueTypeUnit};

        var absoluteValue = Math.Abs(input.Value);
        var outputValue = new[] { string.Empty, string.Empty };

        // A custom pattern wins over both value type and target format, and a timespan ignores
        // targetFormat.
        if(!string.IsNullOrWhiteSpace(customFormat))
        {
            outputValue[0] = FormatWithCustomFormat(absoluteValue, customFormat);
        }
        else if (valueType == ValueType.Timespan)
        {
            outputValue[0] = FormatTimeSpan(absoluteValue, rawFormat);
        }
        else
        {
            switch (targetFormat)
            {
                case NumberFormat.CompactWithWords:
                    // This path fills both slots: the number and a magnitude word, to which the
                    // unit is appended below.
                    outputValue = FormatCompactNumberWithWords(absoluteValue, valueType);
                    break;
                case NumberFormat.Detailed:
                    outputValue[0] = FormatValueDetailed(absoluteValue, valueType == ValueType.Percent || valueType == ValueType.Percentpoint);
                    break;
                case NumberFormat.WithDecimal:
                    outputValue[0] = GetValueWithDecimal(absoluteValue);
                    break;
                case NumberFormat.WithoutDecimal:
                    outputValue[0] = GetValueWithoutDecimal(absoluteValue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(targetFormat));
            }
        }

        // Formatting worked on the absolute value, so the sign is added here.
        outputValue[0] = GetSign(input.Value, outputValue[0], withPositiveSign) + outputValue[0];
        outputValue[1] += valueTypeUnit;

        return outputValue;
    }

    /// <summary>
    /// No sign for empty text; none for a negative that rounded to "0" (so -0.0004 in detailed
    /// format shows 0, not -0); "+" for zero or positive values only when requested.
    /// </summary>
    private static string GetSign(double value, string currentResult, bool withPositiveSign)
    {
        if (currentResult == string.Empty) return string.Empty;

        if (Math.Sign(value) >= 0)
        {
            if (!withPositiveSign) return string.Empty;
            else
                return "+";
        }
        else
        {
            if (currentResult == "0")
                return string.Empty;
            else
                return "-";
        }
    }

    private static string FormatWithCustomFormat(double absoluteValue, string customFormat)
    {
        // The '%' custom specifier multiplies by 100 and inserts the percent sign, which is why
        // the " %" unit is dropped for such formats; e.g. 0.1234 with "%.00" gives "%12.34".
        return absoluteValue.ToString(customFormat);
    }

    private static string[] FormatCompactNumberWithWords(double absoluteValue, ValueType valueType)
    {
        if (valueType == ValueType.Timespan)
            throw new ArgumentException("Can't format compact number with timespan valuetype");

        var value = absoluteValue;

        while (true)
        {
            // Non-absolute values are multiplied by 100 on every pass, so the retry branches below
            // seed them with a hundredth of the intended value (÷100, ×10 instead of ×1,000,
            // ×10,000 instead of ×1,000,000).
            value = valueType == ValueType.Absolute ? value : value * 100;
            // The cast truncates toward zero, so length is the digit exponent: 12,345 gives 4 and
            // 0.05 gives -1.
            var length = (int)Math.Log10(Math.Abs(value));
            var formattedResult = new[] { "", GetFormat(length) };
            formattedResult[0] = GetCompactValue(length, value, valueType);

            // Accepted once the integer part with group separators has at most three characters
            // (below 1,000), or the unit is billion or trillion, the largest.
            if (Math.Abs(double.Parse(formattedResult[0])).ToString("N0").Length <= 3
                || formattedResult[1].Contains(DataStrings.NumberFormatBillion)
                || formattedResult[1].Contains(DataStrings.NumberFormatTrillion))
            {
                return formattedResult;
            }

            // Otherwise rounding carried the number into the next unit, and the retry rebuilds the
            // value from the rounded digits and its unit; e.g. 999,600 rounds to 1000 thousand, is
            // rebuilt as 1,000,000 and returns "1.0" with the million word.
            if (double.Parse(formattedResult[0]).ToString("N0").Length > length)
            {
                value = double.Parse(formattedResult[0]);
                if (valueType != ValueType.Absolute)
                    value /= 100;
            }
            else if (formattedResult[1].Contains(DataStrings.NumberFormatThousand))
            {
                if (valueType != ValueType.Absolute)
                    value = double.Parse(formattedResult[0]) * 10;
                else
                    value = double.Parse(formattedResult[0]) * 1_000;
            }
            else
            {
                if(valueType != ValueType.Absolute)
                    value = double.Parse(formattedResult[0]) * 10_000;
                else
                    value = double.Parse(formattedResult[0]) * 1_000_000;
            }
        }
    }

    /// <summary>
    /// if the format is an custom format of the form %x.y for a percent value x.y are optional, the % symbol is also optional 
    /// </summary>  
    private static (string customFormat, string valueTypeUnit) GetCustomFormatAndUnit(string rawFormat, ValueType valueType)
    {
        (string customFormat, string valueTypeUnit) result = (string.Empty, string.Empty);

        if (rawFormat == null)
            rawFormat = string.Empty;

        //check for custom format from boards
        foreach (var possibleFormat in PossibleCustomFormats)
        {
            // Longer patterns are listed before their prefixes, so "#.##" is matched before "#";
            // the trimmed rest is the unit, e.g. "#.## EUR" gives pattern "#.##" and unit " EUR".
            if (rawFormat.StartsWith(possibleFormat))
            {
                result.customFormat = possibleFormat;
                rawFormat = rawFormat.Substring(possibleFormat.Length).Trim();
                break;
            }
        }

        switch (valueType)
        {
            case ValueType.Absolute:
                result.valueTypeUnit =  string.IsNullOrWhiteSpace(rawFormat) ? string.Empty : " " + rawFormat;
                break;
            case ValueType.Percent:
                result.valueTypeUnit = result.customFormat.Contains('%') ? string.Empty : " %";
                break;
            case ValueType.Percentpoint:
                result.valueTypeUnit = " " + DataStrings.PercentagePoint;
                break;
            case ValueType.Timespan: //Timespan under iOS always switchs to "detailed", leave out unit for this valueType
                result.valueTypeUnit = string.Empty;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(valueType));
        }

        return result;
    }

    private static string GetCompactValue(int length, double value, ValueType valueType)
    {
        // Zero shows as "0", or with one decimal for percent types.
        if (value == 0)
        {
            if (valueType != ValueType.Absolute)
                return 0.ToString("N1");

            return "0";
        }

        // Values below 1 (negative exponent) keep two decimals, e.g. 0.456 gives 0.46.
        if (length < 0)
        {
            return Math.Abs(value).ToString("N2");
        }

        string valueString;

        // Trillions, billions and millions go through RoundToCompactValue; below that, absolute
        // values show whole thousands or three significant digits, e.g. 12,345 gives 12, 12.345
        // gives 12.3 and 1.2345 gives 1.23.
        if (length >= 12)
        {
            valueString = RoundToCompactValue(value, length, 12, 14);
        }
        else if (length >= 9)
        {
            valueString = RoundToCompactValue(value, length, 9, 11);
        }
        else if (length >= 6)
        {
            valueString = RoundToCompactValue(value, length, 6, 8);
        }
        else
        {
            if (valueType == ValueType.Absolute)
            {
                valueString = length >= 3
                    ? Math
                        .Abs(Math.Round(value / Math.Pow(10, 3), 0, MidpointRounding.AwayFromZero))
                        .ToString()
                    : Math.Abs(Math.Round(value, 2 - length, MidpointRounding.AwayFromZero)).ToString();
            }
            else
            {
                // Percent types use one decimal below a thousand, so 5 shows as 5.0.
                if (length >= 3)
                {
                    valueString = Math
                        .Abs(Math.Round(value / Math.Pow(10, 3), 0, MidpointRounding.AwayFromZero))
                        .ToString("N0");
                }
                else if (length >= 1)
                {
                    valueString = Math.Abs(Math.Round(value, 2 - length, MidpointRounding.AwayFromZero))
                        .ToString("N1");
                }
                else
                {
                    valueString = Math.Abs(value).ToString("N1");
                }
            }
        }

        if (valueString.Length >= 5)
        {
            // Delta Master designs. 999,999 > d >= 99,95 gets rounded to 99,999 -> 130K, but we want 100K here!
            valueString = Math.Round(double.Parse(valueString), 0, MidpointRounding.AwayFromZero).ToString("N0");
        }

        return valueString;
    }

    /// <summary>
    /// Divides by 10^lowerBound and keeps one decimal for 1–99 units and none for 100–999:
    /// 12,345,678 gives 12.3 and 123,456,789 gives 123.
    /// </summary>
    private static string RoundToCompactValue(double value, int length, int lowerBound, int upperBound)
    {
        var maximumFractionDigits = Math.Max(0, Math.Min(1, upperBound - length));
        return Math.Abs(Math
                .Round(value / Math.Pow(10, lowerBound), maximumFractionDigits, MidpointRounding.AwayFromZero))
            .ToString($"N{maximumFractionDigits}");
    }

    /// <summary>
    /// Uses the same exponent thresholds as GetCompactValue, with a leading space; below a thousand
    /// there is no word.
    /// </summary>
    private static string GetFormat(int length)
    {
        if (length >= 12)
            return " " + DataStrings.NumberFormatTrillion;
        if (length >= 9)
            return " " + DataStrings.NumberFormatBillion;
        if (length >= 6)
            return " " + DataStrings.NumberFormatMillion;
        if (length >= 3)
            return " " + DataStrings.NumberFormatThousand;
        return "";
    }

    /// <summary>
    /// Exponents below -2 (values of roughly 0.001 and less) show as 0. Percent types are whole
    /// numbers from 1,000 up and otherwise show one decimal (42 gives 42.0); other values above 1
    /// become whole numbers with group separators (1234.6 gives 1,235), and the rest keep two
    /// decimals (0.456 gives 0.46).
    /// </summary>
    private static string FormatValueDetailed(double absoluteValue, bool isPercent)
    {
        absoluteValue = isPercent ? absoluteValue * 100 : absoluteValue;
        var length = (int)Math.Log10(absoluteValue);

        string formattedResult;

        if (length < -2)
        {
            formattedResult = "0";
        }
        else if (isPercent)
        {
            formattedResult = length >= 3 ? Math.Abs(Math.Round(absoluteValue, 0, MidpointRounding.AwayFromZero)).ToString("N0")
                                          : Math.Abs(Math.Round(absoluteValue, 3 - length, MidpointRounding.AwayFromZero)).ToString("N1");
        }
        else
        {
            formattedResult = length >= 0 && absoluteValue > 1
                            ? Math.Abs(Math.Round(absoluteValue, 0, MidpointRounding.AwayFromZero)).ToString("N0")
                            : Math.Abs(Math.Round(absoluteValue, 2, MidpointRounding.AwayFromZero)).ToString();
        }

        return formattedResult;
    }

    /// <summary>
    /// Values up to 1 keep two decimals (0.456 gives 0.46); larger ones round to whole numbers with
    /// group separators (1234.5 gives 1,235).
    /// </summary>
    private static string GetValueWithDecimal(double absoluteValue)
    {
        if ((int)Math.Log10(absoluteValue) < 0 || !(absoluteValue > 1))
        {
            return Math.Round(absoluteValue, 2, MidpointRounding.AwayFromZero).ToString();
        }
        return Math.Round(absoluteValue, MidpointRounding.AwayFromZero).ToString("N0");
    }

    private static string GetValueWithoutDecimal(double absoluteValue)
    {
        return Math.Round(absoluteValue, MidpointRounding.AwayFromZero).ToString("N0");
    }

    /// <summary>
    /// Characters from index 8 on hold a comma-separated unit code (0 days through 4 milliseconds)
    /// and an optional count of fractional digits; an unknown code gives the unavailable text.
    /// </summary>
    private static string FormatTimeSpan(double absoluteValue, string rawFormat)
    {
        if (string.IsNullOrWhiteSpace(rawFormat))
            throw new ArgumentException("Format for value of type timespan cannot be empty");

        var subString = rawFormat.Substring(8).Split(',');
        string valueStringRounded;
        int fractionalDigits = 0;

        TimeSpan asTimeSpan;

        switch (int.Parse(subString[0]))
        {
            case 0:
                asTimeSpan = TimeSpan.FromDays(absoluteValue);
                break;
            case 1:
                asTimeSpan = TimeSpan.FromHours(absoluteValue);
                break;
            case 2:
                asTimeSpan = TimeSpan.FromMinutes(absoluteValue);
                break;
            case 3:
                asTimeSpan = TimeSpan.FromSeconds(absoluteValue);
                break;
            case 4:
                asTimeSpan = TimeSpan.FromMilliseconds(absoluteValue);
                break;
            default:
                return DataStrings.Unavailable;
        }

        string daysString = "";

        // Whole days are formatted separately with the localized day word and removed, so the
        // TimeSpan text holds only hh:mm:ss and a fraction; e.g. 90,000 seconds gives "1" plus the
        // day word, then 01:00:00.
        if (asTimeSpan.Days > 0)
        {
            daysString =
                FormatValueDetailed(asTimeSpan.Days, false) + " " + DataStrings.TimeSpanFormatDay + ", ";
            asTimeSpan = asTimeSpan.Subtract(TimeSpan.FromDays(asTimeSpan.Days));
        }

        if (subString.Length > 1)
        {
            fractionalDigits = int.Parse(subString[1]);
            // Rounds to the requested digits, e.g. 3725.456 seconds with two digits gives
            // 01:02:05.4600000, trimmed below to 01:02:05.46.
            valueStringRounded = TimeSpan.FromSeconds(Math.Round(asTimeSpan.TotalSeconds, fractionalDigits)).ToString();
        }
        else
        {
            valueStringRounded = asTimeSpan.ToString();
        }

        var resultIndex = valueStringRounded.LastIndexOf('.');
        var divIndex = valueStringRounded.LastIndexOf(':');
        // Only a '.' after the last ':' is a fraction; an earlier one is a day separator that
        // rounding can bring back, e.g. 23:59:59.7 at zero digits becomes 1.00:00:00.
        resultIndex = resultIndex > divIndex ? resultIndex : 0;

        if (resultIndex > 0)
        {
            if (fractionalDigits < 7) //off topic: if fractionalDigits >= 7 strange rounding errors can occur, so we leave it unchanged like desktop
            {
                // Cuts the text after the requested digits, or drops the fraction together with
                // its dot when zero digits are requested.
                valueStringRounded = valueStringRounded.Remove(fractionalDigits > 0
                    ? resultIndex + 1 + fractionalDigits
                    : resultIndex);
            }
        }
        else if (fractionalDigits > 0)
            valueStringRounded += "." + new string('0', fractionalDigits);

        valueStringRounded = daysString + valueStringRounded;
        return valueStringRounded;
    }
}
