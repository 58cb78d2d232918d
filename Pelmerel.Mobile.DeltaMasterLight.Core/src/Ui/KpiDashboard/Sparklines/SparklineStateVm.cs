/*
 * Wraps a sparkline scroll state as a bindable property, starting at index 0 scrolling right.
 */
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;

public class SparklineStateVm : MvxViewModel
{
    private SparklineScrollState _scrollState;

    public SparklineScrollState ScrollState
    {
        get => _scrollState;
        set => SetProperty(ref _scrollState, value);
    }

    public SparklineStateVm()
    {
        ScrollState = SparklineScrollState.Default;
    }
}
