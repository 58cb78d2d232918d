using System.Diagnostics.CodeAnalysis;
using System.Text;
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;
using Pelmerel.Dashboard.Domain.QueryEngine.SearchQueryService.Model;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

/// <summary>
///     The query object used to retrieve values groups to determine their color.
/// </summary>
public record DynamicColorQuery : Query
{
    /// <summary>
    /// Lets with expressions copy without required-member checks. GroupAndValueIds,
    /// StructureFilters and AllowedStructureElements are shared with the original, not cloned.
    /// </summary>
    [SetsRequiredMembers]
    protected DynamicColorQuery(DynamicColorQuery original) : base(original)
    {
        GroupAndValueIds = original.GroupAndValueIds;
        StructureFilters = original.StructureFilters;
        GroupByStructureId = original.GroupByStructureId;
        AllowedStructureElements = original.AllowedStructureElements;
        RequestHistoricData = original.RequestHistoricData;
    }

    /// <summary>
    ///     An array of group ids and value ids.
    /// </summary>
    public KpiQueryValueId[] GroupAndValueIds { get; init; } = [];

    /// <summary>
    ///     The structure filters to limit the view with.
    /// </summary>
    public IReadOnlyList<KpiQueryStructureFilter> StructureFilters { get; init; } = [];

    /// <summary>
    ///     The structure file GUID of the structure to group by.
    /// </summary>
    public int GroupByStructureId { get; init; }

    /// <summary>
    ///     If not null, this list indicates which structure element IDs are allowed to
    ///     appear in the result. These element IDs are the names of the elements in the
    ///     icCube multidimensional database.
    /// </summary>
    /// <example>[ "202501", "202502", "202503" ]</example>
    public IList<string>? AllowedStructureElements { get; init; }

    /// <summary>
    ///     Enable to also request historic data in the result. That means that
    ///     <see cref="GroupAndValueIds" /> may contain the same group/value id pairs
    ///     multiple times. Historic values are requested for values that already have
    ///     been requested, if the underlying ValueGroup has activated
    ///     MaintainPeriodification.
    /// </summary>
    public bool RequestHistoricData { get; init; } = false;

    /// <inheritdoc />
    public virtual bool Equals(DynamicColorQuery? other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other is null)
        {
            return false;
        }

        // Kpi must be non-null on both queries, because it is dereferenced without a null check.
        // Unlike the &= style used elsewhere, && stops at the first mismatch, so the later
        // sequence comparisons are skipped.
        var result = Kpi.Dashboard.Id == other.Kpi.Dashboard.Id;
        result = result && Kpi.Id == other.Kpi.Id;
        result = result && StructureFilters.AreSequencesEqual(other.StructureFilters);
        result = result && GroupByStructureId == other.GroupByStructureId;
        result = result && AllowedStructureElements.AreSequencesEqual(other.AllowedStructureElements);
        result = result && GroupAndValueIds.AreSequencesEqual(other.GroupAndValueIds);
        result = result && RequestHistoricData == other.RequestHistoricData;

        return result;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Hashes exactly the members that Equals compares. It uses the ids rather than the Kpi
        // instance, and sequence hashes for the collections, so queries that are equal also hash
        // alike. Seven values stay within the eight-argument limit of HashCode.Combine.
        return HashCode.Combine(
            Kpi.Dashboard.Id,
            Kpi.Id,
            StructureFilters.GetSequenceHashCode(),
            GroupByStructureId,
            AllowedStructureElements.GetSequenceHashCode(),
            GroupAndValueIds.GetSequenceHashCode(),
            RequestHistoricData);
    }

    /// <summary>
    /// Produces "DynamicColorQuery { base members, own members }". PrintMembers always returns
    /// true, so a space always comes before the closing brace.
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(nameof(DynamicColorQuery));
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
        builder.Append("GroupAndValueIds = ");
        builder.Append(GroupAndValueIds);
        builder.Append(", StructureFilters = ");
        builder.Append(StructureFilters);
        builder.Append(", GroupByStructureId = ");
        builder.Append(GroupByStructureId.ToString());
        builder.Append(", AllowedStructureElements = ");
        builder.Append(AllowedStructureElements);
        builder.Append(", RequestHistoricData = ");
        builder.Append(RequestHistoricData.ToString());
        return true;
    }
}
