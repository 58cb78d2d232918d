/*
 * Carries the parameters of a name search within one KPI: the term, a value group, an optional
 * result limit, structure filters, an operator, a language and a period. Equality and hashing are
 * written by hand and identify the query by its KPI's dashboard id and KPI id rather than by the
 * base record's members. ToString and PrintMembers keep the record printing format, and the
 * protected copy constructor backs with-expressions.
 */
using System.Diagnostics.CodeAnalysis;
using Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries.Search;

public record ElementNameSearchQuery : Query
{
    public required string SearchTerm { get; init; }
    public required int SelectedValueGroupId { get; init; }
    public int? ResultLimit { get; init; }
    public IReadOnlyList<KpiQueryStructureFilter> StructureFilters { get; init; } = [];
    public SearchOperator SearchOperator { get; init; }
    public System.Globalization.CultureInfo? Language { get; init; }
    public string? SelectedPeriodId { get; init; }

    public override bool IsValid(out string? errorMessage)
    {
        base.IsValid(out errorMessage);

        // Null, empty or whitespace-only terms are rejected with a fixed message.
        if (string.IsNullOrWhiteSpace(SearchTerm))
        {
            errorMessage = "Invalid search term";

            return false;
        }

        return true;
    }

    public virtual bool Equals(ElementNameSearchQuery? other)
    {
        if (other == null)
        {
            return false;
        }

        // Language goes through the static object.Equals, so two null languages match;
        // StructureFilters goes through AreSequencesEqual instead of a list reference check.
        return ReferenceEquals(this, other) ||
               (Kpi.Dashboard.Id == other.Kpi.Dashboard.Id && Kpi.Id == other.Kpi.Id
                                                           && SearchTerm == other.SearchTerm
                                                           && SelectedValueGroupId
                                                           == other.SelectedValueGroupId
                                                           && ResultLimit == other.ResultLimit
                                                           && StructureFilters.AreSequencesEqual(other
                                                               .StructureFilters)
                                                           && SearchOperator == other.SearchOperator
                                                           && Equals(Language, other.Language)
                                                           && SelectedPeriodId == other.SelectedPeriodId);
    }

    /// <summary>
    /// StructureFilters is left out of the hash, so queries differing only in filters share a hash,
    /// while equal queries still hash alike.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Kpi.Dashboard.Id, Kpi.Id, SearchTerm,
        SelectedValueGroupId, ResultLimit, SearchOperator, Language, SelectedPeriodId);

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("ElementNameSearchQuery");
        builder.Append(" { ");
        // PrintMembers here always returns true, so a space always precedes the closing brace.
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');

        return builder.ToString();
    }

    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        // A comma separator is added only when the base printed at least one member.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("SearchTerm = ");
        builder.Append((object?)SearchTerm);
        builder.Append(", SelectedValueGroupId = ");
        builder.Append(SelectedValueGroupId.ToString());
        builder.Append(", ResultLimit = ");
        builder.Append(ResultLimit.ToString());
        builder.Append(", StructureFilters = ");
        // The list is printed through its own ToString, which for common list types gives the type
        // name rather than the elements.
        builder.Append((object?)StructureFilters);
        builder.Append(", SearchOperator = ");
        builder.Append(SearchOperator.ToString());
        builder.Append(", Language = ");
        builder.Append((object?)Language);
        builder.Append(", SelectedPeriodId = ");
        builder.Append((object?)SelectedPeriodId);

        return true;
    }

    /// <summary>
    /// SetsRequiredMembers lets the copy satisfy the required SearchTerm and SelectedValueGroupId
    /// without an object initializer.
    /// </summary>
    [SetsRequiredMembers]
    protected ElementNameSearchQuery(ElementNameSearchQuery original) : base(original)
    {
        SearchTerm = original.SearchTerm;
        SelectedValueGroupId = original.SelectedValueGroupId;
        ResultLimit = original.ResultLimit;
        // The copy shares the same filter list instance.
        StructureFilters = original.StructureFilters;
        SearchOperator = original.SearchOperator;
        Language = original.Language;
        SelectedPeriodId = original.SelectedPeriodId;
    }

    /// <summary>
    /// Callers must set SearchTerm and SelectedValueGroupId in the initializer because both are
    /// required.
    /// </summary>
    public ElementNameSearchQuery()
    {
    }
}
