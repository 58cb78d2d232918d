using System.Collections.Generic;
using System.Linq;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures
{
    /// <summary>
    /// A tree of items under an invisible, expanded root. VisibleItems is the pre-order list of the
    /// items that expanded parents show; it is rebuilt by UpdateVisibleItems and SetItemExpanded,
    /// which give each visible item its index there as Row.
    /// </summary>
    public class Tree
    {
        public TreeItem RootItem { get; }

        public IList<TreeItem> VisibleItems { get; private set; } = new List<TreeItem>();

        public Tree()
        {
            RootItem = new TreeItem(this) { Expanded = true };
        }

        /// <summary>
        /// Adds the item as a child of the root.
        /// </summary>
        public void Add(TreeItem item)
        {
            RootItem.Add(item);
        }

        public void SetItemExpanded(TreeItem item, bool expanded)
        {
            item.Expanded = expanded;
            UpdateVisibleItems();
        }

        public void UpdateVisibleItems()
        {
            VisibleItems = RootItem.GetVisibleDescendants().ToList();
            for (var row = 0; row < VisibleItems.Count; row++)
            {
                VisibleItems[row].Row = row;
            }
        }
    }
}
