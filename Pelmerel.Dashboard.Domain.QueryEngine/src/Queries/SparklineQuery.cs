/*
 * Equality and hashing rest only on ids and on list contents, so two queries built from different
 * model instances with the same ids are equal.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public record SparklineQuery : Query, IEquatable<SparklineQuery>
{
    public required KpiValue Value { get; init; }

    public IReadOnlyList<KpiQueryStructureFilter> StructureFilters { get; init; } = [];

    public int GroupByStructureId { get; init; }

    public IList<string>? AllowedStructureElements { get; init; }

    #region -= Equals etc. =-

    public virtual bool Equals(SparklineQuery? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // The KPI, its dashboard, the value and its value group are compared by id only, not by
        // reference.
        var result = Kpi.Dashboard.Id == other.Kpi.Dashboard.Id;

        result = result && (Kpi.Id == other.Kpi.Id);
        result = result && (Value.Id == other.Value.Id && Value.ValueGroup.Id == other.Value.ValueGroup.Id);
        // Both lists are compared through AreSequencesEqual, and GetHashCode hashes the same lists
        // with GetSequenceHashCode, so hashing follows the same fields as equality.
        result = result && (StructureFilters.AreSequencesEqual(other.StructureFilters));
        result = result && (GroupByStructureId == other.GroupByStructureId);
        result = result && (AllowedStructureElements.AreSequencesEqual(other.AllowedStructureElements));

        return result;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Kpi.Dashboard.Id,
            Kpi.Id,
            Value.Id,
            Value.ValueGroup.Id,
            StructureFilters.GetSequenceHashCode(),
            GroupByStructureId,
            AllowedStructureElements.GetSequenceHashCode());
    }

    #endregion
}
