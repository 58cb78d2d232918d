/*
 * Identifies a KPI by the pair of its dashboard id and its own id, compared by value;
 * Equals(object) rejects any other runtime type, subclasses included.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public class KpiId : IEquatable<KpiId>
{
    public int DashboardId { get; }
    public int Id { get; }

    public KpiId(int dashboardId, int id)
    {
        DashboardId = dashboardId;
        Id = id;
    }

    public bool Equals(KpiId? other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return DashboardId == other.DashboardId && Id == other.Id;
    }

    public override bool Equals(object? obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((KpiId)obj);
    }

    public override int GetHashCode()
    {
        // Multiplication binds before XOR, so dashboard 1 and id 2 give 397 ^ 2 = 399; large ids
        // wrap in an unchecked context.
        return DashboardId * 397 ^ Id;
    }
}
