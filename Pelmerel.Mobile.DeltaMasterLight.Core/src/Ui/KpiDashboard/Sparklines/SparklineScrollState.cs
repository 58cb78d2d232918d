/*
 * Immutable value describing a sparkline's scroll position as an index plus a direction. It has
 * value equality, so two states with the same index and direction compare equal.
 */
using Ardalis.GuardClauses;
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;

public class SparklineScrollState
{
    public int Index { get; }
    public bool IsRight => _isRight;
    public bool IsLeft => !_isRight;
    private readonly bool _isRight;

    private SparklineScrollState(int index, bool isRight)
    {
        Index = index;
        _isRight = isRight;
    }

    public static SparklineScrollState ScrollRight(int index)
    {
        // Negative indexes are rejected here by the guard, which throws.
        Guard.Against.Negative(index);
        
        return new SparklineScrollState(index, true);
    }

    public static SparklineScrollState ScrollLeft(int index)
    {
        Guard.Against.Negative(index);
        
        return new SparklineScrollState(index, false);
    }

    /// <summary>
    /// Index 0 scrolling right; this one instance is shared by every caller.
    /// </summary>
    public static readonly SparklineScrollState Default = ScrollRight(0);

    public override bool Equals(object obj)
    {
        if (obj is not SparklineScrollState state)
        {
            return false;
        }

        return Index == state.Index && _isRight == state._isRight;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Index, _isRight);
    }
}
