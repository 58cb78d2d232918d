/*
 * Shows or hides a loading indicator in a recycler view row according to the busy flag of the
 * row's model object. The constructor looks up the indicator view in the inflated row and defers
 * binding until a data context exists. The binding copies IsBusy from the item's
 * ActivityIndicatorVm onto the cell's IsBusy, whose setter switches the indicator's visibility.
 */
using Android.Runtime;
using Android.Util;
using Android.Views;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.ApplicationManagement
{
    [Register("pelmerel.mobile.deltamasterlight.ui.applicationmanagement.activityindicatorcell")]
    public class ActivityIndicatorCell : TypedMvxRecyclerViewHolder<TreeItem>
    {
        private bool _isBusy;

        private ActivityIndicatorView _activityIndicator;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                if (value)
                {
                    // Gone rather than Invisible removes the indicator from layout, so an idle row
                    // takes no space for it.
                    _activityIndicator.Visibility = Android.Views.ViewStates.Visible;
                }
                else
                {
                    _activityIndicator.Visibility = Android.Views.ViewStates.Gone;
                }
            }
        }


        public ActivityIndicatorCell(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            _activityIndicator = itemView.FindViewById<ActivityIndicatorView>(Resource.Id.activityIndicator);
            // CreateBindings runs once a data context is available, not here in the constructor.
            this.DelayBind(CreateBindings);
        }

        void CreateBindings()
        {
            var set = this.CreateBindingSet<ActivityIndicatorCell, TreeItem>();
            // ModelObject must be an ActivityIndicatorVm; the cast throws for any other model
            // type.
            set.Bind(this).For(v => v.IsBusy).To(vm => ((Core.Ui.ApplicationManagement.ActivityIndicatorVm)vm.ModelObject).IsBusy);
            set.Apply();
        }
    }
}
