/*
 * Supplies sparkline sizes for KPI value view models and leaves the per-device sizes to
 * subclasses. Each result is cached by the value's runtime type, so each subclass size method runs
 * at most once per type for an instance.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.Commons.Core.Device;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;

public abstract class SparklineDimensionsBase : ISparklineDimensions
{
    private readonly IDictionary<Type, Size> _calculatedDimensions;
    protected readonly DeviceIdiom _deviceIdiom;

    public virtual int SpaceBetweenBars => 2;

    public virtual int MaximumBarWidth
    {
        get => 20;
    }

    protected SparklineDimensionsBase(DeviceInfo deviceInfo)
    {
        _calculatedDimensions = new Dictionary<Type, Size>();
        _deviceIdiom = deviceInfo.Idiom;
    }

    protected abstract Size GetSizeForValueGroupSparkline();
    protected abstract Size GetSizeForElementSparkline();

    public Size GetAvailableSize(KpiValueBaseVm parentValue)
    {
        if (_calculatedDimensions.ContainsKey(parentValue.GetType()))
        {
            return _calculatedDimensions[parentValue.GetType()];
        }

        // A value that is neither a KpiValueVm nor a DrilledKpiValueVm gets Size.Empty, and that
        // empty size is cached for its type too.
        var size = Size.Empty;

        if (parentValue is KpiValueVm)
        {
            size = GetSizeForValueGroupSparkline();
        }
        else if (parentValue is DrilledKpiValueVm)
        {
            size = GetSizeForElementSparkline();
        }

        _calculatedDimensions.Add(parentValue.GetType(), size);

        return size;
    }
}
