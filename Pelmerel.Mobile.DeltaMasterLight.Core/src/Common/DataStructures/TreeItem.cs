/*
 * Represents one node of a tree shown in a UI, and raises property-change notifications so bound
 * views refresh. A node holds its children, a parent link and its owning Tree. Add, SetChildren
 * and SetWaitingChild attach children and pass down Parent and OwnerTree. ChildrenAvailable tells
 * real children apart from a placeholder, and the Expanded flags decide which nodes the visible
 * counts and walks descend into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures
{
    public class TreeItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private object _modelObject;

        public TreeItem Parent { get; set; }
        public bool HasChildren => Children != null && Children.Count > 0;
        public bool ChildrenAvailable { get; private set; }
        public IList<TreeItem> Children { get; private set; }
        public bool Expanded { get; set; }
        public bool IsSwipeSelection { get; set; }

        public object ModelObject { get { return _modelObject; } set { _modelObject = value; RaisePropertyChanged("ModelObject"); } }

        public int? Row { get; set; }

        public string LastSelectedCellValue { get; set; }

        public bool CanChangeExpansion => HasChildren;

        public Tree OwnerTree { get; private set; }

        public TreeItem(Tree ownerTree)
        {
            // Every node must belong to a Tree, because MoveToTopOfSiblings and Delete compare
            // against OwnerTree.RootItem without a null check.
            if (ownerTree == null)
            {
                throw new ArgumentException("ownerTree");
            }
            ChildrenAvailable = false;
            // This starts as an ObservableCollection, but SetChildren and SetWaitingChild replace
            // it with a List, so collection-change events exist only until one of those is called.
            Children = new ObservableCollection<TreeItem>();
            Expanded = false;
            OwnerTree = ownerTree;
        }

        /// <summary>
        /// Only the availability flag changes here; HasChildren still follows whatever Children
        /// currently holds.
        /// </summary>
        public void SetChildrenPresentButNotAvailable()
        {
            ChildrenAvailable = false;
            RaisePropertyChanged("HasChildren");
            RaisePropertyChanged("ChildrenAvailable");
        }

        public void Add(TreeItem child)
        {
            ChildrenAvailable = true;
            Children.Add(child);
            child.Parent = this;
            // Each attached child takes this node's OwnerTree, so a whole subtree added this way
            // shares one Tree.
            child.OwnerTree = OwnerTree;
            RaisePropertyChanged("HasChildren");
            RaisePropertyChanged("Children");
            RaisePropertyChanged("ChildrenAvailable");
            // Both counts are computed on read, so their notifications have to be raised by hand
            // after the children change.
            RaisePropertyChanged("VisibleDescendantAndSelfCount");
            RaisePropertyChanged("VisibleDescendantsCount");
        }

        public void SetChildren(IEnumerable<TreeItem> children)
        {
            Children = new List<TreeItem>(children);
            ChildrenAvailable = true;
            foreach (TreeItem item in Children)
            {
                item.Parent = this;
                item.OwnerTree = OwnerTree;
            }
            RaisePropertyChanged("HasChildren");
            RaisePropertyChanged("Children");
            RaisePropertyChanged("ChildrenAvailable");
            RaisePropertyChanged("VisibleDescendantAndSelfCount");
            RaisePropertyChanged("VisibleDescendantsCount");
        }

        /// <summary>
        /// Replaces any existing children with a single placeholder and marks them unavailable, so
        /// HasChildren and CanChangeExpansion become true before real children arrive.
        /// </summary>
        public void SetWaitingChild(TreeItem child)
        {
            Children = new List<TreeItem>();
            Children.Add(child);
            ChildrenAvailable = false;
            child.Parent = this;
            child.OwnerTree = OwnerTree;
            RaisePropertyChanged("HasChildren");
            RaisePropertyChanged("Children");
            RaisePropertyChanged("ChildrenAvailable");
            RaisePropertyChanged("VisibleDescendantAndSelfCount");
            RaisePropertyChanged("VisibleDescendantsCount");
        }


        /// <summary>
        /// Counts the Parent links up to the root: the root is 0, and a grandchild of the root is
        /// 2.
        /// </summary>
        public int Level
        {
            get
            {
                var level = 0;
                var parent = this;
                while (parent.Parent != null)
                {
                    parent = parent.Parent;
                    level++;
                }
                return level;
            }
        }

        public int VisibleDescendantAndSelfCount
        {
            get { return 1 + VisibleDescendantsCount; }
        }

        /// <summary>
        /// A collapsed node reports 0 even when it has children. For example, an expanded node with
        /// child A (expanded, three collapsed children) and child B (collapsed) gives A = 1 + 3 = 4
        /// and B = 1, for a total of 5.
        /// </summary>
        public int VisibleDescendantsCount
        {
            get
            {
                if (!Expanded) return 0;
                return Children.Sum(child => child.VisibleDescendantAndSelfCount);
            }
        }

        /// <summary>
        /// Runs a pre-order depth-first walk. itemAction runs on every node reached, while
        /// traverseChildren only decides whether that node's children are visited.
        /// </summary>
        public void TraverseTree(Action<TreeItem> itemAction, Func<TreeItem, bool> traverseChildren)
        {
            itemAction(this);
            if (traverseChildren(this))
            {
                foreach (var item in Children)
                {
                    item.TraverseTree(itemAction, traverseChildren);
                }
            }
        }

        public IEnumerable<TreeItem> GetExpandedChildren()
        {
            return Children.Where(c => c.Expanded);
        }

        public IEnumerable<TreeItem> GetVisibleDescendants()
        {
            var visibles = new List<TreeItem>();
            TraverseTree(item => visibles.Add(item), item => item.Expanded);
            // The walk visits this node first, so Skip(1) drops it. Collapsed children are still
            // listed, but their subtrees are not, and the count matches VisibleDescendantsCount.
            return visibles.Skip(1);
        }

        public TreeItem GetParentAtLevel(int level)
        {
            // Level 0 and levels at or below this node's own level give null. For example, from a
            // level-3 node, level 1 walks up from the level-2 parent to its level-1 parent.
            if (level <= 0 || level >= Level || Parent == null)
            {
                return null;
            }

            var parent = Parent;
            while (parent != null && parent.Level > level)
            {
                parent = parent.Parent;
            }
            return parent?.Level == level ? parent : null;
        }

        /// <summary>
        /// The search starts at Parent, so the node itself never counts as a match.
        /// </summary>
        public bool HasParentInLevelsAbove(TreeItem parentSearched)
        {
            if (parentSearched == null) 
                return false;

            var parent = Parent;
            while (parent != null) 
            {
                if (Equals(parent, parentSearched))
                {
                    return true;
                }
                parent = parent.Parent;
            } 

            return false;
        }

        void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// The root and parentless nodes stay where they are. If Remove does not find the node,
        /// nothing is inserted, so it cannot be duplicated.
        /// </summary>
        public void MoveToTopOfSiblings()
        {
            if (this == OwnerTree.RootItem || Parent == null)
                return;

            if (!Parent.Children.Remove(this))
                return;

            Parent.Children.Insert(0, this);
        }

        /// <summary>
        /// Only unlinks the node from its parent's list; this node's own Parent and OwnerTree
        /// remain set.
        /// </summary>
        public void Delete()
        {
            if (this == OwnerTree.RootItem || Parent == null)
                return;

            Parent.Children.Remove(this);
        }



    }
}
