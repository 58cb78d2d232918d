/*
 * Checks the text ValueFormatter.FormatValue gives for compact numbers with K and M, currency and
 * percent suffixes, percentage points, whole numbers, time spans and a missing value. The current
 * culture is switched to the invariant one for the test and restored afterwards, so separators are
 * always "." and ",".
 */
using System.Globalization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using ValueType = Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Common.ValueType;

namespace Core.Tests;

public class ValueFormatterTests
{
    [Fact]
    public void Numbers_are_written_compact_with_units_percent_points_time_spans_and_unavailable()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            // FormatValue returns parts, which Concat joins into one string. By default the number
            // is compact with words and carries a sign.
            string Format(double? value, string? format, ValueType type, NumberFormat target = NumberFormat.CompactWithWords, bool withSign = true) =>
                string.Concat(ValueFormatter.FormatValue(value, format, type, target, withSign));

            // 12,345 gives "12 K" with no decimal, while 12,345,678 gives "12.3 M" with one.
            Assert.Equal("+12 K", Format(12_345, null, ValueType.Absolute));
            Assert.Equal("+12.3 M", Format(12_345_678, null, ValueType.Absolute));
            // 999,999 rounds up to a thousand thousands and so moves on to the next unit.
            Assert.Equal("+1.0 M", Format(999_999, null, ValueType.Absolute));
            // -2,500 is -2.5 K, which is shown rounded to "-3 K".
            Assert.Equal("-3 K €", Format(-2_500, "€", ValueType.Absolute));
            // A percent value is a fraction: 0.1234 times 100 gives 12.3.
            Assert.Equal("+12.3 %", Format(0.1234, "%", ValueType.Percent));
            Assert.Equal("+5.2 pp", Format(0.052, "%-pt", ValueType.Percentpoint));
            Assert.Equal("1,235", Format(1_234.5, null, ValueType.Absolute, NumberFormat.WithoutDecimal, false));
            // 3,725 seconds is 1 h 2 min 5 s. 90,061 seconds is one day (86,400) plus 3,661
            // seconds, which is 01:01:01.
            Assert.Equal("01:02:05", Format(3_725, "timespan3,0", ValueType.Timespan, withSign: false));
            Assert.Equal("1 d, 01:01:01", Format(90_061, "timespan3,0", ValueType.Timespan, withSign: false));
            Assert.Equal(DataStrings.Unavailable + " %", Format(null, "%", ValueType.Percent));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
