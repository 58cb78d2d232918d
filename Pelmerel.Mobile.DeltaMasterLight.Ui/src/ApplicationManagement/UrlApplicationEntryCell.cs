/*
 * Android view holder for the row of a web application. It finds the card container and the name
 * label in the inflated item view, sets the label's typeface, and binds the card's click and the
 * label's text to the UrlApplicationEntryVm inside the row's TreeItem. Unlike the server and
 * local-applications rows, it has no expansion state.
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
    /// Row of a web application of a server; a tap opens its address in the browser.
    /// </summary>
    [Register("pelmerel.mobile.deltamasterlight.ui.applicationmanagement.urlapplicationentrycell")]
    public class UrlApplicationEntryCell : TypedMvxRecyclerViewHolder<TreeItem>
    {
        /// <summary>
        /// Kept as a field because this class does not derive from ExpandableEntryCell and so has
        /// no inherited card container.
        /// </summary>
        private readonly LinearLayout _cardContainer;
        private readonly DeltaTextView _nameLabel;

        public UrlApplicationEntryCell(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            _cardContainer = itemView.FindViewById<LinearLayout>(Resource.Id.urlApplicationCardContainer)!;
            _nameLabel = _cardContainer.FindViewById<DeltaTextView>(Resource.Id.urlApplicationNameTextView)!;
            _nameLabel.Typeface = CommonViews.Ui.RegularTypeFace;

            // Delayed until a data context exists, because both bindings cast ModelObject to
            // UrlApplicationEntryVm.
            this.DelayBind(CreateBindings);
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<UrlApplicationEntryCell, TreeItem>();

            set.Bind(_cardContainer).For(view => view.BindClick()).To(vm => ((UrlApplicationEntryVm)vm.ModelObject).SelectCommand);
            set.Bind(_nameLabel).To(vm => ((UrlApplicationEntryVm)vm.ModelObject).Name);

            set.Apply();
        }
    }
}
