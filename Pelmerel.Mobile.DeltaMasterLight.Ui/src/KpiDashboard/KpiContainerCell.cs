/*
 * Keeps a horizontally scrolling list of KPI group columns inside a recycler row in step with the
 * other rows of the dashboard. The ScrollChange handler turns a user scroll into a
 * GroupScrollMessage carrying the horizontal offset, and into a selected position that subclasses
 * write back to the model. Subclasses follow the messages from other rows. Scrolls the cell starts
 * itself are flagged, so their ScrollChange is not broadcast again. The constructor hooks the
 * scroll handler and the messenger subscription, and Dispose removes them.
 */
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.PagerSnapHelpers;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.TemplateSelectors;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Plugin.Messenger;
using System.Drawing;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard
{
    [Register("pelmerel.mobile.deltamasterlight.ui.kpidashboard.kpicontainercell")]
    public abstract class KpiContainerCell : TypedMvxRecyclerViewHolder<TreeItem>
    {
        #region Fields

        /// <summary>
        /// Set when a reattached cell scrolls itself back to its stored position, so that scroll is
        /// not broadcast. The next ScrollChange or a detach clears it.
        /// </summary>
        protected bool isOnAttachScroll;
        /// <summary>
        /// Set before a scroll the cell makes on request, such as a position set in code or another
        /// row's message. Its ScrollChange is then not published again.
        /// </summary>
        protected bool isTriggeredScroll;
        /// <summary>
        /// The messenger keeps a subscription only while its token is referenced, so this field
        /// keeps HandleGroupScrollMessage subscribed until Dispose.
        /// </summary>
        private MvxSubscriptionToken _groupSrcollMessage;
        protected DeltaMvxRecyclerView _kpiGroupsList;
        protected KpiTableKpiGroupColumnAdapter _listAdapter;
        protected PreFetchingLayoutManager _linearLayoutManager;
        protected PagerSnapHelper _pagerSnapHelper;
        /// <summary>
        /// Adapter position of the column to show; -1 means none, and SynchronizeGroups then leaves
        /// the scroll alone.
        /// </summary>
        protected int _selectedScrollPosition;
        /// <summary>
        /// Starting at -1 lets a first offset of 0 count as a change.
        /// </summary>
        protected int _horizontalScrollXCoordinate = -1;

        #endregion

        #region Properties

        protected bool isValid => PeerReference.IsValid;

        public int SelectedScrollPosition
        {
            get { return _selectedScrollPosition; }
            // Without a live peer or a data context, the value is dropped and -1 is stored
            // instead. Otherwise the position is kept, the scroll is flagged and the list jumps
            // there. The resulting ScrollChange then updates the model but sends no message.
            set
            {
                if (!PeerReference.IsValid || DataContext == null )
                {
                    _selectedScrollPosition = -1;
                    return;
                }
                _selectedScrollPosition = value;

                isTriggeredScroll = true;
                SynchronizeGroups();
            }
        }
        #endregion

        /// <summary>
        /// The adapter is created from the list, and the snap helper is attached only once the list
        /// has its adapter and horizontal layout manager. Bindings wait in DelayBind until a data
        /// context is present.
        /// </summary>
        public KpiContainerCell(Android.Views.View itemView, MvxAndroidBindingContext context) : base(itemView, context)
        {
            _kpiGroupsList = itemView.FindViewById<DeltaMvxRecyclerView>(Resource.Id.kpiGroupsList);
            _kpiGroupsList.ItemTemplateSelector = new KpiViewElementTemplateSelector();

            _listAdapter = new KpiTableKpiGroupColumnAdapter(BindingContext as IMvxAndroidBindingContext, _kpiGroupsList);

            _kpiGroupsList.Adapter = _listAdapter;

            _linearLayoutManager = new PreFetchingLayoutManager(itemView.Context, LinearLayoutManager.Horizontal, false);

            _kpiGroupsList.SetLayoutManager(_linearLayoutManager);

            _pagerSnapHelper = new ScrollByOneKpiContainerPagerSnapHelper(this);
            _pagerSnapHelper.AttachToRecyclerView(_kpiGroupsList);

            SetGroupScrollingSubscriptions();
            this.DelayBind(CreateBindings);
        }

        protected abstract void AddDescendantBindings();
        protected abstract void FetchGroup();
        protected abstract void SetTheGroupId();
        protected abstract void HandleGroupScrollMessage(GroupScrollMessage msg);
        public abstract void ParentCalledCreateBindings();

        private void CreateBindings()
        {
            AddDescendantBindings();
        }

        /// <summary>
        /// Writes the field, not the property, so taking over a position the user scrolled to
        /// neither sets isTriggeredScroll nor scrolls again. The subclass then pushes the position
        /// to the model.
        /// </summary>
        protected void UpdateGroup(int position)
        {
            _selectedScrollPosition = position;
            SetTheGroupId();
        }

        protected void SynchronizeGroups()
        {
            if (SelectedScrollPosition > -1)
            {
                _kpiGroupsList.ScrollToPosition(SelectedScrollPosition);
            }
        }

        /// <summary>
        /// When the horizontal offset is unchanged, the handler only clears both flags. A changed
        /// offset is stored and published to other rows unless this cell caused the scroll. The
        /// first completely visible column then becomes the selected position.
        /// </summary>
        private void _kpiGroupsList_ScrollChange(object sender, View.ScrollChangeEventArgs e)
        {
            if (!isValid || LastKnownDataContext == null)
            {
                return;
            }

            int xCoordinate = (sender as DeltaMvxRecyclerView).ComputeHorizontalScrollOffset();
            if (_horizontalScrollXCoordinate == xCoordinate)
            {
                isTriggeredScroll = false;
                isOnAttachScroll = false;
                return;
            }
            _horizontalScrollXCoordinate = xCoordinate;

            // Returns -1 when no column is completely visible, and the selection is then kept.
            var lastSelectedScrollPosition = _linearLayoutManager.FindFirstCompletelyVisibleItemPosition();

            // Only a user scroll is broadcast; the message carries this cell, its tree item and
            // the offset as the X of a point.
            if (!isTriggeredScroll && !isOnAttachScroll)
            {
                var scrollGroup = LastKnownDataContext;
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new GroupScrollMessage(this, scrollGroup, new PointF(_horizontalScrollXCoordinate, 0)));

            }
            else
            {
                isTriggeredScroll = false;
                isOnAttachScroll = false;
            }

            if (lastSelectedScrollPosition > -1)
            {
                UpdateGroup(GetCorrectedPosition(lastSelectedScrollPosition));
            }

        }

        protected virtual int GetCorrectedPosition(int position)
        {
            return position;
        }

        /// <summary>
        /// A reattached cell re-reads its position from the model and jumps there, flagging the
        /// scroll so it is not broadcast.
        /// </summary>
        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            if (DataContext != null)
            {
                FetchGroup();
                if (SelectedScrollPosition > -1)
                {
                    isOnAttachScroll = true;
                    SynchronizeGroups();
                }
            }
        }

        /// <summary>
        /// Clearing both flags keeps a leftover suppression from swallowing the first user scroll
        /// after reattaching.
        /// </summary>
        public override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            isTriggeredScroll = false;
            isOnAttachScroll = false;
        }

        private void SetGroupScrollingSubscriptions()
        {
            // The scroll handler is hooked only while the list's Java peer is alive. Messages
            // arrive on the main thread, so handlers can touch views.
            if (_kpiGroupsList.PeerReference.IsValid)
            {
                _kpiGroupsList.ScrollChange += _kpiGroupsList_ScrollChange;
            }
            _groupSrcollMessage = Mvx.IoCProvider.Resolve<IMvxMessenger>().SubscribeOnMainThread<GroupScrollMessage>(HandleGroupScrollMessage);
        }

        private void UnsetGroupScrollingSubscriptions()
        {
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Unsubscribe<GroupScrollMessage>(_groupSrcollMessage);
            _groupSrcollMessage = null;
            if (_kpiGroupsList.PeerReference.IsValid)
            {

                _kpiGroupsList.ScrollChange -= _kpiGroupsList_ScrollChange;
            }
        }

        protected override void Dispose(bool disposing)
        {
            UnsetGroupScrollingSubscriptions();
            base.Dispose(disposing);
        }
    }
}
