/*
 * Shows the elements of one tree level as a horizontally snapping row that scrolls together with
 * its structure row and its sibling element rows. The bound selected element becomes an adapter
 * position, with the two end positions mapped inward. Scrolling writes the visible position back
 * to the parent as a structure index. Other rows' GroupScrollMessages are followed by scrolling by
 * the offset difference. The list's start-moving and snap callbacks publish group-changed and
 * scroll-finished messages.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.PagerSnapHelpers;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.TemplateSelectors;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Plugin.Messenger;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard
{
    [Register("pelmerel.mobile.deltamasterlight.ui.kpidashboard.kpielementscell")]
    public class KpiElementsCell : KpiContainerCell
    {
        private object _selectedElementVm;
        private bool isEnabled;

        /// <summary>
        /// Every KpiElementsCell shares this pool, so element views recycle across rows;
        /// InitViewHolderPool sets its limits per layout.
        /// </summary>
        private static readonly RecyclerView.RecycledViewPool _commonPool = new RecyclerView.RecycledViewPool();

        public IEnumerable Source
        {
            get => _kpiGroupsList.ItemsSource;
            set
            {
                _kpiGroupsList.ItemsSource = value;
                _listAdapter.OnItemsSourceSet();
            }
        }

        protected ElementsVm ModelObject
        {
            get => LastKnownDataContext?.ModelObject as ElementsVm;
        }

        public object SelectedElementVm
        {
            get => _selectedElementVm;
            // Ignored while the peer is dead. A non-null element selects its corrected index, or 0
            // when the lookup gives -1. Null stores -1, so the list does not scroll.
            set
            {
                if (!isValid)
                {
                    return;
                }
                _selectedElementVm = value;
                if (_selectedElementVm != null)
                {
                    var selectedIndex = GetScrollPosition();
                    SelectedScrollPosition = selectedIndex >= 0 ? selectedIndex : 0;
                }
                else
                {
                    SelectedScrollPosition = -1;
                }
            }
        }

        /// <summary>
        /// The base constructor has already created the list and the adapter. The bottom margin
        /// Space is a sibling of the list. The list must be a ScrollResponsiveMvxRecyclerView for
        /// the two callbacks to be wired.
        /// </summary>
        public KpiElementsCell(View itemView, MvxAndroidBindingContext context) : base(itemView, context)
        {
            _kpiGroupsList.SetRecycledViewPool(_commonPool);

            var bottomMargin = (_kpiGroupsList.Parent as ViewGroup).FindViewById<Space>(Resource.Id.bottomMargin);

            _listAdapter.BottomMarginElement = bottomMargin;

            ItemView.Background = new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Rgb(230, 230, 230));

            (_kpiGroupsList as ScrollResponsiveMvxRecyclerView).MaybeNotifySnapPositionChange = MaybeNotifySnapPositionChange;
            (_kpiGroupsList as ScrollResponsiveMvxRecyclerView).StartedToMove = StartedToMove;

        }
        public static void InitViewHolderPool()
        {
            // Keeps up to 1024 spare kpi_cell_elements views, 4 kpi_cell_structure views and 2048
            // kpi_cell_element views in the shared pool.
            _commonPool.SetMaxRecycledViews(Resource.Layout.kpi_cell_elements, 1024);
            _commonPool.SetMaxRecycledViews(Resource.Layout.kpi_cell_structure, 4);
            _commonPool.SetMaxRecycledViews(Resource.Layout.kpi_cell_element, 2048);
        }

        /// <summary>
        /// Drops the spare views, which hold the activity they were inflated in.
        /// </summary>
        public static void ClearViewHolderPool() => _commonPool.Clear();

        public bool IsEnabled
        {
            get => isEnabled;
            // Reaches the list itself and only the children attached at this moment.
            set
            {
                isEnabled = value;
                _kpiGroupsList.Enabled = isEnabled;
                for (var i = 0; i < _kpiGroupsList.ChildCount; i++)
                {
                    _kpiGroupsList.GetChildAt(i).Enabled = isEnabled;
                }

            }
        }

        /// <summary>
        /// Each binding casts ModelObject to ElementsVm, so the tree item must carry one. Enabling
        /// follows the selected element's IsUserInteractionEnabled.
        /// </summary>
        protected override void AddDescendantBindings()
        {
            var set = this.CreateBindingSet<KpiElementsCell, TreeItem>();

            set.Bind(this).For(view => view.Source).To(vm => ((ElementsVm)vm.ModelObject).Elements);
            set.Bind(this).For(view => view.SelectedElementVm).To(vm => ((ElementsVm)vm.ModelObject).SelectedElement);
            set.Bind(this).For(view => view.IsEnabled).To(vm => ((ElementsVm)vm.ModelObject).SelectedElement.IsUserInteractionEnabled);

            set.Apply();
        }

        /// <summary>
        /// Runs after a scroll has stored the visible position. The parent is asked only when the
        /// model's selection differs from the cell's, or the stored position differs from the
        /// selected element's. Position minus one is passed as the structure index, so adapter
        /// position 3 selects structure 2.
        /// </summary>
        protected override void SetTheGroupId()
        {
            var selectedIndex = GetScrollPosition();
            if (ModelObject.SelectedElement != SelectedElementVm || SelectedScrollPosition != selectedIndex)
            { 
                ModelObject.Parent.SelectStructureByIndex(SelectedScrollPosition - 1);
            }
        }

        /// <summary>
        /// Goes through the property setter, so the list also jumps to the position.
        /// </summary>
        protected override void FetchGroup()
        {
            SelectedScrollPosition = GetScrollPosition();
        }

        private int GetScrollPosition()
        {
            // An index of -1 passes through the correction unchanged.
            var index = _listAdapter.ItemsSource.OfType<object>().IndexOf(_selectedElementVm);

            return GetCorrectedPosition(index);
        }

        /// <summary>
        /// With 6 items, position 0 becomes 4 and position 5 becomes 1, while positions 1 to 4 and
        /// -1 stay as they are.
        /// </summary>
        protected override int GetCorrectedPosition(int position)
        {
            if (position == -1)
            {
                return position;
            }

            if (position == 0)
            {
                return _listAdapter.ItemCount - 2;
            }

            if (position == _listAdapter.ItemCount - 1)
            {
                return 1;
            }

            return position;
        }

        /// <summary>
        /// Ignores messages while the peer is dead or there is no data context, and ignores
        /// messages about its own item. It follows a structure row that is its parent when the
        /// offset differs, and any elements row with the same parent. The scroll is flagged first
        /// so its ScrollChange is not republished. A target of 300 with a current offset of 120
        /// scrolls by 180.
        /// </summary>
        protected override void HandleGroupScrollMessage(GroupScrollMessage msg)
        {
            if (!isValid || LastKnownDataContext == null || msg.ScrollingItem == null || msg.ScrollingItem == LastKnownDataContext)
            {
                return;
            }

            var newHorizontalScrollXCoordniate = (int)msg.ContentOffset.X;
            if (_horizontalScrollXCoordinate != newHorizontalScrollXCoordniate &&
                msg.ScrollingItem.ModelObject is StructuresVm && msg.ScrollingItem == LastKnownDataContext.Parent ||
                msg.ScrollingItem.ModelObject is ElementsVm && msg.ScrollingItem.Parent == LastKnownDataContext.Parent)
            {
                if (isValid)
                {
                    isTriggeredScroll = true;
                    _kpiGroupsList.ScrollBy(newHorizontalScrollXCoordniate - _kpiGroupsList.ComputeHorizontalScrollOffset(), 0);
                }
                _horizontalScrollXCoordinate = newHorizontalScrollXCoordniate;
            }
        }

        private void StartedToMove(DeltaMvxRecyclerView recyclerView)
        {
            if (recyclerView.PeerReference.IsValid && recyclerView == _kpiGroupsList)
            {
                // Tags the message with the parent's horizontal scroll group id.
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new GroupScrollGroupChangedMessage(this, ModelObject?.Parent?.HorizontalScrollGroupId ?? System.Guid.Empty));
            }
        }

        private void MaybeNotifySnapPositionChange(DeltaMvxRecyclerView recyclerView)
        {
            if (recyclerView.PeerReference.IsValid && recyclerView == _kpiGroupsList && recyclerView != null)
            {
                // Posting defers the scroll-finished message to a later pass of the UI thread's
                // message queue.
                recyclerView.Post(new Java.Lang.Runnable(() =>
                {
                    Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new GroupScrollFinishedMessage(this));
                }));
            }
        }

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            if (DataContext != null)
            {
                FetchGroup();
            }
        }

        /// <summary>
        /// Passes the tree item's level down to all elements, and does nothing without an
        /// ElementsVm.
        /// </summary>
        public override void ParentCalledCreateBindings()
        {
            ModelObject?.UpdateTreeLevelForAllElements(LastKnownDataContext.Level);
        }
    }
}
