/*
 * Shows a horizontally scrolling list of structures and keeps its scroll position in step with the
 * selected structure of a StructuresVm, which sits in the bound TreeItem's ModelObject. A
 * selection from the view model becomes a list position through FetchGroup, GetScrollPosition and
 * GetCorrectedPosition. SetTheGroupId goes the other way and writes the structure at
 * SelectedScrollPosition back as the selection. Scroll messages from an ElementsVm row under the
 * same parent move this list by the same offset. When the user starts scrolling this list, a
 * group-changed message is published.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Plugin.Messenger;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard
{
    [Register("pelmerel.mobile.deltamasterlight.ui.kpidashboard.kpistructurescell")]
    public class KpiStructuresCell : KpiContainerCell
    {
        // The same base view and inner list view are used for each structure cell, improves performance when scrolling
        private static readonly RecyclerView.RecycledViewPool _commonPool = new RecyclerView.RecycledViewPool();

        private object _selectedStructureVm;
        private bool isEnabled;

        /// <summary>
        /// Bound to StructuresVm.SelectedStructure. While the cell is not valid, a new value is
        /// dropped. A non-null value is turned into a scroll position, and null sets the position
        /// to -1.
        /// </summary>
        public object SelectedStructureVm
        {
            get => _selectedStructureVm;
            set
            {
                if (!isValid)
                {
                    return;
                }

                _selectedStructureVm = value;

                if (_selectedStructureVm != null)
                {
                    FetchGroup();
                }
                else
                {
                    SelectedScrollPosition = -1;
                }
            }
        }

        /// <summary>
        /// Each cell puts its inner list on the shared static pool, so structure views freed by one
        /// cell can be reused by another. The cast expects a ScrollResponsiveMvxRecyclerView, so
        /// that StartedToMove can be hooked.
        /// </summary>
        public KpiStructuresCell(View itemView, MvxAndroidBindingContext context) : base(itemView, context)
        {
            _kpiGroupsList.SetRecycledViewPool(_commonPool); // Share viewHolderPool

            ItemView.Background = new ColorDrawable(Color.Rgb(230, 230, 230));

            (_kpiGroupsList as ScrollResponsiveMvxRecyclerView).StartedToMove = StartedToMove;
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                _kpiGroupsList.Enabled = isEnabled;

                // The loop reaches only the children attached at this moment.
                for (int i = 0; i < _kpiGroupsList.ChildCount; i++)
                {
                    _kpiGroupsList.GetChildAt(i).Enabled = isEnabled;
                }
            }
        }

        public static void InitViewHolderPool()
        {
            // Maximum value has to correspond to maximum number of structures inside one visible structure block
            _commonPool.SetMaxRecycledViews(Resource.Layout.kpizelle_structure, 256);
        }

        /// <summary>
        /// Drops the spare views, which hold the activity they were inflated in.
        /// </summary>
        public static void ClearViewHolderPool() => _commonPool.Clear();

        protected override void AddDescendantBindings()
        {
            var set = this.CreateBindingSet<KpiStructuresCell, TreeItem>();
            set.Bind(_kpiGroupsList).For(view => view.ItemsSource).To(vm => ((StructuresVm)vm.ModelObject).Structures);
            set.Bind(this).For(view => view.SelectedStructureVm).To(vm => ((StructuresVm)vm.ModelObject).SelectedStructure);
            set.Bind(this).For(view => view.IsEnabled).To(vm => ((StructuresVm)vm.ModelObject).IsUserInteractionEnabled);
            set.Apply();
        }

        /// <summary>
        /// Both checks are needed: either the view model's selection differs from the cell's, or
        /// the stored position no longer matches the one recomputed from the selection. In either
        /// case, the structure at SelectedScrollPosition becomes the selection and the cell is laid
        /// out again.
        /// </summary>
        protected override void SetTheGroupId()
        {
            int previousCenteredIndex = GetScrollPosition();

            if ((LastKnownDataContext.ModelObject as StructuresVm).SelectedStructure != SelectedStructureVm
                    || SelectedScrollPosition != previousCenteredIndex)
            {
                // ElementAt counts only the StructureVm items of the source, so the position is an
                // index among those items.
                StructureVm nextStructureTreeItem = _listAdapter.ItemsSource.OfType<StructureVm>().ElementAt(SelectedScrollPosition);
                (LastKnownDataContext.ModelObject as StructuresVm).SelectedStructure = nextStructureTreeItem;

                ItemView?.RequestLayout();
            }
        }

        protected override void FetchGroup()
        {
            SelectedScrollPosition = GetScrollPosition();
        }

        private int GetScrollPosition()
        {
            var selectedStructureViewModelIndex = _listAdapter.ItemsSource.OfType<object>().IndexOf(_selectedStructureVm);
            return GetCorrectedPosition(selectedStructureViewModelIndex);
        }

        /// <summary>
        /// -1 (selection not found) passes through unchanged. Index 0 maps to ItemCount - 2 and the
        /// last index maps to 1. With five items, 0 becomes 3, 4 becomes 1, and 1 to 3 are kept.
        /// </summary>
        protected override int GetCorrectedPosition(int position)
        {
            if (position == -1)
            {
                return position;
            }

            // Do not scroll to fake cells, but rather to the adjacent true elements
            if (position == 0)
            {
                return _listAdapter.ItemCount - 2;
            }

            if (position == (_listAdapter.ItemCount - 1))
            {
                return 1;
            }

            return position;
        }

        protected override void HandleGroupScrollMessage(GroupScrollMessage msg)
        {
            if (!isValid || LastKnownDataContext == null || msg.ScrollingItem == null
                    || msg.ScrollingItem == LastKnownDataContext)
            {
                return;
            }

            var contentOffsetX = (int)msg.ContentOffset.X;
            // Only an ElementsVm row under the same parent, at an offset not already applied, is
            // followed. ScrollBy moves by the difference, so a target of 300 with the list at 120
            // scrolls by 180.
            if (_horizontalScrollXCoordinate != contentOffsetX && msg.ScrollingItem.ModelObject is ElementsVm
                    && msg.ScrollingItem.Parent == LastKnownDataContext)
            {
                if (isValid)
                {
                    // Marks the coming scroll as caused by a message.
                    isTriggeredScroll = true;
                    _kpiGroupsList.ScrollBy(contentOffsetX - _kpiGroupsList.ComputeHorizontalScrollOffset(), 0);
                }

                _horizontalScrollXCoordinate = contentOffsetX;
            }
        }

        /// <summary>
        /// Acts only for this cell's own live list, publishing the StructuresVm
        /// HorizontalScrollGroupId with this cell as sender.
        /// </summary>
        private void StartedToMove(DeltaMvxRecyclerView recyclerView)
        {
            if (recyclerView.PeerReference.IsValid && recyclerView == _kpiGroupsList)
            {
                var groupId = (LastKnownDataContext.ModelObject as StructuresVm).HorizontalScrollGroupId;
                var message = new GroupScrollGroupChangedMessage(this, groupId);
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(message);
            }
        }

        /// <summary>
        /// A reattached cell recomputes its position from the current selection.
        /// </summary>
        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            if (DataContext != null)
            {
                FetchGroup();
            }
        }

        /// <summary>
        /// If the model object is not a StructuresVm, the null-conditional call does nothing.
        /// </summary>
        public override void ParentCalledCreateBindings()
        {
            (LastKnownDataContext.ModelObject as StructuresVm)?.UpdateTreeLevelForAllStructures(LastKnownDataContext.Level);
        }
    }
}
