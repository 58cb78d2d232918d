/*
 * Query over a KPI value that counts as valid only when that value is marked as status. Equality
 * and hashing use the same seven fields: the query's KPI and dashboard ids, the value's id, its
 * group id, the KPI and dashboard ids reached through that group, and the language.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

using System.Globalization;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Queries;

public record StatusStructureQuery : Query, IEquatable<StatusStructureQuery>
{
    public required KpiValue KpiValue { get; init; }

    public CultureInfo? Language { get; init; }

    public override bool IsValid(out string errorMessage)
    {
        var isValid = base.IsValid(out errorMessage);

        // The base message is replaced only on failure; for a status value, the base's empty
        // message and true result pass through unchanged.
        if (!KpiValue.IsStatus)
        {
            isValid = false;
            errorMessage = "The KpiValue is not marked as status";
        }

        return isValid;
    }

    #region -= Equals etc. =-

    public virtual bool Equals(StatusStructureQuery? other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other is null)
        {
            return false;
        }

        var result = Kpi.Id == other.Kpi.Id &&
                     Kpi.Dashboard.Id == other.Kpi.Dashboard.Id;

        result = result && KpiValue.ValueGroup.Kpi.Dashboard.Id == other.KpiValue.ValueGroup.Kpi.Dashboard.Id;
        result = result && KpiValue.ValueGroup.Kpi.Id == other.KpiValue.ValueGroup.Kpi.Id;
        result = result && KpiValue.ValueGroup.Id == other.KpiValue.ValueGroup.Id;
        result = result && KpiValue.Id == other.KpiValue.Id;
        // Language goes through object.Equals, so two null cultures match, while a null culture
        // and a set one do not.
        result = result && Equals(Language, other.Language);

        return result;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(
            Kpi.Dashboard.Id,
            Kpi.Id,
            KpiValue.ValueGroup.Kpi.Dashboard.Id,
            KpiValue.ValueGroup.Kpi.Id,
            KpiValue.ValueGroup.Id,
            KpiValue.Id,
            Language);
    }

    #endregion
}
