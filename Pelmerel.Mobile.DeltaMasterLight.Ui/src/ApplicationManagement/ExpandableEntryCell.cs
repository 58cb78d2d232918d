using Android.Views;
using Android.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using MvvmCross.Base;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;

#nullable enable

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.ApplicationManagement
{
    /// <summary>
    /// Row of the file list that a tap expands or collapses (a server, the local applications);
    /// its card shows as selected while the entry is expanded.
    /// </summary>
    public abstract class ExpandableEntryCell : TypedMvxRecyclerViewHolder<TreeItem>
    {
        private IMvxInteraction<bool>? _expansionChangedInteraction;

        protected ExpandableEntryCell(View itemView, IMvxAndroidBindingContext context, int cardContainerId) : base(itemView, context)
        {
            CardContainer = itemView.FindViewById<LinearLayout>(cardContainerId)!;
        }

        protected LinearLayout CardContainer { get; }

        /// <summary>
        /// The handler moves from the old interaction to the new one, so a recycled row follows
        /// only the entry it shows now.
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
                CardContainer.Selected = LastKnownDataContext?.Expanded == true;
            }
        }

        /// <summary>
        /// An expanded entry shows as selected.
        /// </summary>
        private void OnExpansionChanged(object? sender, MvxValueEventArgs<bool> e)
        {
            CardContainer.Selected = e.Value;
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
