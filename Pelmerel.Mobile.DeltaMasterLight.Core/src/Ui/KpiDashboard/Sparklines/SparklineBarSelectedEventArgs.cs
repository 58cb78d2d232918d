using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;

public class SparklineBarSelectedEventArgs : EventArgs
{
    public int SelectedIndex { get; }
    public TimeStructureType TimeStructureType { get; }
    public bool AnimateNumbersUpdate { get; }
    /// <summary>
    /// Stands for no time structure; no time structure of a model has this value.
    /// </summary>
    public const TimeStructureType NoTimeStructure = (TimeStructureType)(-1);
    /// <summary>
    /// Reset is signalled only by NoTimeStructure, as produced by CreateResetArgs.
    /// </summary>
    public bool IsResetting => TimeStructureType == NoTimeStructure;

    private SparklineBarSelectedEventArgs(int selectedIndex, TimeStructureType timeStructureType, bool animateNumbersUpdate)
    {
        SelectedIndex = selectedIndex;
        TimeStructureType = timeStructureType;
        AnimateNumbersUpdate = animateNumbersUpdate;
    }

    public static SparklineBarSelectedEventArgs CreateArgs(
        int selectedIndex, 
        TimeStructureType timeStructureType, 
        bool animateNumbersUpdate = false)
    {
        return new SparklineBarSelectedEventArgs(selectedIndex, timeStructureType, animateNumbersUpdate);
    }

    public static SparklineBarSelectedEventArgs CreateResetArgs()
    {
        // -1 marks no selected bar; consumers should check IsResetting before using SelectedIndex
        // as an index.
        return new SparklineBarSelectedEventArgs(-1, NoTimeStructure, false);
    }
}
