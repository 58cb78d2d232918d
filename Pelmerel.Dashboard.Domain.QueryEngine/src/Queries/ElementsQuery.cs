/*
 * Query record for fetching elements of one structure by id, optionally in a given language.
 * Equality and hashing start from the base record's result and add Structure, ElementIds and
 * Language through their default comparers. As a result, the element list counts as equal only
 * when its own Equals says so, which for arrays and List<T> means the same instance. ToString
 * wraps the PrintMembers output in the type name and braces.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public record ElementsQuery : Query
{
    /// <summary>
    /// Copies references, so a with-expression shares the original's Structure, ElementIds list and
    /// Language.
    /// </summary>
    [SetsRequiredMembers]
    protected ElementsQuery(ElementsQuery original) : base(original)
    {
        Structure = original.Structure;
        ElementIds = original.ElementIds;
        Language = original.Language;
    }

    /// <summary>
    ///     The structure of the elements to request.
    /// </summary>
    public required Structure Structure { get; init; }

    /// <summary>
    ///     Gets a (read-only) list of IDs of elements to request.
    /// </summary>
    public required IReadOnlyList<string> ElementIds { get; init; } =
        [];

    /// <summary>
    ///     Gets the language to get the element names in. <c>null</c> means in no
    ///     specific language.
    /// </summary>
    public CultureInfo? Language { get; init; }

    /// <inheritdoc />
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(nameof(ElementsQuery));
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
        builder.Append("Structure = ");
        builder.Append(Structure);
        builder.Append(", ElementIds = ");
        builder.Append(ElementIds);
        builder.Append(", Language = ");
        builder.Append(Language);
        return true;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Folds each member into the running value by multiplying by a fixed constant and adding
        // that member's hash. The products can overflow, and outside a checked context they wrap.
        // A null Language hashes as 0 under the default comparer.
        return ((base.GetHashCode() * -1521134295
                 + EqualityComparer<Structure>.Default.GetHashCode(Structure)) * -1521134295
                + EqualityComparer<IReadOnlyList<string>>.Default.GetHashCode(ElementIds)) * -1521134295
               + EqualityComparer<CultureInfo?>.Default.GetHashCode(Language!);
    }

    /// <inheritdoc />
    public virtual bool Equals(ElementsQuery? other)
    {
        // The && chain short-circuits, so the member comparisons run only after base.Equals
        // succeeds.
        return ReferenceEquals(this, other)
               || (base.Equals(other)
                   && EqualityComparer<Structure>.Default.Equals(Structure, other.Structure)
                   && EqualityComparer<IReadOnlyList<string>>.Default.Equals(ElementIds, other.ElementIds)
                   && EqualityComparer<CultureInfo?>.Default.Equals(Language, other.Language));
    }
}
