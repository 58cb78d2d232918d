/*
 * Android view holder for a server row in the tree list. It finds three labels inside the card
 * container, gives each its own typeface, and binds them to the ServerEntryVm inside the row's
 * TreeItem. The name and info are shown as text, and the update counter as a string whose label is
 * hidden while HasUpdates is false. A tap on the card runs the server's select command, and the
 * expansion interaction is bound to the inherited property.
 */
using Android.Runtime;
using Android.Views;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;

#nullable enable

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.ApplicationManagement
{
    /// <summary>
    /// Row of a server in the file list: a tap expands or collapses it, and it shows the error
    /// text of the last request and the number of applications with updates.
    /// </summary>
    [Register("pelmerel.mobile.deltamasterlight.ui.applicationmanagement.serverentrycell")]
    public class ServerEntryCell : ExpandableEntryCell
    {
        private readonly DeltaTextView _nameLabel;
        private readonly DeltaTextView _infoLabel;
        private readonly DeltaTextView _updatesLabel;

        public ServerEntryCell(View itemView, IMvxAndroidBindingContext context) : base(itemView, context, Resource.Id.serverCardContainer)
        {
            // The medium, light and regular faces set the name, the info and the counter apart.
            _nameLabel = CardContainer.FindViewById<DeltaTextView>(Resource.Id.serverNameTextView)!;
            _nameLabel.Typeface = CommonViews.Ui.MediumTypeFace;
            _infoLabel = CardContainer.FindViewById<DeltaTextView>(Resource.Id.serverInfoTextView)!;
            _infoLabel.Typeface = CommonViews.Ui.LightTypeFace;
            _updatesLabel = CardContainer.FindViewById<DeltaTextView>(Resource.Id.serverUpdatesTextView)!;
            _updatesLabel.Typeface = CommonViews.Ui.RegularTypeFace;

            // Every binding casts ModelObject to ServerEntryVm, so they wait for the data context.
            this.DelayBind(CreateBindings);
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<ServerEntryCell, TreeItem>();

            set.Bind(CardContainer).For(view => view.BindClick()).To(vm => ((ServerEntryVm)vm.ModelObject).SelectCommand);
            set.Bind(_nameLabel).To(vm => ((ServerEntryVm)vm.ModelObject).Name);
            set.Bind(_infoLabel).To(vm => ((ServerEntryVm)vm.ModelObject).Info);
            // The counter label takes two bindings: this one converts the integer to its text, and
            // the next turns HasUpdates into the label's visibility.
            set.Bind(_updatesLabel).To(vm => ((ServerEntryVm)vm.ModelObject).AvailableUpdatesCounter).WithConversion<IntegerToStringConverter>();
            set.Bind(_updatesLabel).For(view => view.Visibility).To(vm => ((ServerEntryVm)vm.ModelObject).HasUpdates).WithConversion<BoolToVisibilityConverter>();
            // With a null fallback, an unresolved path unhooks the inherited handler, so a reused
            // row stops following the previous server.
            set.Bind(this).For(view => view.ExpansionChangedInteraction).To(vm => ((ServerEntryVm)vm.ModelObject).ExpansionChangedInteraction).WithFallback(null).OneWay();

            set.Apply();
        }
    }
}
