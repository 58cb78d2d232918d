/*
 * Checks an analysis model for consistency and returns a validity flag along with every error
 * found, rather than stopping at the first. Within each dashboard, KPIs that share a scale group
 * must match the first KPI of that group in their number of visible value groups and in the value
 * count of each group. Across the model, each KPI with a parent id must find that parent in its
 * own dashboard. It must also agree with the parent in visibility, scale group, time structure
 * type, periods and structures.
 */
using System.Diagnostics;
using Pelmerel.Dashboard.Domain.QueryEngine.Common;
using QueryModel = Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

namespace Pelmerel.Dashboard.DataAccess.QueryEngine.Sqlite.Model;

internal static class ModelValidator
{
    internal static (bool Valid, IReadOnlyList<string> Errors) IsModelValid(QueryModel.AnalysisModel? model)
    {
        using var activity = Tracing.ActivitySource.StartActivity("ModelValidator.IsModelValid", ActivityKind.Internal);

        if (model == null)
        {
            // A null model short-circuits with a single error, so no further checks run.
            return (false, ["Model is empty"]);
        }

        var errors = new List<string>();
        // Scale groups are compared per dashboard, so equal scale group ids in different
        // dashboards are never checked against each other.
        foreach (var dashboard in model.Dashboards)
        {
            AreKpisConsistent([.. dashboard.Kpis], errors);
        }

        AreKpiHierarchiesConsistent(model, errors);

        // The model is valid exactly when no check added a message.
        return (errors.Count == 0, errors);
    }

    private static void AreKpisConsistent(QueryModel.Kpi[] kpis, List<string> errors)
    {
        var scaleGroupIds = kpis.Select(kpi => kpi.ScaleGroupId).Distinct();
        foreach (var scaleGroupId in scaleGroupIds)
        {
            var kpisOfScaleGroup = kpis.Where(kpi => kpi.ScaleGroupId == scaleGroupId).ToArray();
            // First() cannot fail here, because each id came from this same array and so matches
            // at least one KPI.
            var leadingValueGroups = kpisOfScaleGroup.First().VisibleValueGroups.ToArray();
            foreach (var kpi in kpisOfScaleGroup.Skip(1))
            {
                // Example: if the leading KPI's visible groups hold [3,2] values, a KPI with
                // [3,2,4] gets only this count error, while one with [3,1] gets only the value
                // error below.
                if (kpi.VisibleValueGroups.Count() != leadingValueGroups.Length)
                {
                    errors.Add($"The number of visible KpiValueGroups of Kpi {kpi.Name} in dashboard {kpi.Dashboard.Name} is not consistent with other KPIs of ScaleGroup {scaleGroupId}.");
                }

                // The index of each visible group picks the group at the same position in the
                // leading KPI. Groups beyond the end of the leading array are not compared here,
                // since the count mismatch above already covers them.
                if (kpi.VisibleValueGroups.Where((valueGroup, valueGroupIndex) => valueGroupIndex < leadingValueGroups.Length && valueGroup.Values.Count() != leadingValueGroups[valueGroupIndex].Values.Count()).Any())
                {
                    errors.Add($"The number of visible KpiValues of Kpi {kpi.Name} in dashboard {kpi.Dashboard.Name} is not consistent with other KPIs of ScaleGroup {scaleGroupId}.");
                }
            }
        }
    }

    private static void AreKpiHierarchiesConsistent(QueryModel.AnalysisModel model, List<string> errors)
    {
        var childKpis = model.Dashboards.SelectMany(d => d.Kpis)
                                        .Where(k => k.ParentKpiId != null);
        foreach (QueryModel.Kpi childKpi in childKpis)
        {
            // The cast cannot fail, because the filter above keeps only KPIs with a parent id. The
            // lookup searches only the child's own dashboard.
            QueryModel.Kpi? parentKpi = childKpi.Dashboard.GetKpi((int)childKpi.ParentKpiId!);
            if (parentKpi == null)
            {
                errors.Add($"Referenced parent kpi with DasboardId {childKpi.Dashboard.Id} and KpiId {childKpi.ParentKpiId} not found ");
                // Without the parent, none of the remaining comparisons can run.
                continue;
            }

            if (childKpi.IsVisible && !parentKpi.IsVisible)
            {
                errors.Add($"Child kpi ({childKpi.Dashboard.Id}, {childKpi.Id}) is visible, but its parent kpi is not visible");
            }

            if (childKpi.ScaleGroupId != parentKpi.ScaleGroupId)
            {
                errors.Add($"Child kpi ({childKpi.Dashboard.Id}, {childKpi.Id}) is in a different scale group than its parent kpi");
            }

            if (childKpi.TimeStructureSemanticType != parentKpi.TimeStructureSemanticType)
            {
                errors.Add($"Child kpi ({childKpi.Dashboard.Id}, {childKpi.Id}) uses a different time structure than its parent kpi");
            }

            // SequenceEqual compares the periods in order, so the same periods in a different
            // order count as different.
            if (!childKpi.AvailablePeriods.SequenceEqual(parentKpi.AvailablePeriods))
            {
                errors.Add($"Child kpi ({childKpi.Dashboard.Id}, {childKpi.Id}) does not have the same periods as its parent kpi");
            }

            // Except matches structures with the name-and-id comparer and drops duplicates, so
            // each missing or extra structure is listed once.
            QueryModel.Structure[] missingStructures = [.. parentKpi.Structures.Except(childKpi.Structures, NameAndIdStructureEqualityComparer.Instance)];
            QueryModel.Structure[] additionalStructures = [.. childKpi.Structures.Except(parentKpi.Structures, NameAndIdStructureEqualityComparer.Instance)];
            if (missingStructures.Length != 0)
            {
                errors.Add($"Child kpi ({childKpi.Dashboard.Id}, {childKpi.Id}) is missing structures: {string.Join(",", missingStructures.Select(s => s.Name))}");
            }

            if (additionalStructures.Length != 0)
            {
                errors.Add($"Child kpi ({childKpi.Dashboard.Id}, {childKpi.Id}) has too many structures: {string.Join(",", additionalStructures.Select(s => s.Name))}");
            }
        }
    }
}
