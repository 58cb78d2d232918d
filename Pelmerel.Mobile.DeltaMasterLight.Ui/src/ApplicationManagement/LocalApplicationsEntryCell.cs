/*
 * Android view holder for the header row of the local applications in the tree list. It finds its
 * label and button inside the card container, sets their typefaces, and binds them to the
 * LocalApplicationsEntryVm carried in the row's TreeItem. A tap on the card and a tap on the
 * button go to separate commands. The expansion interaction is bound onto the inherited property,
 * so the card's selected state follows expansion.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;

#nullable enable

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.ApplicationManagement
{
    /// <summary>
    /// Header row of the local applications: a tap expands or collapses them, its button creates a
    /// new one from a template.
    /// </summary>
    [Register("pelmerel.mobile.deltamasterlight.ui.applicationmanagement.localapplicationsentrycell")]
    public class LocalApplicationsEntryCell : ExpandableEntryCell
    {
        private readonly DeltaTextView _nameLabel;
        private readonly Button _newButton;

        public LocalApplicationsEntryCell(View itemView, IMvxAndroidBindingContext context) : base(itemView, context, Resource.Id.localApplicationsCardContainer)
        {
            _nameLabel = CardContainer.FindViewById<DeltaTextView>(Resource.Id.localApplicationsNameTextView)!;
            _nameLabel.Typeface = CommonViews.Ui.MediumTypeFace;
            _newButton = CardContainer.FindViewById<Button>(Resource.Id.localApplicationsNewButton)!;
            _newButton.Typeface = CommonViews.Ui.RegularTypeFace;

            // Delayed until a data context exists, because every binding path casts ModelObject to
            // LocalApplicationsEntryVm.
            this.DelayBind(CreateBindings);
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<LocalApplicationsEntryCell, TreeItem>();

            // A tap anywhere on the card runs the select command, which is separate from the
            // button's create command.
            set.Bind(CardContainer).For(view => view.BindClick()).To(vm => ((LocalApplicationsEntryVm)vm.ModelObject).SelectCommand);
            set.Bind(_nameLabel).To(vm => ((LocalApplicationsEntryVm)vm.ModelObject).Name);
            set.Bind(_newButton).For(button => button.Text).To(vm => ((LocalApplicationsEntryVm)vm.ModelObject).NewButtonText);
            set.Bind(_newButton).For(button => button.BindClick()).To(vm => ((LocalApplicationsEntryVm)vm.ModelObject).CreateApplicationCommand);
            // One-way with a null fallback: if the path cannot be resolved, the property becomes
            // null, which detaches the handler from the previous entry's interaction.
            set.Bind(this).For(view => view.ExpansionChangedInteraction).To(vm => ((LocalApplicationsEntryVm)vm.ModelObject).ExpansionChangedInteraction).WithFallback(null).OneWay();

            set.Apply();
        }
    }
}
