/*
 * Shows the server settings screen as a fragment inside the settings host. It inflates its layout,
 * sets up a list of setting items, the app bar title, save and close icons and a busy spinner, and
 * binds them to ServerSettingVm. CreateLayout must fill the view fields before CreateBindings
 * reads them. When the host activity forwards a back press, this fragment runs the same
 * CloseCommand as the close icon.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Server;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings.Server;

/// <summary>
/// The arguments give the host view model type, the frame the fragment is placed in, true to add it
/// to the back stack, and the enter, exit, pop-enter and pop-exit animations.
/// </summary>
[MvxFragmentPresentation(typeof(Core.Ui.Settings.SettingsVm), Resource.Id.settingsMainFrame, true,
    Resource.Animation.slide_in_from_top, Resource.Animation.slide_out_from_top, Resource.Animation.slide_in_from_right, Resource.Animation.slide_out_from_left)]
public class ServerSettingView : MvxFragment<ServerSettingVm>, IOnBackPressedFragment
{
    private MvxRecyclerView? _buttonList;
    private DividerItemDecoration? _divider;
    private DeltaTextView? _serverSettingsAppBarText;
    private ImageView? _serverSettingsAppBarSave;
    private ImageView? _serverSettingsAppBarClose;
    private ProgressBar? _progressBar;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        base.OnCreateView(inflater, container, savedInstanceState);
        // The view returned to Android comes from BindingInflate, not from the base call, so the
        // layout is inflated through this fragment's binding context.
        var view = this.BindingInflate(Resource.Layout.server_settings_appbar_layout, null);

        CreateLayout(view);
        CreateBindings();

        return view;
    }

    private void CreateLayout(View inflatedView)
    {
        _buttonList = inflatedView.FindViewById<MvxRecyclerView>(Resource.Id.serverSettingsList)!;

        _buttonList.SetLayoutManager(new LinearLayoutManager(Application.Context));
        // The adapter is given the fragment's binding context, and the template selector chooses
        // the layout for each item.
        _buttonList.SetAdapter(new SettingsListItemAdapter((BindingContext as IMvxAndroidBindingContext)!) { ItemTemplateSelector = new SettingsListItemTemplateSelector() });
        _buttonList.SetItemAnimator(new DefaultItemAnimator());
        _divider = new DividerItemDecoration(_buttonList?.Context, DividerItemDecoration.Vertical);
        _divider.Drawable = ContextCompat.GetDrawable(Application.Context, Resource.Drawable.horizontal_divider)!;
        _buttonList.AddItemDecoration(_divider);

        _serverSettingsAppBarText = inflatedView.FindViewById<DeltaTextView>(Resource.Id.serverSettingsAppBarText);

        _serverSettingsAppBarText.Typeface = CommonViews.Ui.MediumTypeFace;
        _serverSettingsAppBarSave = inflatedView.FindViewById<ImageView>(Resource.Id.serverSettingsAppBarSaveButton);
        _serverSettingsAppBarClose = inflatedView.FindViewById<ImageView>(Resource.Id.serverSettingsAppBarCloseButton);

        _progressBar = inflatedView.FindViewById<ProgressBar>(Resource.Id.serverSettingsActivityIndicator);
        // Context is non-null here because the fragment is creating its view.
        _progressBar.IndeterminateTintList = ContextCompat.GetColorStateList(Context!, Resource.Color.colorMainPivot);
    }

    private void CreateBindings()
    {
        var bindingSet = this.CreateBindingSet<ServerSettingView, ServerSettingVm>();

        // recycler view
        bindingSet.Bind(_buttonList!).For(view => view.ItemsSource).To(vm => vm.Items);

        // The title text follows vm.Title, and the save and close icons run view model commands on
        // click.
        bindingSet.Bind(_serverSettingsAppBarText!).To(vm => vm.Title);

        bindingSet.Bind(_serverSettingsAppBarSave!).For(view => view.BindClick()).To(vm => vm.SaveCommand);

        bindingSet.Bind(_serverSettingsAppBarClose!).For(view => view.BindClick()).To(vm => vm.CloseCommand);

        // The spinner is shown only while IsBusy is true.
        bindingSet.Bind(_progressBar!)
               .For(v => v.BindVisible())
               .To(vm => vm.IsBusy);

        // No binding takes effect until Apply is called.
        bindingSet.Apply();
    }

    public void OnBackPressed()
    {
        // Closing goes through the view model instead of a plain fragment pop, so a back press
        // acts like tapping the close icon.
        ViewModel.CloseCommand.Execute();
    }
}
