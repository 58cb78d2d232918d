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
    /// Fragment whose view is its FragmentLayoutId, inflated through the binding context so the
    /// layout's MvxBind attributes are bound to the view model.
    /// </summary>
    public abstract class BaseFragment<T> : MvxFragment<T> where T : class, IMvxViewModel
    {
        protected BaseFragment()
        {
        }

        protected BaseFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected abstract int FragmentLayoutId { get; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflated without a parent; the fragment manager attaches the returned view.
            return this.BindingInflate(FragmentLayoutId, null);
        }
    }
}
