using Android.Runtime;
using Android.Views;
using Android.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;

#nullable enable

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.ApplicationManagement
{
    /// <summary>
    /// Header row of the local applications: a tap expands or collapses them, its button creates a
    /// new one from a template.
    /// </summary>
    [Register("pelmerel.mobile.deltamasterlight.ui.applicationmanagement.localapplicationsentrycell")]
    public class LocalApplicationsEntryCell : TypedMvxRecyclerViewHolder<TreeItem>
    {
        private readonly LinearLayout _cardContainer;
        private readonly DeltaTextView _nameLabel;
        private readonly Button _newButton;

        private IMvxInteraction<bool>? _expansionChangedInteraction;

        /// <summary>
        /// The handler moves from the old interaction to the new one when the row is reused.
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

        public LocalApplicationsEntryCell(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            _cardContainer = itemView.FindViewById<LinearLayout>(Resource.Id.localApplicationsCardContainer)!;
            _nameLabel = _cardContainer.FindViewById<DeltaTextView>(Resource.Id.localApplicationsNameTextView)!;
            _nameLabel.Typeface = CommonViews.Ui.MediumTypeFace;
            _newButton = _cardContainer.FindViewById<Button>(Resource.Id.localApplicationsNewButton)!;
            _newButton.Typeface = CommonViews.Ui.RegularTypeFace;

            this.DelayBind(CreateBindings);
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<LocalApplicationsEntryCell, TreeItem>();

            set.Bind(_cardContainer).For(view => view.BindClick()).To(vm => ((LocalApplicationsEntryVm)vm.ModelObject).SelectCommand);
            set.Bind(_nameLabel).To(vm => ((LocalApplicationsEntryVm)vm.ModelObject).Name);
            set.Bind(_newButton).For(button => button.Text).To(vm => ((LocalApplicationsEntryVm)vm.ModelObject).NewButtonText);
            set.Bind(_newButton).For(button => button.BindClick()).To(vm => ((LocalApplicationsEntryVm)vm.ModelObject).CreateApplicationCommand);
            set.Bind(this).For(view => view.ExpansionChangedInteraction).To(vm => ((LocalApplicationsEntryVm)vm.ModelObject).ExpansionChangedInteraction).WithFallback(null).OneWay();

            set.Apply();
        }

        /// <summary>
        /// Expanded local applications show as selected.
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
