/*
 * Base for dialog fragments whose view comes from a layout id that each subclass supplies.
 * OnCreateView still runs the MvvmCross base, then inflates that layout through the fragment's
 * binding context so its bindings attach to the view model.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common
{
    /// <summary>
    /// Dialog fragment whose content is its FragmentLayoutId, inflated through the binding context.
    /// </summary>
    public abstract class BaseDialogFragment<T> : MvxDialogFragment<T> where T : class, IMvxViewModel
    {
        protected BaseDialogFragment()
        {
        }

        protected BaseDialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected abstract int FragmentLayoutId { get; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base's result is discarded; only the bound inflation of FragmentLayoutId is
            // returned.
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(FragmentLayoutId, null);
        }
    }
}
