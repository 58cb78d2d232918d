using Android.Runtime;
using Android.Views;
using Android.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;

#nullable enable

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.ApplicationManagement
{
    /// <summary>
    /// Row of a server in the file list: a tap expands or collapses it, and it shows the error
    /// text of the last request and the number of applications with updates.
    /// </summary>
    [Register("pelmerel.mobile.deltamasterlight.ui.applicationmanagement.serverentrycell")]
    public class ServerEntryCell : TypedMvxRecyclerViewHolder<TreeItem>
    {
        private readonly LinearLayout _cardContainer;
        private readonly DeltaTextView _nameLabel;
        private readonly DeltaTextView _infoLabel;
        private readonly DeltaTextView _updatesLabel;

        private IMvxInteraction<bool>? _expansionChangedInteraction;

        /// <summary>
        /// The handler moves from the old interaction to the new one, so a recycled row follows
        /// only the server it shows now.
        /// </summary>
        public IMvxInteraction<bool>? ExpansionChangedInteraction
        {
            get => _expansionChangedInteraction;
            set
            {
                if (_expansionChangedInteraction != null)
                    _expansionChangedInteraction.Requested -= OnExpansionChanged;

                _expansionChangedInteraction = value;

                if (_expansionChangedInteraction != null)
                    _expansionChangedInteraction.Requested += OnExpansionChanged;

                // A new interaction means a new entry: its current state is shown at once.
                _cardContainer.Selected = LastKnownDataContext?.Expanded == true;
            }
        }

        public ServerEntryCell(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            _cardContainer = itemView.FindViewById<LinearLayout>(Resource.Id.serverCardContainer)!;
            _nameLabel = _cardContainer.FindViewById<DeltaTextView>(Resource.Id.serverNameTextView)!;
            _nameLabel.Typeface = CommonViews.Ui.MediumTypeFace;
            _infoLabel = _cardContainer.FindViewById<DeltaTextView>(Resource.Id.serverInfoTextView)!;
            _infoLabel.Typeface = CommonViews.Ui.LightTypeFace;
            _updatesLabel = _cardContainer.FindViewById<DeltaTextView>(Resource.Id.serverUpdatesTextView)!;
            _updatesLabel.Typeface = CommonViews.Ui.RegularTypeFace;

            // Every binding casts ModelObject to ServerEntryVm, so they wait for the data context.
            this.DelayBind(CreateBindings);
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<ServerEntryCell, TreeItem>();

            set.Bind(_cardContainer).For(view => view.BindClick()).To(vm => ((ServerEntryVm)vm.ModelObject).SelectCommand);
            set.Bind(_nameLabel).To(vm => ((ServerEntryVm)vm.ModelObject).Name);
            set.Bind(_infoLabel).To(vm => ((ServerEntryVm)vm.ModelObject).Info);
            set.Bind(_updatesLabel).To(vm => ((ServerEntryVm)vm.ModelObject).AvailableUpdatesCounter).WithConversion<IntegerToStringConverter>();
            set.Bind(_updatesLabel).For(view => view.Visibility).To(vm => ((ServerEntryVm)vm.ModelObject).HasUpdates).WithConversion<BoolToVisibilityConverter>();
            set.Bind(this).For(view => view.ExpansionChangedInteraction).To(vm => ((ServerEntryVm)vm.ModelObject).ExpansionChangedInteraction).WithFallback(null).OneWay();

            set.Apply();
        }

        /// <summary>
        /// An expanded server shows as selected.
        /// </summary>
        private void OnExpansionChanged(object? sender, MvxValueEventArgs<bool> e)
        {
            _cardContainer.Selected = e.Value;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ExpansionChangedInteraction = null;
            }
            base.Dispose(disposing);
        }
    }
}
