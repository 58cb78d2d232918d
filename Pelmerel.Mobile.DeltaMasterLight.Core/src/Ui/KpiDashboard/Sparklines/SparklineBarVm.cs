/*
 * Holds the display state of one sparkline bar: its scaled value, color, height, growth direction,
 * width and opacity, each raised to bound views through property-change notifications. The bar is
 * built from a historic KPI value. It reads average, available height, thresholds, color
 * interpretation and activation state from its parent sparkline. The owner drives direction,
 * opacity, scaling exclusion and external maximum through the public update methods and setters.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using MvvmCross.ViewModels;
using System;
using System.Drawing;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;

public class SparklineBarVm : MvxViewModel
{
    /// <summary>
    /// Raw dynamic color value from the DTO; see IsDynamicColorActive for when it switches
    /// coloring.
    /// </summary>
    private double _dynamicColorValue;
    private int _height = 1;
    private readonly double _scaleFactor;
    private readonly bool _invertSign;
    private readonly SparklineVm _parent;
    private Color _color;
    private double? _value;
    private float _baseLineHeight;
    private bool _barGrowsUpwards;
    private int _barWidth;
    private float _barAlpha;
    private double? _externalAbsoluteMaxValue;
    private int _averageHeight;
    private bool _showAverageStep;
    private double _heightAnimationDuration;

    public Color Color
    {
        get => _color;
        set
        {
            _color = value;
            RaisePropertyChanged(() => Color);
        }
    }
    public int Height
    {
        get => _height;
        set
        {
            _height = value;
            RaisePropertyChanged(() => Height);
        }
    }
    public double? Value
    {
        get
        {
            // The stored raw value is divided by the scale factor and negated when the sign is
            // inverted. For example, raw 250 with scale 100 and inversion reads as -2.5. A null
            // raw value stays null.
            var factor = _invertSign ? (-1 / _scaleFactor) : (1 / _scaleFactor);
            return _value * factor;
        }
        private set => SetProperty(ref _value, value);
    }

    public float BaseLineHeight
    {
        get => _baseLineHeight;
        set => SetProperty(ref _baseLineHeight, value);
    }
    public bool BarGrowsUpwards
    {
        get => _barGrowsUpwards;
        set
        {
            _barGrowsUpwards = value;
            RaisePropertyChanged(() => BarGrowsUpwards);
            RaisePropertyChanged(() => BarGrowsDownwards);
        }
    }
    public bool BarGrowsDownwards => !_barGrowsUpwards;

    public int BarWidth
    {
        get => _barWidth;
        set => SetProperty(ref _barWidth, value);
    }
    public float BarAlpha
    {
        get => _barAlpha;
        set => SetProperty(ref _barAlpha, value);
    }

    public double? ExternalAbsoluteMaxValue
    {
        get => _externalAbsoluteMaxValue;
        set
        {
            _externalAbsoluteMaxValue = value;
            // Recoloring here always treats the bar as not excluded from scaling, so a bar set to
            // mid grey by UpdateColor(true) gets its KPI color back.
            UpdateColor(false);
        }
    }
    public int AverageHeight
    {
        get => _averageHeight;
        set => SetProperty(ref _averageHeight, value);
    }
    public bool ShowAverageStep
    {
        get => _showAverageStep;
        set => SetProperty(ref _showAverageStep, value);
    }
    public double HeightAnimationDuration
    {
        get => _heightAnimationDuration;
        set => SetProperty(ref _heightAnimationDuration, value);
    }

    /// <summary>
    /// Dynamic coloring is active whenever the DTO's dynamic value is anything other than -2.
    /// </summary>
    private bool IsDynamicColorActive => Math.Abs(_dynamicColorValue - -2d) >= double.Epsilon; 

    public double AverageValue => _parent.AverageValue;
    public int AvailableHeight => _parent.AvailableHeight;
    /// <summary>
    /// With dynamic coloring, the average marker takes the bar's own color instead of the parent's.
    /// </summary>
    public Color AverageValueColor => IsDynamicColorActive ? Color : _parent.AverageValueColor;

    public bool AnimateBaseLine { get; internal set; }
    public bool IsFilterChange { get; internal set; }

    public SparklineActivationState CurrentState => _parent.CurrentState;

    public SparklineBarVm(HistoricKpiValueDto historicKpiValue, SparklineVm parent, double scaleFactor, bool invertSign)
    {
        // The parent is checked before UpdateValue because computing the color reads the parent's
        // thresholds and maximum.
        _parent = parent ?? throw new ArgumentNullException(nameof(parent));
        _scaleFactor = scaleFactor;
        _invertSign = invertSign;
        UpdateValue(historicKpiValue);
    }

    public void UpdateValue(HistoricKpiValueDto historicKpiValue)
    {
        // The dynamic value and Value are set before Color, since GetKpiColor reads both.
        _dynamicColorValue = historicKpiValue.DynamicColorValue;
        BarAlpha = 1;
        Value = historicKpiValue.Value;
        Color = GetKpiColor();
    }

    public void UpdateValuesSigns(ValuesSigns valuesSigns)
    {
        // Only the sign of the scaled value decides the direction: null or zero grow upwards,
        // positive values grow up and negative values grow down.
        if (!Value.HasValue || Value.Value == 0)
        {
            BarGrowsUpwards = true;
        }
        else
        {
            BarGrowsUpwards = Value.Value > 0;
        }
    }

    private System.Drawing.Color GetKpiColor()
    {
        if (IsDynamicColorActive)
        {
            return Core.Common.BusinessColor.DetermineBusinessColorForDynamicValue(_dynamicColorValue);
        }

        // A value of zero is passed as null. The external maximum, when set, replaces the parent's
        // internal maximum. The scaled Value is passed together with the scale factor.
        return Core.Common.BusinessColor.DetermineBusinessColor(
            _parent.BiColorThresholds,
            Value != 0 ? Value : null,
            0,
            ExternalAbsoluteMaxValue ?? _parent.InternalAbsoluteMaxValue,
            out _,
            _parent.ColorInterpretation,
            _scaleFactor
        );
    }

    public void UpdateColor(bool isExcludedFromScaling)
    {
        Color = isExcludedFromScaling ? Ui.MidGreyColor : GetKpiColor();
    }

    public void UpdateOpacity(bool isSelected)
    {
        BarAlpha = isSelected ? 1f : 0.5f;
    }
}
