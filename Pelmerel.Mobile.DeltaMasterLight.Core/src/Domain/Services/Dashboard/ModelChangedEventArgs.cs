/*
 * Event data for ModelChanged, holding the dashboard and KPI changes. A null change list throws at
 * construction.
 */
using Ardalis.GuardClauses;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard;

public class ModelChangedEventArgs : EventArgs
{
    public ModelChangedEventArgs(IEnumerable<ModelChange> changes)
    {
        Changes = Guard.Against.Null(changes, nameof(changes));
    }

    public IEnumerable<ModelChange> Changes { get; }
}
