/*
 * Maps KPI values to display colors: a blue palette for favorable values and a red one for
 * unfavorable values, each shaded between a light and a dark endpoint. The threshold-aware
 * overloads first move the value and its min/max range so they are measured from a single
 * threshold or a bi-color band, then hand off to the plain overload. The plain overload turns the
 * value into a 0–1 position, optionally steps or rounds it, picks the palette from sign and
 * interpretation, and returns a readable black or white text color. A separate helper sorts a
 * value into color classes by thirds of a data range.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Common;
public static class BusinessColor
{
    /// <summary>
    /// Light and dark endpoints of the blue palette; GetPositiveColor interpolates between them, so
    /// changing either shifts every favorable color.
    /// </summary>
    public static Color PositiveMinColor = Color.FromArgb(217, 224, 234); //D9E0EA
    public static Color PositiveMaxColor = Color.FromArgb(0, 45, 113);    //002D71
    /// <summary>
    /// Same pair for the red palette used by GetNegativeColor.
    /// </summary>
    public static Color NegativeMinColor = Color.FromArgb(244, 212, 216); //F4D4D8
    public static Color NegativeMaxColor = Color.FromArgb(189, 0, 25);    //BD0019

    // This is the dynamic color of an object that is not in focus (null). 
    // It is a legacy from Delta Master.
    public const double DynamicColorNotActive = -2;

    // SPEC 7593: New method for determining colors based on expert indicator score and how it is represented in dynamic nodes
    public static int DetermineColorClass(IEnumerable<double> values, double valueToEvaluate, bool isZeroBaseValue = true)
    {
        // Classes run from -3 to 3; positives are split by thirds of the span from a base (0, or
        // the data minimum when not zero-based and that minimum is positive) up to the maximum,
        // e.g. values {0,3,6,9} zero-based give 1 below 3, 2 below 6 and 3 otherwise. Fewer than
        // two values, or a zero value, give 0.
        var valArray = values as double[] ?? values.ToArray();
        if (valArray.Length <= 1)
            return 0;

        if (valueToEvaluate > 0)
        {
            var k = valArray.Max();
            var i = (isZeroBaseValue ? 0 : (valArray.Min() > 0 ? valArray.Min() : 0));
            var differenceToTypical = (k - i) / 3;

            if (valueToEvaluate < differenceToTypical + i)
                return 1; // ColorPositive
            if (valueToEvaluate < differenceToTypical * 2 + i)
                return 2; // ColorPositiveReduced
            return 3; // AbovePositiveReduced
        }
        if (valueToEvaluate < 0)
        {
            // Mirror for negatives: the span runs from k (0, or a non-positive maximum) down to
            // the minimum and the third is negative, e.g. {-9,-3} zero-based gives a third of -3,
            // so -2 gives -1, -5 gives -2 and -7 gives -3.
            var k = (isZeroBaseValue ? 0 : (valArray.Max() > 0 ? 0 : valArray.Max()));
            var i = valArray.Min();
            var differenceToTypical = (i + Math.Abs(k)) / 3;

            if (valueToEvaluate > differenceToTypical + k)
                return -1; // ColorNegative
            if (valueToEvaluate > differenceToTypical * 2 + k)
                return -2; // ColorNegativeReduced
            return -3; //BelowNegativeReduced
        }
        return 0;
    }

    public static Color DetermineBusinessColor(BiColorThresholdsDto biColorThresholds, double? val, double min,
        double max, out Color textColor, ColorInterpretation colorInterpretation, double scale, int reduced = 0,
        int gradual = 0, bool forFont = true)
    {
        if (val == null) return GetNullValueColor(out textColor);
        return DetermineBusinessColor(biColorThresholds, val.Value, min, max, out textColor, colorInterpretation, scale, reduced, gradual, forFont);
    }

    /// <summary>
    /// With no thresholds this is the plain overload; otherwise val, min and max are shifted into a
    /// frame where the sign marks favorable or unfavorable before the plain overload colors them.
    /// </summary>
    public static Color DetermineBusinessColor(BiColorThresholdsDto biColorThresholds, double val, double min,
        double max, out Color textColor, ColorInterpretation colorInterpretation, double scale, int reduced = 0,
        int gradual = 0, bool forFont = true)
    {
        if (biColorThresholds == null)
            return DetermineBusinessColor(val, min, max, out textColor, colorInterpretation, reduced, gradual, forFont);

        var bwChange = colorInterpretation == ColorInterpretation.Negative ? -1 : 1;

        // The band applies only under positive interpretation; under negative interpretation the
        // single Threshold path below is used. Bounds are divided by scale, and a negative scale
        // swaps them so low stays below high.
        if (biColorThresholds.IsBiColorRangeActive && bwChange == 1)
        {
            var low = biColorThresholds.RangeLow * (bwChange / scale);
            var high = biColorThresholds.RangeHigh * (bwChange / scale);
            if (Math.Sign(scale) == -1)
                (low, high) = (high, low);

            // Inside the band the result is non-negative and peaks at the midpoint; outside it is
            // negative, with one shared min for both sides. E.g. low 10, high 30: 15 and 25 both
            // map to 5 on 0..10, while 35 maps to -5.
            if (val < low)
            {
                val -= low;
                min = -Math.Max(low - min, max - high);
                max = 0;
            }
            else if (val <= (low + high) / 2)
            {
                val -= low;
                min = 0;
                max = (low + high) / 2 - low;
            }
            else if (val <= high)
            {
                val = high - val;
                min = 0;
                max = (low + high) / 2 - low;
            }
            else
            {
                val = high - val;
                min = -Math.Max(low - min, max - high);
                max = 0;
            }
        }
        else
        {
            // A zero threshold leaves values unchanged; otherwise everything is measured from the
            // threshold, and a negative scale mirrors value and range so min stays below max.
            if (biColorThresholds.Threshold != 0)
            {
                var threshold = biColorThresholds.Threshold / scale;
                val -= threshold;
                min -= threshold;
                max -= threshold;

                if (Math.Sign(scale) == -1)
                {
                    val = -val;
                    (min, max) = (-max, -min);
                }
            }
        }

        return DetermineBusinessColor(val, min, max, out textColor, colorInterpretation, reduced, gradual, forFont);
    }

    #region Old

    public static Color DetermineBusinessColor(
        double? val, double min, double max, 
        out Color textcolor, ColorInterpretation colorInterpretation, int reduced = 0, int gradual = 0, bool forFont = true)
    {
        if (val == null) 
            return GetNullValueColor(out textcolor);
        return DetermineBusinessColor(val.Value, min, max, out textcolor, colorInterpretation, reduced, gradual, forFont);
    }

    // See also the extension method in DeltaGrid.Extensions.cs 
    public static Color DetermineBusinessColor(
        double val, double min, double max, 
        out Color textcolor, ColorInterpretation colorInterpretation, int reduced = 0, int gradual = 0, bool forFont = true)
    {
        // position is the value's strength on a 0–1 scale; a degenerate range with max equal to
        // min gives 0.
        double position;
        var bwChange = colorInterpretation == ColorInterpretation.Negative ? -1 : 1;

        if (Math.Abs(max - min) < double.Epsilon)
            position = 0;
        else
        {
            // All-positive ranges are measured from min; all-negative ranges are flipped so the
            // value nearest zero gets 0 and min gets 1.
            if (min > 0)
            {
                position = (val - min) / (max - min);
            }
            else if (max < 0)
            {
                position = 1f - ((val - min) / (max - min));
            }
            else
            {
                // Ranges spanning zero use the larger of |min| and |max| for both signs, so equal
                // magnitudes get equal intensity, e.g. min -50, max 100: -50 gives 0.5 and 100
                // gives 1.
                if (val < 0)
                {
                    position = val / Math.Min(min, -max);
                }
                else
                {
                    position = val / Math.Max(-min, max);
                }

            }
        }

        var anzahl = gradual;
        // gradual snaps position onto steps, e.g. a one-sided range with gradual 5 turns 0.6 into
        // floor(3)/4 = 0.75. For ranges spanning zero the step count is divided by f, 1 plus the
        // ratio of the smaller to the larger side: min -100, max 100, gradual 5 gives f 2, two
        // steps, and 0.6 becomes 1/2 = 0.5.
        if (anzahl > 0 && position != 0)
        {
            if (min <= 0 && max >= 0)
            {
                var f = 1f + ((-min < max) ? (-min / max) : (max / -min));
                var anzahlIntervalle = Math.Floor((anzahl * 1 / f));

                position = Math.Floor(position / (1f / anzahlIntervalle));
                anzahlIntervalle = Math.Floor(1 / f * (anzahl - 1));
                position = anzahlIntervalle != 0 ? (position / anzahlIntervalle) : 0;
            }
            else
            {
                position = Math.Floor(position / (1f / anzahl));
                position = (position / (anzahl - 1f));
            }
        }

        // reduced rounds to multiples of 1/reduced (0.6 with 4 gives 0.5); forFont then lifts the
        // floor to 0.4 so weak values stay visible, and the clamp keeps the result in 0..1.
        if (reduced != 0)
            position = Math.Round((position * reduced)) / reduced;
        if (forFont)
            position = .40 + (1 - .40) * position;
        if (position < 0)
            position = 0;
        else if (position > 1)
            position = 1;

        Color cPositive;
        Color cNegative;

        var textBlack = Color.FromArgb(0, 0, 0);
        var textWhite = Color.FromArgb(255, 255, 255);

        // The palette follows the sign times the interpretation, so under negative interpretation
        // positive values turn red; zero counts as favorable only under positive interpretation.
        // White text starts at a lower position on blue (0.4) than on red (0.7).
        if ((val * bwChange > 0) || ((val == 0) && (bwChange > 0)))
        {
            cPositive = GetPositiveColor(position);
            textcolor = position > 0.40 ? textWhite : textBlack;
        }
        else
        {
            cNegative = GetNegativeColor(position);
            textcolor = position > 0.7 ? textWhite : textBlack;

            return cNegative;
        }

        return cPositive;
    }

    /// <summary>
    /// Null values get mid-light grey with black text.
    /// </summary>
    private static Color GetNullValueColor(out Color textColor)
    {
        textColor = Color.FromArgb(0, 0, 0);
        return Ui.Ui.MidLightGreyColor;
    }

    /// <summary>
    /// Takes a signed strength in -1..1: the sign picks the palette and the magnitude the shade,
    /// zero gives mid grey; anything outside, including DynamicColorNotActive (-2), throws.
    /// </summary>
    public static Color DetermineBusinessColorForDynamicValue(double dynamicValue)
    {
        if (dynamicValue < -1 || dynamicValue > 1)
            throw new ArgumentOutOfRangeException("dynamicValue", "Dynamic color values must be between -1 and 1");

        var sign = Math.Sign(dynamicValue);
        var absValue = Math.Abs(dynamicValue);

        switch (sign)
        {
            case 1:
                return GetPositiveColor(absValue);

            case -1:
                return GetNegativeColor(absValue);

            default:
                return Ui.Ui.MidGreyColor;
        }
    }

    /// <summary>
    /// Interpolates each channel linearly from PositiveMinColor at 0 to PositiveMaxColor at 1 and
    /// truncates, e.g. 0.5 gives (108, 134, 173).
    /// </summary>
    private static Color GetPositiveColor(double ratio)
    {
        var r = PositiveMinColor.R - (ratio * (PositiveMinColor.R - PositiveMaxColor.R));
        var g = PositiveMinColor.G - (ratio * (PositiveMinColor.G - PositiveMaxColor.G));
        var b = PositiveMinColor.B - (ratio * (PositiveMinColor.B - PositiveMaxColor.B));

        return Color.FromArgb((int)r, (int)g, (int)b);
    }

    /// <summary>
    /// Same interpolation over the red endpoints.
    /// </summary>
    private static Color GetNegativeColor(double ratio)
    {
        var r = NegativeMinColor.R - (ratio * (NegativeMinColor.R - NegativeMaxColor.R));
        var g = NegativeMinColor.G - (ratio * (NegativeMinColor.G - NegativeMaxColor.G));
        var b = NegativeMinColor.B - (ratio * (NegativeMinColor.B - NegativeMaxColor.B));

        return Color.FromArgb((int)r, (int)g, (int)b);
    }

    #endregion
}
