/*
 * Maps a value's share of a maximum magnitude to an integer font size; null values get the
 * smallest size.
 */
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Common;

public static class FontScaling
{
    private const float EffectiveMinimumSize = 13;
    private const float EffectiveMaximumSize = 31;
    private const int StepSize = 1;
    private const int Intervals = 18; // 31 - 13, size of the intervals

    public static int FontSize(double? value, double maximum)
    {
        if (value == null) return (int)EffectiveMinimumSize;

        return FontSize(value.Value, maximum);
    }

    public static int FontSize(double value, double maximum)
    {
        value = Math.Abs(value/Math.Abs(maximum));
        var intervalIndex = (int)Math.Round(Math.Abs(value) * Intervals);
        // Rounds share×18 and caps the step at 17, so sizes run 13 to 30; e.g. value 5 of maximum
        // 10 gives step 9, size 22.
        return (int)(EffectiveMinimumSize + Math.Max(0, Math.Min(intervalIndex, Intervals - 1)));
    }
}
