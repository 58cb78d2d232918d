/*
 * Helpers on a TreeItem tree whose ModelObject nodes hold dashboard view models. An ElementsVm
 * sits under a StructuresVm parent, and KpiVm nodes sit higher up. Two helpers climb from a node
 * toward the root: one finds the selected KPI value group, and one gathers drill filters.
 * DeactivatePercentageMode recurses down through the children. FillinElementDummies pads an
 * elements list so that each structure has an entry.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Extensions;

public static class TreeItemExtensions
{
    /// <summary>
    /// Inserts a dummy before the real elements for each structure that precedes the selected one,
    /// and appends a dummy for each structure that follows it. For example, with four structures,
    /// the selected index 2 and one element E, the list becomes [D0, D1, E, D3]. Each dummy copies
    /// the selected element's IsLastItem. Nothing happens unless the item holds an ElementsVm and
    /// its parent holds a StructuresVm.
    /// </summary>
    public static void FillinElementDummies(this TreeItem item)
    {
        if (!(item.ModelObject is ElementsVm elementsVm))
            return;

        if (!(item.Parent?.ModelObject is StructuresVm structuresVm))
            return;

        for (var i = 0; i < ((StructuresVm)item.Parent.ModelObject).IndexOfSelectedStructure; i++)
        {
            elementsVm.Elements.Insert(i, new DummyElementVm(structuresVm.Structures.ElementAt(i)) { IsLastItem = elementsVm.SelectedElement.IsLastItem });
        }

        for (var i = ((StructuresVm)item.Parent.ModelObject).IndexOfSelectedStructure + 1; i < structuresVm.Structures.Count; i++)
        {
            elementsVm.Elements.Add(new DummyElementVm(structuresVm.Structures.ElementAt(i)) { IsLastItem = elementsVm.SelectedElement.IsLastItem });
        }
    }

        public static KpiValueGroupVm GetSelectedKpiValueGroup(this TreeItem item)
        {
            var parent = item;
            // The climb includes the item itself and expects a KpiVm at or above it.
            while (!(parent.ModelObject is KpiVm))
            {
                parent = parent.Parent;
            }

            return ((KpiVm)parent.ModelObject).SelectedKpiValueGroup;
        }

        public static KpiDrillStructureFilterDto[] GetSelectedStructureFilters(this TreeItem item)
        {
            var filters = new List<KpiDrillStructureFilterDto>();
            // Walks from the item up to the root, so filters near the item come before the filters
            // of higher KpiVm nodes.
            do
            {
                // An element-level filter needs three things: an ElementVm selection, its
                // structure element id, and the selected structure's NameId from the parent
                // StructuresVm.
                if (item.ModelObject is ElementsVm elementsVm &&
                    elementsVm.SelectedElement is ElementVm selectedElement &&
                    item.Parent?.ModelObject is StructuresVm structuresVm)
                {
                    var filter = new KpiDrillStructureFilterDto
                    {
                        ElementId = selectedElement.KpiDrillRow.StructureElement.Id,
                        StructureNameId = structuresVm.SelectedStructure.NameId
                    };
                    filters.Add(filter);
                }
                else
                {
                    if (item.ModelObject is KpiVm kpiVm && kpiVm.Filters.Any())
                    {
                        filters.AddRange(kpiVm.Filters.Select(f => f.FilterDto));
                    }
                }

                item = item.Parent;
            } while (item != null);

            return filters.ToArray();
        }

        /// <summary>
        /// Applies to the item and, recursively, to every descendant, whatever kind of view model
        /// each one holds.
        /// </summary>
        public static void DeactivatePercentageMode(this TreeItem item)
        {
            if (item.ModelObject is StructuresVm structureVm)
            {
                foreach (var structure in structureVm.Structures)
                {
                    foreach (ElementVm element in structure.Elements)
                    {
                        foreach (var value in element.Values)
                        {
                            // Percentage mode is switched off through the element's toggle, which
                            // is called only for values that are currently active. A value that is
                            // already inactive is left as it is.
                            if (value.Value is DrilledKpiValueVm kpiValueVm && kpiValueVm.IsPercentageModeActive)
                                element.TogglePercentageMode(value.Key);
                        }
                    }
                }
            }

            if (item.HasChildren)
            {
                foreach (var child in item.Children)
                {
                    DeactivatePercentageMode(child);
                }
            }
        }
}
