/*
 * A fragment that shows the app's top navigation bar over the dashboards screen. It holds a title,
 * a horizontally paged list of dashboards and a row of image buttons. OnCreateView looks up the
 * views, wires the dashboard list's scroll and touch events, and then binds titles, tints, clicks
 * and commands to NavigationBarVm. The view model decides which buttons appear by raising an
 * interaction that carries a flags value. Paging the list reports a drag and then the newly
 * selected dashboard back to the view model. The sparklines button's opacity follows both its
 * command's CanExecute and the bound activation state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.NavigationBar;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common;
using Java.Interop;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Color.Platforms.Android.Binding;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.NavigationBar
{
    /// <summary>
    /// MvvmCross places this fragment in the NavigationBarContainer view when DashboardsVm is
    /// presented. AddToBackStack = false keeps it out of the fragment back stack.
    /// </summary>
    [MvxFragmentPresentation( typeof(DashboardsVm), Resource.Id.NavigationBarContainer, AddToBackStack = false )]
    [Register( "pelmerel.mobile.deltamasterlight.ui.navigationbar.navigationbarview" )]
    public class NavigationBarView : BaseFragment<NavigationBarVm>
    {
        /// <summary>
        /// Title, IsTitleHidden and the bindings read and write this label directly, so they work
        /// only after OnCreateView has assigned it.
        /// </summary>
        private Common.Controls.DeltaTextView               _title;
        private MvvmCross.DroidX.RecyclerView.MvxRecyclerView _dashboardsCollection;
        private DashboardsCollectionAdapter  _dashboardsCollectionAdapter;
        /// <summary>
        /// Raises StartedMoving and Settled for the dashboard list. The handlers are attached in
        /// OnCreateView and detached in Dispose.
        /// </summary>
        private DashboardsCollectionScrollListener _dashboardsCollectionScrollListener;

        /// <summary>
        /// Clicks and tints of the buttons come from bindings. Their visibility changes only in
        /// UpdateButtons.
        /// </summary>
        private ImageButton _applicationManagementButton;
        private ImageButton _shareButton;
        private ImageButton _editButton;
        private ImageButton _okButton;
        private ImageButton _cancelButton;
        private ImageButton _settingsButton;
        private ImageButton _sparklinesButton;

        /// <summary>
        /// A fresh Guid is made in every constructor and added to Instancelist. OnSaveInstanceState
        /// removes it again.
        /// </summary>
        public Guid InstanceId;

        /// <summary>
        /// Each constructor overwrites this, so it refers to the most recently constructed
        /// fragment.
        /// </summary>
        public static NavigationBarView Instance;

        private IMvxInteraction<NavigationBarButtonType> _updateButtonsInteraction;
        public  IMvxInteraction<NavigationBarButtonType> UpdateButtonsInteraction
        {
            get => _updateButtonsInteraction;
            set
            {
                // The old interaction is unsubscribed before the new one is subscribed. Replacing
                // it therefore leaves no handler on the previous object, and reassigning the same
                // object still leaves exactly one subscription.
                if( _updateButtonsInteraction != null )
                {
                    _updateButtonsInteraction.Requested -= OnUpdateButtonsInteraction;
                }

                _updateButtonsInteraction = value;
                if( _updateButtonsInteraction != null )
                {
                    _updateButtonsInteraction.Requested += OnUpdateButtonsInteraction;
                }
            }
        }

        private SparklineActivationState _sparklineActivationState;

        public SparklineActivationState SparklineActivationState
        {
            get => _sparklineActivationState;
            set
            {
                // The setter recomputes the button opacity at once, which needs _sparklinesButton
                // to have been found already.
                _sparklineActivationState = value;
                UpdateSparklineButtonAlpha();
            }
        }

        /// <summary>
        /// Static list shared by all instances. Each construction appends an id, and each
        /// OnSaveInstanceState removes every entry equal to that instance's id.
        /// </summary>
        public static List<Guid> Instancelist = new List<Guid>();

        private IDisposable   _sparklineCommandCanExecuteSubscription;
        /// <summary>
        /// The delegate is created once in the constructor, so the same handler instance is handed
        /// to every WeakSubscribe call.
        /// </summary>
        private readonly EventHandler<EventArgs> _canExecuteEventHandler;
        private ICommand      _sparklinesCommand;

        private void OnSparklinesCommandCanExecuteChanged( object sender, EventArgs e )
        {
            // Runs whenever the bound command's CanExecute changes, so the dimming tracks whether
            // the command can run.
            UpdateSparklineButtonAlpha();
        }

        public ICommand SparklinesCommand
        {
            get => _sparklinesCommand;
            set
            {
                // Dropping the old subscription first stops a replaced command from still updating
                // this button. Setting it to null means a null command leaves no subscription.
                _sparklineCommandCanExecuteSubscription?.Dispose();
                _sparklineCommandCanExecuteSubscription = null;

                _sparklinesCommand = value;

                if( _sparklinesCommand != null )
                {
                    _sparklineCommandCanExecuteSubscription = _sparklinesCommand.WeakSubscribe( _canExecuteEventHandler );
                }

                // This also runs when the command is null, and then only the activation state
                // decides the opacity.
                UpdateSparklineButtonAlpha();
            }
        }

        public string Title
        {
            get => _title.Text;
            set => _title.Text = value;
        }

        public bool IsTitleHidden
        {
            get => _title.Visibility != ViewStates.Visible;
            // Invisible rather than Gone keeps the title's space in the layout. The getter counts
            // any state other than Visible as hidden.
            set => _title.Visibility = value ? ViewStates.Invisible : ViewStates.Visible;
        }

        protected override int FragmentLayoutId => Resource.Layout.NavigationBarView;

        /// <summary>
        /// Both constructors set this to true. The internal setter lets other code in the assembly
        /// reset it.
        /// </summary>
        public static bool HasInstance { get; internal set; }

        public NavigationBarView()
        {
            HasInstance = true;
            Instance    = this;
            InstanceId  = Guid.NewGuid();
            Instancelist.Add( InstanceId );
            _canExecuteEventHandler = OnSparklinesCommandCanExecuteChanged;
        }

        /// <summary>
        /// The Xamarin runtime uses this constructor when it wraps an existing Java object. It
        /// repeats the registration of the parameterless constructor, so such wrappers also get a
        /// new id.
        /// </summary>
        public NavigationBarView( IntPtr javaReference, JniHandleOwnership transfer ) : base( javaReference, transfer )
        {
            HasInstance = true;
            Instance    = this;
            InstanceId  = Guid.NewGuid();
            Instancelist.Add( InstanceId );
            _canExecuteEventHandler = OnSparklinesCommandCanExecuteChanged;
        }

        public override View OnCreateView( LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState )
        {
            // The base fragment produces the root view. Every lookup below depends on it
            // containing these ids.
            var rootView =  base.OnCreateView( inflater, container, savedInstanceState );

            _title                  = rootView.FindViewById<Common.Controls.DeltaTextView>( Resource.Id.NavigationBarTitle );
            _title.Typeface         = CommonViews.Ui.RegularTypeFace;

            _dashboardsCollection = rootView.FindViewById<MvvmCross.DroidX.RecyclerView.MvxRecyclerView>( Resource.Id.NavigationBarDashboardsCollection );
            _dashboardsCollectionScrollListener = new DashboardsCollectionScrollListener();
            _dashboardsCollectionScrollListener.StartedMoving += OnDashboardsCollectionStartedMoving;
            _dashboardsCollectionScrollListener.Settled       += OnDashboardsCollectionSettled;
            _dashboardsCollection.AddOnScrollListener( _dashboardsCollectionScrollListener );
            _dashboardsCollection.Touch           += DashboardsCollectionOnTouch;
            // The adapter uses the fragment's own binding context, so item views bind through the
            // same context.
            _dashboardsCollectionAdapter          =  new DashboardsCollectionAdapter( BindingContext as IMvxAndroidBindingContext );
            _dashboardsCollection.Adapter         =  _dashboardsCollectionAdapter;
            _dashboardsCollection.ItemTemplateId  =  Resource.Layout.NavigationBarDashboardsCollectionItem;
            // The horizontal layout and PagerSnapHelper make the list settle one full-width
            // dashboard at a time. The Settled handler relies on this when it divides the scroll
            // offset by the width.
            _dashboardsCollection.SetLayoutManager( new LinearLayoutManager( Context, LinearLayoutManager.Horizontal, false ) );
            var snap_helper = new PagerSnapHelper();
            snap_helper.AttachToRecyclerView( _dashboardsCollection );

            _applicationManagementButton        = rootView.FindViewById<ImageButton>( Resource.Id.NavigationBarApplicationManagementBarButton );

            _shareButton    = rootView.FindViewById<ImageButton>( Resource.Id.NavigationBarShareButton );

            _editButton     = rootView.FindViewById<ImageButton>( Resource.Id.NavigationBarEditButton );
            _okButton       = rootView.FindViewById<ImageButton>( Resource.Id.NavigationBarOkButton );
            _cancelButton   = rootView.FindViewById<ImageButton>( Resource.Id.NavigationBarCancelButton );
            _settingsButton = rootView.FindViewById<ImageButton>( Resource.Id.NavigationBarSettingsButton );

            _sparklinesButton  = rootView.FindViewById<ImageButton>( Resource.Id.NavigationBarSparklinesButton );

            var set = this.CreateBindingSet<NavigationBarView, NavigationBarVm>();
            set.Bind( this ).For( v => v.Title ).To( vm => vm.Title );
            // One view model value drives both views. When dashboards are available, the title
            // becomes invisible and the dashboard list is shown in its place.
            set.Bind( this ).For( v => v.IsTitleHidden ).To( vm => vm.AreDashboardsAvailable );

            set.Bind( _dashboardsCollection ).For( v => v.BindVisible() ).To( vm => vm.AreDashboardsAvailable );

            set.Bind( _dashboardsCollectionAdapter )
                .For( v => v.ItemsSource )
                .To( vm => vm.Dashboards );

            // The adapter's text color and font come from the same title properties as the label,
            // so the dashboard names look like the title.
            set.Bind( _dashboardsCollectionAdapter )
                .For( v => v.TextColor )
                .To( vm => vm.TitleFontColor )
                .WithConversion<Common.Converters.ColorToColorConverter>();

	        set.Bind( _dashboardsCollectionAdapter )
	            .For( v => v.TextFont )
	            .To( vm => vm.TitleFont )
				.WithConversion<Common.Converters.RawFontDataToTypefaceConverter>();

            // All six bar buttons except sparklines get their tint from BarButtonColor through the
            // same converter.
            set.Bind( _applicationManagementButton )
                .For( imageView => imageView.ImageTintList )
                .To( vm => vm.BarButtonColor )
                .TwoWay()
                .WithConversion<Common.Converters.TintColorToImageTintList>();

            set.Bind( _shareButton )
                .For( imageView => imageView.ImageTintList )
                .To( vm => vm.BarButtonColor )
                .TwoWay()
                .WithConversion<Common.Converters.TintColorToImageTintList>();

            set.Bind( _okButton )
                .For( imageView => imageView.ImageTintList )
                .To( vm => vm.BarButtonColor )
                .TwoWay()
                .WithConversion<Common.Converters.TintColorToImageTintList>();

            set.Bind( _cancelButton )
                .For( imageView => imageView.ImageTintList )
                .To( vm => vm.BarButtonColor )
                .TwoWay()
                .WithConversion<Common.Converters.TintColorToImageTintList>();

            set.Bind( _editButton )
                .For( imageView => imageView.ImageTintList )
                .To( vm => vm.BarButtonColor )
                .TwoWay()
                .WithConversion<Common.Converters.TintColorToImageTintList>();

            set.Bind( _settingsButton )
                .For( imageView => imageView.ImageTintList )
                .To( vm => vm.BarButtonColor )
                .TwoWay()
                .WithConversion<Common.Converters.TintColorToImageTintList>();

            set.Bind( _sparklinesButton )
                .For( b => b.ImageTintList )
                .To( vm => vm.BarButtonColor )
                .WithConversion<Common.Converters.TintColorToImageTintList>();

            // The drawable comes from the activation state. The property binding below makes the
            // opacity follow that state as well.
            set.Bind( _sparklinesButton )
                .For( v => v.BindDrawableId() )
                .To( vm => vm.SparklineActivationState )
                .WithConversion<Common.Converters.SparklineActivationStateToDrawableConverter>();

            set.Bind( this ).For( v => v.SparklineActivationState ).To( vm => vm.SparklineActivationState );

            // The command is bound into a view property so the view can listen to its
            // CanExecuteChanged. It is also bound separately as the click target.
            set.Bind( this ).For( v => v.SparklinesCommand )
               .To( vm => vm.SparklinesCommand );

            set.Bind( _applicationManagementButton ).For( imageView => imageView.BindClick() )
               .To( vm => vm.ApplicationManagementCommand );

            set.Bind( _shareButton ).For( imageView => imageView.BindClick() )
               .To( vm => vm.ShareCommand );

            set.Bind( _okButton ).For( imageView => imageView.BindClick() )
               .To( vm => vm.OkCommand );

            set.Bind( _cancelButton ).For( imageView => imageView.BindClick() )
               .To( vm => vm.CancelCommand );

            set.Bind( _editButton ).For( imageView => imageView.BindClick() )
               .To( vm => vm.EditCommand );

			set.Bind( _settingsButton ).For( imageView => imageView.BindClick() )
			   .To( vm => vm.SettingsCommand );

            set.Bind( _sparklinesButton ).For( b => b.BindClick() )
               .To( vm => vm.SparklinesCommand );

            // Only flows from view model to view. Assigning the interaction subscribes it, and
            // each request then calls UpdateButtons.
            set.Bind( this ).For( view => view.UpdateButtonsInteraction ).To( vm => vm.UpdateButtonsInteraction ).OneWay();

            set.Bind( _title ).For( label => label.BindTextColor() )
                .To( vm => vm.TitleFontColor )
                .WithConversion<Common.Converters.ColorToColorConverter>();

			set.Bind( _title ).For( label => label.Typeface )
				.To( vm => vm.TitleFont )
				.WithConversion<Common.Converters.RawFontDataToTypefaceConverter>();

            // Apply runs last, after every view has been looked up. Bound values such as
            // SparklineActivationState immediately touch _sparklinesButton.
            set.Apply();
            
            return rootView;
        }

        private void DashboardsCollectionOnTouch( object sender, View.TouchEventArgs e )
        {
            // When a finger lifts while the list is at offset 0, it scrolls back to the first
            // item.
            if( e.Event.Action == MotionEventActions.Up && _dashboardsCollection.ComputeHorizontalScrollOffset() == 0 )
            {
                _dashboardsCollection.ScrollToPosition(0);
            }
            
            // Leaving the event unhandled lets RecyclerView process the touch normally, including
            // scrolling and snapping.
            e.Handled = false;
        }

        private void OnUpdateButtonsInteraction(object sender, MvvmCross.Base.MvxValueEventArgs<NavigationBarButtonType> e)
        {
            UpdateButtons(e.Value);
        }

        /// <summary>
        /// Each flag is tested on its own. A button is Visible when its bit is set and Gone
        /// otherwise, which removes it from the layout. For example, Edit | Settings shows just
        /// those two buttons, and a value of zero hides all seven.
        /// </summary>
        private void UpdateButtons(NavigationBarButtonType buttons)
        {
            _applicationManagementButton.Visibility = ( ( buttons & NavigationBarButtonType.ApplicationManagement ) == NavigationBarButtonType.ApplicationManagement ) ? ViewStates.Visible : ViewStates.Gone;

            _shareButton.Visibility = ( ( buttons & NavigationBarButtonType.Share ) == NavigationBarButtonType.Share ) ? ViewStates.Visible : ViewStates.Gone;
            _editButton.Visibility = ( ( buttons & NavigationBarButtonType.Edit ) == NavigationBarButtonType.Edit ) ? ViewStates.Visible : ViewStates.Gone;
            _okButton.Visibility = ( ( buttons & NavigationBarButtonType.Ok ) == NavigationBarButtonType.Ok ) ? ViewStates.Visible : ViewStates.Gone;
            _cancelButton.Visibility = ( ( buttons & NavigationBarButtonType.Cancel ) == NavigationBarButtonType.Cancel ) ? ViewStates.Visible : ViewStates.Gone;
            _settingsButton.Visibility = ( ( buttons & NavigationBarButtonType.Settings ) == NavigationBarButtonType.Settings ) ? ViewStates.Visible : ViewStates.Gone;
            _sparklinesButton.Visibility = ( ( buttons & NavigationBarButtonType.Sparklines ) == NavigationBarButtonType.Sparklines ) ? ViewStates.Visible : ViewStates.Gone;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // The instance's id is removed before the base class saves its state.
            Instancelist.RemoveAll((x) => x == InstanceId);
            base.OnSaveInstanceState(outState);
        }

        private void OnDashboardsCollectionStartedMoving( object sender, EventArgs args )
        {
            // With fewer than two dashboards there is no other page to move to, so no drag is
            // reported.
            if( ViewModel.Dashboards.Count < 2 )
                return;

            if( ViewModel.DashboardDraggedCommand.CanExecute() )
            {
                ViewModel.DashboardDraggedCommand.Execute();
            }
        }

        private void OnDashboardsCollectionSettled( object sender, EventArgs args )
        {
            // Uses integer division. With a width of 1080, an offset of 2160 gives index 2, the
            // third dashboard, and an offset of 1500 rounds down to 1.
            var selectedIndex = _dashboardsCollection.ComputeHorizontalScrollOffset() / _dashboardsCollection.Width;
            ViewModel.SelectedDashboard = ViewModel.Dashboards[selectedIndex];
        }

        /// <summary>
        /// The checks run in order of precedence. A command that cannot execute gives 0.4 whatever
        /// the state is. Otherwise Deactivated gives 0.6 and any other state gives 1. For example,
        /// Deactivated with CanExecute false ends at 0.4.
        /// </summary>
        private void UpdateSparklineButtonAlpha()
        {
            if( SparklinesCommand != null && !SparklinesCommand.CanExecute( null ) )
            {
                _sparklinesButton.Alpha = 0.4f;
                return;
            }

            // In Deactivated the button is partly dimmed at 0.6. Every other state shows it
            // fully opaque.
            if( SparklineActivationState == SparklineActivationState.Deactivated )
            {
                _sparklinesButton.Alpha = 0.6f;
                return;
            }
            else
            {
                _sparklinesButton.Alpha = 1f;
            }
        }

		protected override void Dispose( bool disposing )
		{
			// When disposing, the touch and scroll handlers and the listener are detached and the
			// CanExecute subscription is disposed. After that, none of them call back into this
			// fragment.
			base.Dispose( disposing );

			if( disposing )
			{
				_dashboardsCollection.Touch -= DashboardsCollectionOnTouch;
                _dashboardsCollectionScrollListener.StartedMoving -= OnDashboardsCollectionStartedMoving;
                _dashboardsCollectionScrollListener.Settled -= OnDashboardsCollectionSettled;
                _dashboardsCollection.RemoveOnScrollListener( _dashboardsCollectionScrollListener );

				_sparklineCommandCanExecuteSubscription?.Dispose();
				_sparklineCommandCanExecuteSubscription = null;
			}
		}
	}
}
