/*
 * Binds one row of a tree list, whose TreeItem carries an ApplicationEntryVm, to a card showing
 * name, last update, info text, offline and update-available markers and a busy spinner. The
 * constructor looks up the child views and sets their typefaces at once, but defers the bindings
 * until the row receives its data context. The bindings push view-model values into the views and
 * wire the row tap and the slide-out menu button to view-model commands. Busy requests from the
 * view model reach OnBusyChangedInteraction, which toggles the spinner and the list passed in
 * through ParentCalledCreateBindings. That method should therefore run before any busy request
 * arrives.
 */
using System.Drawing;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using Android.Views;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Plugin.Color.Platforms.Android.Binding;
using MvvmCross.ViewModels;
using Color = Android.Graphics.Color;

#nullable enable

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.ApplicationManagement
{
    [Register("pelmerel.mobile.deltamasterlight.ui.applicationmanagement.applicationentrycell")]
    public class ApplicationEntryCell : SlidableButtonMenuMvxViewHolder
    {
        /// <summary>
        /// Four density-independent pixels, converted to pixels once and shared by every instance.
        /// </summary>
        private static readonly float Inset = Commons.Util.GetPxFromDp(4);

        private bool _isBusy;
        /// <summary>
        /// The setter mirrors the flag onto the spinner. Gone rather than Invisible means the idle
        /// spinner takes no layout space.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                if (value)
                {
                    _activityIndicator.Visibility = ViewStates.Visible;
                }
                else
                {
                    _activityIndicator.Visibility = ViewStates.Gone;
                }
            }
        }

        private LinearLayout? _buttonLayout;
        private DeltaTextView? _nameLabel;
        private DeltaTextView? _lastUpdateLabel;
        private DeltaTextView? _infoLabel;
        private ImageView _offlineDataImage;
        private TextView _updateAvailableTextView;

        private LinearLayout? _selectionView;

        private ActivityIndicatorView? _activityIndicator;
        private DeltaMvxRecyclerView? _recyclerView;
        private IMvxInteraction<bool>? _busyChangedInteraction;

        /// <summary>
        /// The setter detaches the handler from the previous interaction before attaching it to the
        /// new one. A recycled cell rebound to another entry therefore stops reacting to the old
        /// entry's busy requests. Assigning null only detaches.
        /// </summary>
        public IMvxInteraction<bool>? BusyChangedInteraction
        {
            get => _busyChangedInteraction;
            set
            {
                if (_busyChangedInteraction != null)
                    _busyChangedInteraction.Requested -= OnBusyChangedInteraction;

                _busyChangedInteraction = value;

                if (_busyChangedInteraction != null)
                    _busyChangedInteraction.Requested += OnBusyChangedInteraction;
            }
        }

        /// <summary>
        /// View lookup happens immediately. Binding is deferred through DelayBind because every
        /// binding source reads DataContext, which is only set when the adapter binds the row.
        /// </summary>
        public ApplicationEntryCell(View itemView, IMvxAndroidBindingContext context)
            : base(itemView, context)
        {
            CreateLayout(itemView);
            this.DelayBind(CreateBindings);
        }

        /// <summary>
        /// All lookups start from the card container. The name and last-update labels use the
        /// regular typeface and the info label the light one.
        /// </summary>
        private void CreateLayout(View itemView)
        {
            _buttonLayout = itemView.FindViewById<LinearLayout>(Resource.Id.applicationCardContainer);
            _nameLabel = _buttonLayout.FindViewById<DeltaTextView>(Resource.Id.applicationNameTextView);
            _nameLabel.Typeface = CommonViews.Ui.GetTypefaceByFontName(CommonViews.Ui.RegularTypeFaceName);

            _lastUpdateLabel = _buttonLayout.FindViewById<DeltaTextView>(Resource.Id.lastUpdateTextView);
            _lastUpdateLabel.Typeface = CommonViews.Ui.GetTypefaceByFontName(CommonViews.Ui.RegularTypeFaceName);

            _infoLabel = _buttonLayout.FindViewById<DeltaTextView>(Resource.Id.infoTextView);
            _infoLabel.Typeface = CommonViews.Ui.GetTypefaceByFontName(CommonViews.Ui.LightTypeFaceName);

            _selectionView = _buttonLayout.FindViewById<LinearLayout>(Resource.Id.selectionView);

            _offlineDataImage = _buttonLayout.FindViewById<ImageView>(Resource.Id.offlineDataImage);
            _activityIndicator = _buttonLayout.FindViewById<ActivityIndicatorView>(Resource.Id.activityIndicatorView);

            _updateAvailableTextView = _buttonLayout.FindViewById<TextView>(Resource.Id.updateAvailableTextView);
        }

        private void CreateBindings()
        {
            // Every source expression casts the TreeItem's ModelObject to ApplicationEntryVm, so
            // this holder suits only tree items that carry that view model.
            var set = this.CreateBindingSet<ApplicationEntryCell, TreeItem>();

            // IsSelected is converted to a colour, so a selected entry's name is drawn in a
            // different text colour.
            set.Bind(_nameLabel).For(l => l.BindTextColor()).To(vm => ((ApplicationEntryVm)vm.ModelObject).IsSelected).WithConversion<BoolToColorConverter>();
            set.Bind(_offlineDataImage).For(c => c.Visibility).To(vm => ((ApplicationEntryVm)vm.ModelObject).IsOfflineIndicatorVisible).WithConversion<BoolToVisibilityConverter>();
            // One-way with a null fallback: when the source cannot be resolved the property
            // becomes null, and the setter then unsubscribes from any earlier interaction.
            set.Bind(this).For(view => view.BusyChangedInteraction).To(vm => ((ApplicationEntryVm)vm.ModelObject).BusyChangedInteraction).WithFallback(null).OneWay();
            set.Bind(_selectionView).For(tap => tap.BindClick()).To(vm => ((ApplicationEntryVm)vm.ModelObject).SelectCommand);

            set.Bind(_nameLabel).To(vm => ((ApplicationEntryVm)vm.ModelObject).Name);
            set.Bind(_lastUpdateLabel).To(vm => ((ApplicationEntryVm)vm.ModelObject).LastUpdateInfo);
            set.Bind(_infoLabel).To(vm => ((ApplicationEntryVm)vm.ModelObject).Info);

            // The slide-out menu button runs DeleteOfflineDataCommand, shows DeleteText and is
            // visible only while IsOfflineAvailable is true.
            set.Bind(this).For(view => view.MenuButtonClickCommand).To(vm => ((ApplicationEntryVm)vm.ModelObject).DeleteOfflineDataCommand);
            set.Bind(MenuButton).For(button => button.Text).To(vm => ((ApplicationEntryVm)vm.ModelObject).DeleteText);
            set.Bind(MenuButton).For(button => button.Visibility).To(vm => ((ApplicationEntryVm)vm.ModelObject).IsOfflineAvailable).WithConversion<BoolToVisibilityConverter>();
            set.Bind(_updateAvailableTextView).For(view => view.Visibility).To(vm => ((ApplicationEntryVm)vm.ModelObject).IsUpdateAvailable).WithConversion<BoolToVisibilityConverter>();

            set.Apply();
        }

        /// <summary>
        /// Keeps the list so that busy requests can enable or disable it.
        /// </summary>
        internal void ParentCalledCreateBindings(DeltaMvxRecyclerView recyclerView)
        {
            _recyclerView = recyclerView;
        }


        /// <summary>
        /// A true value shows the spinner and disables the whole list, so other rows cannot be used
        /// while this entry is working. A false value reverses both.
        /// </summary>
        private void OnBusyChangedInteraction(object? sender, MvxValueEventArgs<bool> e)
        {
            IsBusy = e.Value;
            _recyclerView.Enabled = !e.Value;
        }

        /// <summary>
        /// Empty override: this cell has no edit state to close before reuse.
        /// </summary>
        protected override void BeforeResetView(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder? currentViewHolder) { }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the property unsubscribes the handler, so the view model's interaction
                // no longer references this holder once it is disposed.
                BusyChangedInteraction = null;
            }
            base.Dispose(disposing);
        }
    }
}
