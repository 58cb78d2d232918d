/*
 * Carries a request for name suggestions: the term, an optional language, the structures to look
 * in and an optional limit. Unlike the search query, equality includes base Query equality and
 * compares Structures with the default comparer, which for a list means reference equality, so two
 * queries holding distinct lists with equal content are unequal. Hashing folds in the same members
 * in the same order.
 */
using System.Diagnostics.CodeAnalysis;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries.Search;

public record ElementNameSuggestionsQuery : Query
{
    public required string SearchTerm { get; init; }
    public System.Globalization.CultureInfo? Language { get; init; }
    public IReadOnlyList<Model.Structure> Structures { get; init; } = [];
    public int? Limit { get; init; }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("ElementNameSuggestionsQuery");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');

        return builder.ToString();
    }

    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("SearchTerm = ");
        builder.Append((object?)SearchTerm);
        builder.Append(", Language = ");
        builder.Append((object?)Language);
        builder.Append(", Structures = ");
        builder.Append((object?)Structures);
        builder.Append(", Limit = ");
        builder.Append(Limit.ToString());

        return true;
    }

    public override int GetHashCode()
    {
        // Each step multiplies by -1521134295 and adds the next member's hash, wrapping on
        // overflow in an unchecked context; a null Language or Limit contributes 0 from the
        // default comparer.
        return (((base.GetHashCode() * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.SearchTerm)) *
                 -1521134295 + EqualityComparer<System.Globalization.CultureInfo>.Default.GetHashCode(Language!)) *
                -1521134295 +
                EqualityComparer<IReadOnlyList<Model.Structure>>.Default.GetHashCode(Structures)) * -1521134295 +
               EqualityComparer<int?>.Default.GetHashCode(Limit);
    }

    public virtual bool Equals(ElementNameSuggestionsQuery? other)
    {
        // Casting to object makes the first test a reference check, so an instance is equal to
        // itself before any member is compared.
        return (object)this == other || (base.Equals((Query?)other)
                                 && EqualityComparer<string>.Default.Equals(this.SearchTerm, other!.SearchTerm)
                                 && EqualityComparer<System.Globalization.CultureInfo>.Default.Equals(Language, other.Language)
                                 && EqualityComparer<IReadOnlyList<Model.Structure>>.Default
                                     .Equals(Structures, other.Structures)
                                 && EqualityComparer<int?>.Default.Equals(Limit, other.Limit));
    }

    /// <summary>
    /// The copy keeps the same Structures list instance as the original.
    /// </summary>
    [SetsRequiredMembers]
    protected ElementNameSuggestionsQuery(ElementNameSuggestionsQuery original) : base(original)
    {
        SearchTerm = original.SearchTerm;
        Language = original.Language;
        Structures = original.Structures;
        Limit = original.Limit;
    }

    /// <summary>
    /// SearchTerm is required, so it must be set in the object initializer.
    /// </summary>
    public ElementNameSuggestionsQuery()
    {
    }
}
