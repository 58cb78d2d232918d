/*
 * Activity that lists structure filters in a recycler view fed from StructureFiltersVm.Entries,
 * with swipe handling and a close button bound to CloseCommand. OnCreate first sets the opening
 * transition on desktop devices. CreateLayout then runs the base setup, inflates the layout and
 * configures the list, and CreateBindings connects the list and the button to the view model. On
 * desktop the status bar is transparent and opening and closing play slide animations; other
 * devices use the primary colour for the status bar.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using MvvmCross.DroidX.RecyclerView;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using AndroidX.RecyclerView.Widget;
using AndroidX.Core.Content;
using Android.Views;
using Pelmerel.Mobile.Commons.Core.Device;
using static Pelmerel.Mobile.Commons.Util;
using MvvmCross;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.StructureFilter
{
    [Activity(Label = "StructureFilters", Theme = "@style/Theme.FragmentActivity")]
    [Register("pelmerel.mobile.deltamasterlight.ui.structurefilter.structurefiltersview")]
    public class StructureFiltersView : BaseFragmentActivity<Core.Ui.StructureFilter.StructureFiltersVm>
    {
        readonly DeviceIdiom _deviceIdiom = Mvx.IoCProvider.Resolve<DeviceInfo>().Idiom;

        private DeltaTextView _structureFilterAppBarText;
        private DividerItemDecoration _divider;
        private MvxRecyclerView _buttonList;
        private ImageButton _settingsAppBarButton;

        ItemTouchHelper _itemTouchHelper;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The transition is overridden before base.OnCreate, which runs inside CreateLayout.
            // slide_in_left animates this activity in, and slide_out_left_long animates the
            // activity it covers.
            if(_deviceIdiom == DeviceIdiom.Desktop)
            {
                if (OperatingSystem.IsAndroidVersionAtLeast((int)BuildVersionCodes.UpsideDownCake))
                    OverrideActivityTransition(OverrideTransition.Open, Resource.Animation.slide_in_left, Resource.Animation.slide_out_left_long);
                else
#pragma warning disable CA1422
                    OverridePendingTransition(Resource.Animation.slide_in_left, Resource.Animation.slide_out_left_long);
#pragma warning restore CA1422
            }

            CreateLayout(savedInstanceState);
            CreateBindings();
        }

        private void CreateLayout(Bundle savedInstanceState)
        {
            // Base activity setup runs here rather than at the top of OnCreate, so it comes after
            // the desktop transition override and before the content view is set.
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.view_structurefilters);

            _structureFilterAppBarText = FindViewById<DeltaTextView>(Resource.Id.view_structurefilters_appbar_name_label);
            _structureFilterAppBarText.Text = Strings.Filter;
            _structureFilterAppBarText.Typeface = CommonViews.Ui.MediumTypeFace;

            _settingsAppBarButton = FindViewById<ImageButton>(Resource.Id.view_structurefilters_appbar_close_button);

            _buttonList = FindViewById<MvxRecyclerView>(Resource.Id.view_structurefilters_list);
            _buttonList.SetLayoutManager(new PreFetchingLayoutManager(Application.Context));

            // SwipeDeleteHelper takes the list as a TouchDownXCoordinateMvxRecyclerView. The
            // layout must declare that type, because with the as cast any other list type is
            // passed as null.
            _itemTouchHelper = new ItemTouchHelper(new SwipeDeleteHelper(_buttonList as TouchDownXCoordinateMvxRecyclerView));
            _itemTouchHelper.AttachToRecyclerView(_buttonList);


            _buttonList.SetItemAnimator(new DefaultItemAnimator());
            _divider = new DividerItemDecoration(_buttonList.Context, DividerItemDecoration.Vertical);
            // The divider's default drawable is replaced with the app's divider resource before
            // the decoration is added to the list.
            _divider.Drawable = ContextCompat.GetDrawable(Application.Context, Resource.Drawable.divider);
            _buttonList.AddItemDecoration(_divider);
            // The adapter shares the activity's binding context, and ItemTemplateId names the row
            // layout each item is inflated from.
            _buttonList.Adapter = new StructureFiltersTableViewSourceAdapter(BindingContext as IMvxAndroidBindingContext);
            _buttonList.ItemTemplateId = Resource.Layout.view_structurefilter_entry;
        }

        private void DialogOnKeyPress(object sender, DialogKeyEventArgs e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                ViewModel.CloseCommand.Execute();   
            }
            e.Handled = false;
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<StructureFiltersView, Core.Ui.StructureFilter.StructureFiltersVm>();
            set.Bind(_buttonList).For(view => view.ItemsSource)
                              .To(vm => vm.Entries);
            set.Bind(_settingsAppBarButton).For(view => view.BindClick())
                                           .To(vm => vm.CloseCommand);
            set.Apply();
        }

        protected override Android.Graphics.Color GetStatusBarColor()
        {
            // Non-desktop devices get the colorPrimary resource, wrapped from its packed ARGB int
            // into a Color; desktop stays transparent.
            if (_deviceIdiom != DeviceIdiom.Desktop)
                return new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.colorPrimary));
            else
                return Android.Graphics.Color.Transparent;
                
        }

        public override void Finish()
        {
            // Mirrors the opening transition: base.Finish runs first, then on desktop there is no
            // enter animation and the long left slide-out. The pre-API 34 call stays behind the
            // CA1422 suppression.
            base.Finish();
            if (_deviceIdiom == DeviceIdiom.Desktop)
            {
                if (OperatingSystem.IsAndroidVersionAtLeast((int)BuildVersionCodes.UpsideDownCake))
                    OverrideActivityTransition(OverrideTransition.Close, 0, Resource.Animation.slide_out_left_long);
                else
#pragma warning disable CA1422
                    OverridePendingTransition(0, Resource.Animation.slide_out_left_long);
#pragma warning restore CA1422
            }
        }
    }
}
