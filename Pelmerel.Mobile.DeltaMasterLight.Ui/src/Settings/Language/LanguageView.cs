/*
 * Language settings page. It shows the view model's Items in a vertical list with dividers and
 * closes through CloseCommand from the back arrow or the back key. When the view model raises its
 * SystemSettingsInteraction, it opens the system's app details settings screen. The interaction
 * arrives through a binding onto the fragment's own property, whose setter moves the event
 * subscription from the old interaction object to the new one. CreateLayout fills the fields
 * before CreateBindings binds them, so that order must be kept.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Language;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Application = Android.App.Application;
using DividerItemDecoration = AndroidX.RecyclerView.Widget.DividerItemDecoration;
using DefaultItemAnimator = AndroidX.RecyclerView.Widget.DefaultItemAnimator;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using Android.Content;
using Android.Net;
using ActivityNet = Android.App.Activity;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings.Language
{
    /// <summary>
    /// Shown in the settings host's fragment frame and added to the back stack, like the other
    /// settings pages.
    /// </summary>
    [MvxFragmentPresentation(typeof(SettingsVm), Resource.Id.settingsFragmentFrame, true, Resource.Animation.mvx_framework_default_app_exit_anim, Resource.Animation.mvx_framework_default_app_pop_exit_anim, Resource.Animation.mvx_framework_default_app_enter_anim, Resource.Animation.mvx_framework_default_app_pop_enter_anim)]
    public class LanguageView : MvxFragment<LanguageSettingsVm>, IOnBackPressedFragment
    {
        private MvxRecyclerView _buttonList;
        private DividerItemDecoration _divider;
        private DeltaTextView _appBarText;
        private ImageView _appBarBackButton;
        /// <summary>
        /// Holds the interaction the handler is currently subscribed to; null means no handler is
        /// attached.
        /// </summary>
        private IMvxInteraction? _systemSettingsInteraction;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.view_settings_language, null);
            CreateLayout(view);
            CreateBindings();
            return view;
        }

        void CreateLayout(View inflatedView)
        {
            _appBarText = inflatedView.FindViewById<DeltaTextView>(Resource.Id.languageAppBarText)!;
            _appBarText.Typeface = CommonViews.Ui.MediumTypeFace!;
            _appBarText.Text = Strings.Language;

            _appBarBackButton = inflatedView.FindViewById<ImageView>(Resource.Id.languageAppBarButton)!;
            _appBarBackButton.SetImageResource(Resource.Drawable.back_arrow);

            _buttonList = inflatedView.FindViewById<MvxRecyclerView>(Resource.Id.languageList)!;

            _buttonList.SetLayoutManager(new LinearLayoutManager(Application.Context, LinearLayoutManager.Vertical, false));
            // Rows share the fragment's binding context, and the template selector chooses the row
            // layout for each item.
            _buttonList.SetAdapter(new SettingsListItemAdapter((BindingContext as IMvxAndroidBindingContext)!)
            {
                ItemTemplateSelector = new SettingsListItemTemplateSelector(),
            });
            _buttonList.SetItemAnimator(new DefaultItemAnimator());

            _divider = new DividerItemDecoration(_buttonList?.Context, LinearLayoutManager.Vertical);
            _divider.Drawable = ContextCompat.GetDrawable(Application.Context, Resource.Drawable.divider);
            _buttonList.AddItemDecoration(_divider);
        }

        void CreateBindings()
        {
            var bindingSet = this.CreateBindingSet<LanguageView, LanguageSettingsVm>();
            
            bindingSet.Bind(_buttonList)
                .For(view => view.ItemsSource)
                .To(vm => vm.Items);
            
            bindingSet.Bind(_appBarBackButton)
                .For(view => view.BindClick())
                .To(vm => vm.CloseCommand);
            
            // Binding onto the fragment's own property is how the view model's interaction object
            // reaches the setter below, which wires up the event.
            bindingSet.Bind(this)
                .For(v => v.SystemSettingsInteraction)
                .To(vm => vm.SystemSettingsInteraction);

            bindingSet.Apply();
        }

        public void OnBackPressed()
        {
            // The null-conditional call makes a back press before a view model is attached do
            // nothing.
            ViewModel?.CloseCommand.Execute();
        }

        public IMvxInteraction? SystemSettingsInteraction
        {
            get => _systemSettingsInteraction;
            set
            {
                // Unsubscribing from the previous object first keeps exactly one handler. Without
                // it, a replaced interaction would still open settings when raised. Setting the
                // same object twice also ends with one handler, not two.
                if (_systemSettingsInteraction != null)
                {
                    _systemSettingsInteraction.Requested -= SystemSettingsInteractionOnRequested;
                }
                
                _systemSettingsInteraction = value;

                // A null value only clears the subscription.
                if (_systemSettingsInteraction != null)
                {
                    _systemSettingsInteraction.Requested += SystemSettingsInteractionOnRequested;
                }
            }
        }

        private void SystemSettingsInteractionOnRequested(object sender, EventArgs e)
        {
            // The package URI built from this app's package name makes the settings activity open
            // this app's own details page rather than a general list.
            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
            var uri = Android.Net.Uri.FromParts("package", Application.Context.PackageName, null);
            intent.SetData(uri);
            // Started from the fragment, so the fragment must be attached to an activity when the
            // event fires.
            StartActivity(intent);
        }
    }
}
