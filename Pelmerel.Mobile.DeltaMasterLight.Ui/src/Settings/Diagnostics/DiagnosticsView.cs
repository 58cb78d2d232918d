/*
 * Settings sub-page that lists diagnostics entries. The fragment inflates its layout with binding
 * support, builds the app bar and a vertical list with dividers, then binds the list to the view
 * model's Items and the back arrow to CloseCommand. CreateLayout must run before CreateBindings,
 * because the bindings target the fields it assigns. The hardware back key goes through
 * OnBackPressed to the same CloseCommand, so both ways out close the page alike.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Diagnostics;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android;
using DividerItemDecoration = AndroidX.RecyclerView.Widget.DividerItemDecoration;
using DefaultItemAnimator = AndroidX.RecyclerView.Widget.DefaultItemAnimator;
using Application = Android.App.Application;
using FragmentManager = Android.App.FragmentManager;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings.Diagnostics
{
    /// <summary>
    /// Presents the fragment in settingsFragmentFrame of the activity hosting SettingsVm and adds
    /// it to the back stack, with the framework's default transition animations.
    /// </summary>
    [MvxFragmentPresentation(typeof(SettingsVm), Resource.Id.settingsFragmentFrame, true, Resource.Animation.mvx_framework_default_app_exit_anim, Resource.Animation.mvx_framework_default_app_pop_exit_anim, Resource.Animation.mvx_framework_default_app_enter_anim, Resource.Animation.mvx_framework_default_app_pop_enter_anim)]
    public class DiagnosticsView : MvxFragment<DiagnosticsVm>, IOnBackPressedFragment
    {
        private MvxRecyclerView _buttonList;
        private DividerItemDecoration _divider;
        private DeltaTextView _diagnosticsAppBarText;
        private ImageView _diagnosticsAppBarButton;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflates with no parent, giving a detached view for the fragment container to
            // attach; BindingInflate lets bindings declared in the layout use this fragment's
            // binding context.
            var view = this.BindingInflate(Resource.Layout.view_settings_diagnostics, null);
            CreateLayout(view);
            CreateBindings();
            return view;
        }

        void CreateLayout(View inflatedView)
        {
            _diagnosticsAppBarText = inflatedView.FindViewById<DeltaTextView>(Resource.Id.diagnosticsAppBarText)!;
            _diagnosticsAppBarText.Typeface = CommonViews.Ui.MediumTypeFace!;
            _diagnosticsAppBarText.Text = Strings.Diagnostics;

            _diagnosticsAppBarButton = inflatedView.FindViewById<ImageView>(Resource.Id.diagnosticsAppBarButton)!;
            _diagnosticsAppBarButton.SetImageResource(Resource.Drawable.back_arrow);

            _buttonList = inflatedView.FindViewById<MvxRecyclerView>(Resource.Id.diagnosticsList)!;

            _buttonList.SetLayoutManager(new LinearLayoutManager(Application.Context, LinearLayoutManager.Vertical, false));
            // The adapter reuses the fragment's binding context and is given a template selector,
            // which chooses the row layout per item.
            _buttonList.SetAdapter(new SettingsListItemAdapter((BindingContext as IMvxAndroidBindingContext)!)
            {
                ItemTemplateSelector = new SettingsListItemTemplateSelector(),
            });
            _buttonList.SetItemAnimator(new DefaultItemAnimator());

            // Draws the divider drawable from resources between the vertical rows, in place of the
            // decoration's default drawable.
            _divider = new DividerItemDecoration(_buttonList?.Context, LinearLayoutManager.Vertical);
            _divider.Drawable = ContextCompat.GetDrawable(Application.Context, Resource.Drawable.divider);
            _buttonList.AddItemDecoration(_divider);
        }

        void CreateBindings()
        {
            var bindingSet = this.CreateBindingSet<DiagnosticsView, DiagnosticsVm>();
            
            // Items feeds the adapter's rows through ItemsSource.
            bindingSet.Bind(_buttonList)
                .For(view => view.ItemsSource)
                .To(vm => vm.Items);

            bindingSet.Bind(_diagnosticsAppBarButton)
                .For(view => view.BindClick())
                .To(vm => vm.CloseCommand);

            bindingSet.Apply();
        }

        public void OnBackPressed()
        {
            ViewModel.CloseCommand.Execute();
        }
    }
}
