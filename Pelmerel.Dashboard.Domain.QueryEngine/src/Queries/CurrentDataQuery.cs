/*
 * Describes a request for current KPI data and gives it value equality: Equals and GetHashCode
 * identify the KPI by its dashboard id and KPI id rather than by the Kpi object, and compare the
 * value-group ids, structure filters, grouping structure and allowed element names item by item.
 * Two separately built queries with the same contents are therefore equal and hash alike.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public record CurrentDataQuery : Query
{
    public int[]? ValueGroupIds { get; init; }

    public IReadOnlyList<KpiQueryStructureFilter> StructureFilters { get; init; }
        = Array.Empty<KpiQueryStructureFilter>();

    public int GroupByStructureId { get; init; }

    public IList<string>? AllowedStructureElements { get; init; }

    public virtual bool Equals(CurrentDataQuery? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        var areParametersEqual = Kpi.Dashboard.Id == other.Kpi.Dashboard.Id;
        areParametersEqual &= Kpi.Id == other.Kpi.Id;
        areParametersEqual &= ValueGroupIds.AreSequencesEqual(other.ValueGroupIds);
        areParametersEqual &= StructureFilters.AreSequencesEqual(other.StructureFilters);
        areParametersEqual &= GroupByStructureId == other.GroupByStructureId;
        areParametersEqual &= AllowedStructureElements.AreSequencesEqual(other.AllowedStructureElements);

        return areParametersEqual;
    }

    /// <summary>
    /// Null ValueGroupIds or AllowedStructureElements add a null to the combination through the
    /// null-conditional calls.
    /// </summary>
    public override int GetHashCode()
        => HashCode.Combine(
            Kpi.Dashboard.Id,
            Kpi.Id,
            ValueGroupIds?.GetSequenceHashCode(),
            StructureFilters.GetSequenceHashCode(),
            GroupByStructureId,
            AllowedStructureElements?.GetSequenceHashCode());
}
