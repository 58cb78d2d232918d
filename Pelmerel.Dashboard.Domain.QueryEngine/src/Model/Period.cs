/*
 * Models a period keyed by an immutable id; the display name starts as the id and may change,
 * while equality and hashing use only the id.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public class Period : IEquatable<Period>, INamedEntity, ILocalizedEntity
{
    private const string UnknownPeriod = "Unknown";

    /// <summary>
    /// Shared sentinel; any period whose id is "Unknown" equals it.
    /// </summary>
    public static readonly Period Unknown = new Period(UnknownPeriod);

    public IReadOnlyList<LocalizationEntry> Localizations { get; set; } = new List<LocalizationEntry>(0);

    public Period(string id)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(id);

        Id = id;
        
        Name = id;
    }

    public string Id { get; }

    public string Name { get; set; }
    
    public override string ToString() => Name;

    /// <summary>
    /// Hashing only Id keeps a renamed period in the same dictionary slot.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Id);

    public bool Equals(Period? other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }
        
        return Id == other.Id;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as Period);
    }
}
