/*
 * Query record whose value equality and hash are built from the owning KPI's dashboard id and KPI
 * id, plus the value group ids, structure filters and group-by structure id. Two separately built
 * instances with the same contents therefore compare and hash equal. The copy constructor backs
 * with-expressions and shares the original's array and list instances. ToString and PrintMembers
 * write the base members first and then this record's own members.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.SearchQueryService.Model;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public record DrillAggregationsQuery : Query
{
    /// <summary>
    /// SetsRequiredMembers lets this copy constructor satisfy any required base members. It copies
    /// references, so a copy shares ValueGroupIds and StructureFilters with the original.
    /// </summary>
    [SetsRequiredMembers]
    protected DrillAggregationsQuery(DrillAggregationsQuery original) : base(original)
    {
        ValueGroupIds = original.ValueGroupIds;
        StructureFilters = original.StructureFilters;
        GroupByStructureId = original.GroupByStructureId;
    }

    public int[] ValueGroupIds { get; init; }

    public IReadOnlyList<KpiQueryStructureFilter> StructureFilters { get; init; } =
        [];

    /// <summary>
    ///  An icCube-File-Guid-Structure from the dashboard context object.
    /// </summary>
    public int GroupByStructureId { get; init; }

    /// <inheritdoc />
    public virtual bool Equals(DrillAggregationsQuery? other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other is null)
        {
            return false;
        }

        // Kpi is read null-conditionally, so two queries without a KPI compare equal on these ids.
        // The lines below use & rather than &&, so every comparison runs even after a mismatch.
        var result = Kpi?.Dashboard.Id == other.Kpi?.Dashboard.Id
                     && Kpi?.Id == other.Kpi?.Id;
        result &= ValueGroupIds.AreSequencesEqual(other.ValueGroupIds);
        result &= StructureFilters.AreSequencesEqual(other.StructureFilters);
        result &= GroupByStructureId == other.GroupByStructureId;

        return result;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Combines exactly the members that Equals compares, using content hashes for the
        // sequences, so equal queries hash equal.
        return HashCode.Combine(
            Kpi?.Dashboard.Id,
            Kpi?.Id,
            ValueGroupIds.GetSequenceHashCode(),
            StructureFilters.GetSequenceHashCode(),
            GroupByStructureId);
    }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(nameof(DrillAggregationsQuery));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    /// <inheritdoc />
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("ValueGroupIds = ");
        // Appending the int array writes the array's ToString output, which is its type name and
        // not the ids.
        builder.Append(ValueGroupIds);
        builder.Append(", StructureFilters = ");
        builder.Append(StructureFilters);
        builder.Append(", GroupByStructureId = ");
        builder.Append(GroupByStructureId.ToString());
        return true;
    }
}
