/*
 * Hosts the settings screen as an activity with a list of setting items bound to SettingsVm.Items
 * and an app bar with a close icon. When the device idiom is Desktop, it replaces the default open
 * and close animations with fast fades and makes the status bar transparent. Tapping the close
 * icon or the surrounding frame runs CloseCommand. A back press goes first to the topmost fragment
 * if that fragment implements IOnBackPressedFragment.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.Commons.Core.Device;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding;
using System;
using System.Linq;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Settings;

[Activity(Theme = "@style/Theme.FragmentActivity", Label = "Settings")]
public class SettingsView : BaseFragmentActivity<SettingsVm>
{
    /// <summary>
    /// This value is resolved once, when the activity object is built, so DeviceInfo must already
    /// be registered with the MvvmCross IoC container. OnCreate, GetStatusBarColor and Finish all
    /// branch on it.
    /// </summary>
    private readonly DeviceIdiom _deviceIdiom = MvvmCross.Mvx.IoCProvider.Resolve<DeviceInfo>().Idiom;

    private AndroidX.ConstraintLayout.Widget.ConstraintLayout? _settingsViewFrame;
    private MvxRecyclerView? _buttonList;
    private DividerItemDecoration? _divider;
    private TextView? _settingsAppBarText;
    private ImageView? _settingsAppBarButton;

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        // The open transition is overridden before base.OnCreate. API 34 and later use
        // OverrideActivityTransition, and older versions use OverridePendingTransition, whose
        // CA1422 platform-compatibility warning is suppressed.
        if (_deviceIdiom == DeviceIdiom.Desktop)
        {
            if (OperatingSystem.IsAndroidVersionAtLeast(34))
            {
                OverrideActivityTransition(OverrideTransition.Open, Resource.Animation.fast_fade_in, Resource.Animation.fast_fade_out);
            }
            else
            {
#pragma warning disable CA1422
                OverridePendingTransition(Resource.Animation.fast_fade_in, Resource.Animation.fast_fade_out);
#pragma warning restore CA1422
            }
        }

        base.OnCreate(savedInstanceState);

        SetContentView(Resource.Layout.settings_appbar_layout);

        // CreateLayout must run first because the bindings use the view fields it assigns.
        CreateLayout();
        CreateBindings();
    }

    private void CreateLayout()
    {
        var appBarText = FindViewById<DeltaTextView>(Resource.Id.settingsAppBarText);
        // The title is set once from localized strings and is not bound to the view model.
        appBarText.Text = Core.Localization.Strings.Settings;

        _settingsViewFrame = FindViewById<AndroidX.ConstraintLayout.Widget.ConstraintLayout>(Resource.Id.settingsViewFrame);

        _buttonList = FindViewById<MvxRecyclerView>(Resource.Id.settingsList)!;

        _buttonList.SetLayoutManager(new LinearLayoutManager(Application.Context));
        _buttonList.SetAdapter(new SettingsListItemAdapter((BindingContext as MvvmCross.Platforms.Android.Binding.BindingContext.IMvxAndroidBindingContext)!) { ItemTemplateSelector = new SettingsListItemTemplateSelector() });
        _buttonList.SetItemAnimator(new DefaultItemAnimator());
        _divider = new DividerItemDecoration(_buttonList?.Context, DividerItemDecoration.Vertical);
        _divider.Drawable = ContextCompat.GetDrawable(Application.Context, Resource.Drawable.horizontal_divider)!;
        _buttonList.AddItemDecoration(_divider);

        // This looks up the same app bar text view again to set its typeface.
        _settingsAppBarText = FindViewById<DeltaTextView>(Resource.Id.settingsAppBarText);

        _settingsAppBarText.Typeface = CommonViews.Ui.MediumTypeFace;
        _settingsAppBarButton = FindViewById<ImageView>(Resource.Id.settingsAppBarButton);
    }

    private void CreateBindings()
    {
        var bindingSet = this.CreateBindingSet<SettingsView, SettingsVm>();

        // recycler view
        bindingSet.Bind(_buttonList!).For(view => view.ItemsSource).To(vm => vm.Items);

        bindingSet.Bind(_settingsAppBarButton!).For(view => view.BindClick()).To(vm => vm.CloseCommand);

        // Tapping the frame itself, where no child view takes the click, also closes settings.
        bindingSet.Bind(_settingsViewFrame!).For(v => v.BindClick()).To(vm => vm.CloseCommand);

        bindingSet.Apply();
    }

    /// <summary>
    /// Desktop gets a transparent status bar. Other idioms get the StatusBarColor resource, wrapped
    /// from the packed ARGB int that ContextCompat.GetColor returns.
    /// </summary>
    protected override Android.Graphics.Color GetStatusBarColor() => _deviceIdiom == DeviceIdiom.Desktop ? Color.Transparent : new((int)ContextCompat.GetColor(this, Resource.Color.StatusBarColor));

    public override void Finish()
    {
        // base.Finish runs first, then the close transition is overridden. Below API 34 the enter
        // animation is 0, meaning none, and the leaving activity fades out.
        base.Finish();

        if (_deviceIdiom == DeviceIdiom.Desktop)
        {
            if (OperatingSystem.IsAndroidVersionAtLeast(34))
            {
                OverrideActivityTransition(OverrideTransition.Close, Resource.Animation.fast_fade_in, Resource.Animation.fast_fade_out);
            }
            else
            {
#pragma warning disable CA1422
                OverridePendingTransition(0, Resource.Animation.fast_fade_out);
#pragma warning restore CA1422
            }
        }
    }

    public override void OnBackPressed()
    {
        // There are three cases. If the last fragment implements IOnBackPressedFragment, it
        // handles the press alone. If fragments exist but the last one does not, default back
        // handling runs through the dispatcher. If there are no fragments, CloseCommand runs
        // before default back handling.
        if (SupportFragmentManager.Fragments.Any())
        {
            var pressedFragment = SupportFragmentManager.Fragments.Last() as IOnBackPressedFragment;
            if (pressedFragment != null)
            {
                pressedFragment.OnBackPressed();
                return;
            }

            OnBackPressedDispatcher.OnBackPressed();
            return;
        }

        this.ViewModel.CloseCommand.Execute();
        OnBackPressedDispatcher.OnBackPressed();
    }
}
