/*
 * Fragment that shows the status bar logos, placed in the FrameContent container of the
 * DashboardsVm host. OnCreateView looks up three image views and binds them to StatusBarVm. The
 * app logo and the default logo share one tint colour, HasCustomLogo switches between the default
 * logo and the custom one, and custom image data reaches the screen through the CustomLogoBitmap
 * property. Every constructed instance records itself in the static Instance and Instancelist
 * fields, and OnSaveInstanceState removes its id from that list again.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui;

using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using MvvmCross.Base;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui
{
    [MvxFragmentPresentation(typeof(DashboardsVm), Resource.Id.FrameContent, false)]
    [Register("pelmerel.mobile.deltamasterlight.ui.statusbarview")]
    public class StatusBarView : BaseFragment<StatusBarVm>
    {
        protected override int FragmentLayoutId => Resource.Layout.view_statusbar;

        private ImageView _deltaAppLogo;
        private ImageView _pelmerelLogo;
        private ImageView _customLogo;

        public Guid InstanceId;

        /// <summary>
        /// Holds the most recently constructed instance, whichever constructor ran; nothing in this
        /// class clears it.
        /// </summary>
        public static StatusBarView Instance = null;

        private Bitmap _customLogoBitmap;

        public Bitmap CustomLogoBitmap
        {
            get => _customLogoBitmap;
            // A null value is stored but leaves whatever image _customLogo already shows. A
            // non-null value is written to _customLogo, so it can only arrive after OnCreateView
            // has found that view, which the binding order there ensures.
            set
            {
                _customLogoBitmap = value;
                if (_customLogoBitmap == null)
                    return;

                _customLogo.SetImageBitmap(value);
            }
        }

        public StatusBarView()
        {
            Instance = this;
            InstanceId = Guid.NewGuid();
            Instancelist.Add(InstanceId);

        } 

        /// <summary>
        /// Used by the Android runtime when it wraps an existing Java object; it registers the
        /// instance exactly like the default constructor.
        /// </summary>
        public StatusBarView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
          : base(javaReference, transfer)
        {
            Instance = this;
            InstanceId = Guid.NewGuid();
            Instancelist.Add(InstanceId);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View layout = base.OnCreateView(inflater, container, savedInstanceState);
            _deltaAppLogo = layout.FindViewById<ImageView>(Resource.Id.view_statusbar_pelmerel_applogo);
            _pelmerelLogo = layout.FindViewById<ImageView>(Resource.Id.view_statusbar_pelmerel_logo);
            _customLogo = layout.FindViewById<ImageView>(Resource.Id.view_statusbar_custom_logo);

            var set = this.CreateBindingSet<StatusBarView, StatusBarVm>();
            set.Bind(_deltaAppLogo).For(imageView => imageView.ImageTintList)
                                   .To(vm => vm.BarDeltaAppLogoColor)
                                   .WithConversion<TintColorToImageTintList>();

            set.Bind(_pelmerelLogo).For(imageView => imageView.ImageTintList)
                                   .To(vm => vm.BarDeltaAppLogoColor)
                                   .WithConversion<TintColorToImageTintList>();
            // When HasCustomLogo is true, the inverted converter hides the default logo and the
            // binding below shows the custom one; when it is false the two swap.
            set.Bind(_pelmerelLogo).For(imageView => imageView.Visibility)
                                   .To(vm => vm.HasCustomLogo)
                                   .WithConversion<BoolToVisibilityInvertedConverter>();
            set.Bind(_customLogo).For(imageView => imageView.Visibility)
                                   .To(vm => vm.HasCustomLogo)
                                   .WithConversion<BoolToVisibilityConverter>();
            // The binding targets the fragment itself, so converted image data goes through the
            // CustomLogoBitmap setter rather than straight to an ImageView.
            set.Bind(this).For(imageView => imageView.CustomLogoBitmap)
                          .To(vm => vm.CustomLogoImage)
                          .WithConversion<RawImageDataToImageViewConverter>();
            set.Apply();




            return layout;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // Once an instance saves its state its id is removed, so the list holds ids of
            // instances that have been constructed but have not yet saved state.
            Instancelist.Remove(InstanceId);
            base.OnSaveInstanceState(outState);
        }

        public static List<Guid> Instancelist = new List<Guid>();
    }
}
