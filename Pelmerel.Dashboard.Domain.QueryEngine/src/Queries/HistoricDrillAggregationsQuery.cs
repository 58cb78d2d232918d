/*
 * Query record for drill aggregations of a single KPI value, grouped by one structure and limited
 * by structure filters. Equality looks at the KPI's dashboard and KPI ids, the value's id and its
 * value group's id, the filters by content, and the group-by id. The hash uses the same ids but
 * only the number of filters. ToString and PrintMembers write the base members, then Value,
 * StructureFilters and GroupByStructureId.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.SearchQueryService.Model;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public record HistoricDrillAggregationsQuery : Query
{
    /// <summary>
    /// Copies references, so a with-expression shares the original's Value and filter list.
    /// </summary>
    [SetsRequiredMembers]
    protected HistoricDrillAggregationsQuery(HistoricDrillAggregationsQuery original) : base(original)
    {
        Value = original.Value;
        StructureFilters = original.StructureFilters;
        GroupByStructureId = original.GroupByStructureId;
    }

    public required KpiValue Value { get; init; }

    public IReadOnlyList<KpiQueryStructureFilter> StructureFilters { get; init; } =
        [];

    /// <summary>
    ///  An icCube-File-Guid-Structure from the dashboard context object.
    /// </summary>
    public int GroupByStructureId { get; init; }

    /// <inheritdoc />
    public virtual bool Equals(HistoricDrillAggregationsQuery? other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other is null)
        {
            return false;
        }

        // Kpi is dereferenced without a null check here and in GetHashCode. Using & means all
        // comparisons run even after a mismatch.
        var result = Kpi.Dashboard.Id == other.Kpi.Dashboard.Id;
        result &= Kpi.Id == other.Kpi.Id;
        // Value is compared only by its id and its value group's id, not by whole-object equality.
        result &= Value.Id == other.Value.Id && Value.ValueGroup.Id == other.Value.ValueGroup.Id;
        result &= StructureFilters.AreSequencesEqual(other.StructureFilters);
        result &= GroupByStructureId == other.GroupByStructureId;

        return result;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Hashing the filter count rather than the filter contents stays consistent with Equals,
        // since equal sequences have equal counts. Queries that differ only in filter contents can
        // therefore share a hash.
        return HashCode.Combine(
            Kpi.Dashboard.Id,
            Kpi.Id,
            Value.Id,
            Value.ValueGroup.Id,
            StructureFilters.Count,
            GroupByStructureId);
    }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(nameof(HistoricDrillAggregationsQuery));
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
        builder.Append("Value = ");
        builder.Append(Value);
        builder.Append(", StructureFilters = ");
        builder.Append(StructureFilters);
        builder.Append(", GroupByStructureId = ");
        builder.Append(GroupByStructureId.ToString());
        return true;
    }
}
