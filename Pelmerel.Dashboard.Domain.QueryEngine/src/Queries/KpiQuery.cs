/*
 * Query record for KPI values across value groups, grouped by one structure, filtered, sorted and
 * paged by a row range, with an optional period, language and single element. IsValid adds two
 * checks to the base validation: the sort value must exist in the KPI, and the row range must not
 * be inverted. Equals and GetHashCode cover the KPI's dashboard and KPI ids and every own member,
 * comparing the id and filter lists by content. The copy constructor copies all nine own members
 * by reference for with-expressions.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.SearchQueryService.Model;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public record KpiQuery : Query
{
    [SetsRequiredMembers]
    protected KpiQuery(KpiQuery original) : base(original)
    {
        ValueGroupIds = original.ValueGroupIds;
        StructureFilters = original.StructureFilters;
        GroupByStructureId = original.GroupByStructureId;
        SortParameter = original.SortParameter;
        SelectedPeriodId = original.SelectedPeriodId;
        Language = original.Language;
        SingleElementId = original.SingleElementId;
        LowerRowNumber = original.LowerRowNumber;
        UpperRowNumber = original.UpperRowNumber;
    }

    /// <summary>
    /// Unlike StructureFilters, this has no initializer, so it remains null unless the creator sets
    /// it.
    /// </summary>
    public IReadOnlyList<int> ValueGroupIds { get; init; }

    public IReadOnlyList<KpiQueryStructureFilter> StructureFilters { get; init; } =
        [];

    /// <summary>
    ///     An icCube-File-Guid-Structure from the dashboard context object.
    /// </summary>
    public int GroupByStructureId { get; init; }

    /// <summary>
    /// Defaults to the result of KpiQuerySortParameter.CreateForSortBySortId. Setting it to null
    /// skips the sort-value check in IsValid.
    /// </summary>
    public KpiQuerySortParameter? SortParameter { get; init; } =
        KpiQuerySortParameter.CreateForSortBySortId();

    /// <summary>
    ///     The last clicked section, etc.
    /// </summary>
    public string? SelectedPeriodId { get; init; }

    public CultureInfo? Language { get; init; }

    /// <summary>
    ///     When set, the response will contain the values for the GroupBy element.
    /// </summary>
    public string? SingleElementId { get; init; }

    /// <summary>
    ///     The offset for the result.
    /// </summary>
    public int LowerRowNumber { get; init; }

    /// <summary>
    ///     The number of rows from the offset.
    /// </summary>
    public int? UpperRowNumber { get; init; }

    /// <inheritdoc />
    public override bool IsValid(out string? errorMessage)
    {
        // Starts from the base result. Each later failing check sets isValid to false and
        // overwrites errorMessage, so when several checks fail, the message from the last one is
        // returned.
        var isValid = base.IsValid(out errorMessage);

        if (SortParameter?.ValueId is not null)
        {
            // A missing group, or a missing value within an existing group, leaves value null and
            // makes the query invalid.
            var valueGroup = Kpi.GetGroup(SortParameter.ValueId.GroupId);
            var value = valueGroup?.GetValue(SortParameter.ValueId.ValueId);
            if (value is null)
            {
                isValid = false;
                errorMessage = "Value used for sorting is not in KPI.";
            }
        }

        // This is a lifted comparison against a nullable, so a null UpperRowNumber yields false
        // and raises no error. For example, Lower 10 with Upper 5 fails, while Lower 10 with Upper
        // null passes.
        if (LowerRowNumber > UpperRowNumber)
        {
            isValid = false;
            errorMessage = "Lower row number is greater than the upper row number.";
        }

 return isValid;
    }

    /// <inheritdoc />
    public virtual bool Equals(KpiQuery? other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other is null)
        {
            return false;
        }

        var result = Kpi.Dashboard.Id == other.Kpi.Dashboard.Id;
        result &= Kpi.Id == other.Kpi.Id;
        result &= ValueGroupIds.AreSequencesEqual(other.ValueGroupIds);
        result &= StructureFilters.AreSequencesEqual(other.StructureFilters);
        result &= GroupByStructureId == other.GroupByStructureId;
        result &= SortParameter == other.SortParameter;
        result &= SelectedPeriodId == other.SelectedPeriodId;
        // Static object.Equals treats two nulls as equal and otherwise defers to CultureInfo's
        // Equals.
        result &= Equals(Language, other.Language);
        result &= Equals(SingleElementId, other.SingleElementId);
        result &= LowerRowNumber == other.LowerRowNumber;
        result &= UpperRowNumber == other.UpperRowNumber;

        return result;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Uses a HashCode instance because eleven values exceed the eight-argument limit of
        // HashCode.Combine. It adds the same members Equals compares, with content hashes for the
        // two lists.
        var hashCode = new HashCode();
        hashCode.Add(Kpi.Dashboard.Id);
        hashCode.Add(Kpi.Id);
        hashCode.Add(ValueGroupIds.GetSequenceHashCode());
        hashCode.Add(StructureFilters.GetSequenceHashCode());
        hashCode.Add(GroupByStructureId);
        hashCode.Add(SortParameter);
        hashCode.Add(SelectedPeriodId);
        hashCode.Add(Language);
        hashCode.Add(SingleElementId);
        hashCode.Add(LowerRowNumber);
        hashCode.Add(UpperRowNumber);
        return hashCode.ToHashCode();
    }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(nameof(KpiQuery));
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
        builder.Append(ValueGroupIds);
        builder.Append(", StructureFilters = ");
        builder.Append(StructureFilters);
        builder.Append(", GroupByStructureId = ");
        builder.Append(GroupByStructureId.ToString());
        builder.Append(", SortParameter = ");
        builder.Append(SortParameter);
        builder.Append(", SelectedPeriodId = ");
        builder.Append(SelectedPeriodId);
        builder.Append(", Language = ");
        builder.Append(Language);
        builder.Append(", SingleElementId = ");
        builder.Append(SingleElementId);
        builder.Append(", LowerRowNumber = ");
        builder.Append(LowerRowNumber.ToString());
        builder.Append(", UpperRowNumber = ");
        // A null UpperRowNumber prints as an empty string.
        builder.Append(UpperRowNumber.ToString());
        return true;
    }
}
