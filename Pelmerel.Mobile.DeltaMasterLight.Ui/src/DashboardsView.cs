/*
 * Drives the main dashboard activity: a KPI list, an application-management list that slides over
 * it, a collapsible search header, and status bar and navigation bar fragments whose colours come
 * from their own view models. OnCreate only looks up the fixed views and starts navigation to the
 * two bar view models. The layout and all bindings are built once, on the first assignment of
 * StatusBarHeight. View model values reach the screen through one MvvmCross binding set, and the
 * KPI list shows a buffered copy of VisibleItems kept by an animation binding. Search callbacks
 * from the SearchView go back through commands bound from the search view model. Pending file
 * intents, set by OnResume or by the exported BackdoorPassIntent, are handled by UseIntentIfAny,
 * which also calls DidBecomeActiveAsync.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.CursorAdapter.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;

using Pelmerel.Mobile.Commons.Core.Device;
using Pelmerel.Mobile.Commons.File;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.NavigationBar;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Mvx;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.TemplateSelectors;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard.Sparklines;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Bindings;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Core;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Microsoft.Extensions.Logging;
using MvvmCross.Plugin.Color.Platforms.Android.Binding;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters;
using Google.Android.Material.AppBar;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.File;
using MvvmCross.DroidX;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews;
using Pelmerel.Mobile.DeltaMasterLight.Ui.NavigationBar;
using Google.Android.Material.Snackbar;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Base;
using MvvmCross.ViewModels;
using Java.Interop;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui
{
    /// <summary>
    /// Portrait-only activity; the window resizes for the soft keyboard, and the keyboard starts
    /// hidden.
    /// </summary>
    [Activity(
        Name = "de.pelmerel.dashboard.views.main_view",
        Theme = "@style/AppTheme",
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden)]
    public class DashboardsView : InsetSafeMvxAppCompatActivity<DashboardsVm>,
        AndroidX.AppCompat.Widget.SearchView.IOnQueryTextListener, View.IOnClickListener,
        AndroidX.AppCompat.Widget.SearchView.IOnSuggestionListener
    {
        /// <summary>
        /// Set to the most recently constructed activity in the constructor; Dispose does not reset
        /// it.
        /// </summary>
        public static DashboardsView Instance;

        /// <summary>
        /// Makes the first StatusBarHeight assignment run CreateLayout and CreateBindings; later
        /// assignments skip them.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Registered for locale changes in OnCreate and unregistered in OnDestroy.
        /// </summary>
        private ExitAppReceiver _exitAppReceiver;
        private ImageView _contentConstraintLayout_icon;

        private BaseView _main_frame_topBorder;
        private BaseView _main_frame_bottomBorder;

        private FrameLayout _background;
        /// <summary>
        /// Swallows every touch while it is visible; its visibility is bound to the dashboard's
        /// user-interface lock flag.
        /// </summary>
        private View _interfaceLockView;

        private StatusBarView _statusBarView;
        /// <summary>
        /// Nullable so that a colour bound before the status bar fragment is resolved can be kept
        /// and applied when the fragment appears.
        /// </summary>
        private Color? _statusBarViewBackground;

        /// <summary>
        /// Each read re-checks the cached fragment against StatusBarView.Instance and the last id
        /// in Instancelist. If the static Instance exists but is not the newest id, the cache
        /// becomes null. Otherwise the cache takes Instance and, if it is the newest, gets the
        /// remembered background.
        /// </summary>
        private StatusBarView StatusBar
        {
            get
            {
                if (_statusBarView != StatusBarView.Instance
                    || _statusBarView.InstanceId != StatusBarView.Instancelist.LastOrDefault())
                {
                    if (StatusBarView.Instancelist.Count > 0
                        && StatusBarView.Instance != null
                        && StatusBarView.Instance.InstanceId != StatusBarView.Instancelist.LastOrDefault())
                    {
                        _statusBarView = null;
                    }
                    else
                    {
                        _statusBarView = StatusBarView.Instance;
                        if (_statusBarView != null
                            && _statusBarView.InstanceId == StatusBarView.Instancelist.LastOrDefault())
                        {
                            if (_statusBarViewBackground != null)
                            {
                                // The nested StatusBar read returns at once, because the cache now
                                // equals Instance and carries the last id.
                                StatusBar.View.SetBackgroundColor((Color) _statusBarViewBackground);
                            }
                        }
                    }
                }

                return _statusBarView;
            }
            // A new value gets the remembered background only when no instances are registered or
            // it is the newest one.
            set
            {
                _statusBarView = value;
                if (_statusBarView != null)
                {
                    if (StatusBarView.Instancelist.Count == 0 ||
                        _statusBarView.InstanceId == StatusBarView.Instancelist.LastOrDefault())
                    {
                        if (_statusBarViewBackground != null)
                        {
                            StatusBar.View.SetBackgroundColor((Color) _statusBarViewBackground);
                        }
                    }
                }
            }
        }

        private MvxSwipeRefreshLayout _swipeRefreshLayout;

        /// <summary>
        /// The setter stores the colour before reading StatusBar, so the value survives even if no
        /// fragment resolves yet.
        /// </summary>
        public Color StatusBarViewBackground
        {
            get => (Color) _statusBarViewBackground;
            set
            {
                _statusBarViewBackground = value;
                StatusBar?.View?.SetBackgroundColor((Color) _statusBarViewBackground);
            }
        }

        private DeltaMvxRecyclerView _kpiTableView;

        private KpiTableSourceAdapter _kpiTableAdapter;

        private DeltaMvxRecyclerView _applicationManagementTableView;

        private BaseView _bottomBar;
        private SwipeableSearchView _searchView;
        private AutoCompleteTextView _searchTextView;
        private Button _cancelSearchButton;
        private AppBarLayout _searchHeaderLayout;

        /// <summary>
        /// Provides BufferedCollection, which the KPI list displays in place of VisibleItems
        /// itself.
        /// </summary>
        private AnimatableCollectionBinding<KpisDashboardVm, TreeItem> _animatableGroupBinding;

        private Pelmerel.Mobile.DeltaMasterLight.Ui.NavigationBar.NavigationBarView _navigationBarView;
        private Color? _navigationBarViewBackground;

        /// <summary>
        /// Resolves the same way as StatusBar, but hands the colour and height work to
        /// RefreshNavBar.
        /// </summary>
        private Pelmerel.Mobile.DeltaMasterLight.Ui.NavigationBar.NavigationBarView NavigationBar
        {
            get
            {
                if (_navigationBarView != NavigationBarView.Instance ||
                    _navigationBarView.InstanceId != NavigationBarView.Instancelist.LastOrDefault())
                {
                    if (NavigationBarView.Instancelist.Count > 0 && NavigationBarView.Instance != null &&
                        NavigationBarView.Instance.InstanceId != NavigationBarView.Instancelist.LastOrDefault())
                    {
                        _navigationBarView = null;
                    }
                    else
                    {
                        _navigationBarView = NavigationBarView.Instance;
                        RefreshNavBar();
                    }
                }

                return _navigationBarView;
            }
            set
            {
                _navigationBarView = value;
                RefreshNavBar();
            }
        }

        /// <summary>
        /// Acts only on the newest navigation bar, or on any bar when Instancelist is empty. The
        /// height covers the status bar as well as the bar: for example, a 63 px status bar plus a
        /// 168 px bar dimension gives 231 px.
        /// </summary>
        private void RefreshNavBar()
        {
            if (_navigationBarView != null && (NavigationBarView.Instancelist.Count == 0 ||
                                               _navigationBarView.InstanceId == NavigationBarView.Instancelist
                                                   .LastOrDefault()))
            {
                _navigationBarView.View.LayoutParameters.Height =
                    _statusBarHeight + Resources.GetDimensionPixelSize(Resource.Dimension.pelmerelbar_height);
                if (_navigationBarViewBackground != null)
                {
                    // Reapplies a navigation bar background that arrived through binding before
                    // the view was resolved.
                    _navigationBarView.View.SetBackgroundColor((Color) _navigationBarViewBackground);
                }
            }
        }

        public Color NavigationBarViewBackground
        {
            get => (Color) _navigationBarViewBackground;
            set
            {
                _navigationBarViewBackground = value;
                NavigationBar?.View?.SetBackgroundColor((Color) _navigationBarViewBackground);
            }
        }

        private bool _isBusy;

        /// <summary>
        /// On tablets the value is only stored, with no dialog and no layout change. On phones,
        /// true shows a black-masked loading dialog with empty text and widens the prefetch layout
        /// space, and false reverses both.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                if (Mvx.IoCProvider.Resolve<DeviceInfo>().Idiom == DeviceIdiom.Tablet)
                {
                    return;
                }

                if (value)
                {
                    UserDialogs.Instance.ShowLoading("", MaskType.Black);
                    PreFetchingLayoutManager.SetExtraLargeLayoutSpace();

                    return;
                }

                UserDialogs.Instance.HideLoading();
                PreFetchingLayoutManager.SetNormalLayoutSpace();
            }
        }

        private bool _isStatusBarDark;
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// True requests the light-status-bar appearance, which gives dark status bar icons; false
        /// removes it.
        /// </summary>
        public bool IsStatusBarDark
        {
            get => _isStatusBarDark;
            set
            {
                _isStatusBarDark = value;
                SetStatusBarTextForTheme(value);
            }
        }

        private bool _hidden;

        /// <summary>
        /// Changes the application-management list only when the value differs; Invisible keeps the
        /// list's layout space.
        /// </summary>
        public bool Hidden
        {
            get => _hidden;
            set
            {
                if (_hidden != value)
                {
                    _hidden = value;
                    _applicationManagementTableView.Visibility = _hidden ? ViewStates.Invisible : ViewStates.Visible;
                }
            }
        }

        private int _statusBarHeight;

        /// <summary>
        /// Keeps the largest value seen: assignments of 0, then 63, then 0 leave 63. CreateLayout
        /// has to run before CreateBindings, because the bindings target views that CreateLayout
        /// looks up.
        /// </summary>
        protected override int StatusBarHeight
        {
            get => _statusBarHeight;
            set
            {
                if (_statusBarHeight < value)
                {
                    _statusBarHeight = value;
                }

                if (_initialized)
                {
                    return;
                }

                _initialized = true;

                CreateLayout();
                CreateBindings();
            }
        }

        private Drawable _backgroundDrawable;

        /// <summary>
        /// Writes to the background view found in OnCreate, so this must not be set before OnCreate
        /// has run.
        /// </summary>
        public Drawable BackgroundDrawable
        {
            get => _backgroundDrawable;
            set
            {
                _backgroundDrawable = value;
                _background.Background = value;
            }
        }

        private int _rowToScrollTo;

        /// <summary>
        /// Storing the row also scrolls to it, but only when the row lies below the last visible
        /// row.
        /// </summary>
        public int RowToScrollTo
        {
            get => _rowToScrollTo;
            set
            {
                _rowToScrollTo = value;
                ScrollToRowIfNotVisible(value);
            }
        }

        /// <summary>
        /// The getter always returns false, so every true pushed from the view model starts a new
        /// scroll to the top, and false does nothing.
        /// </summary>
        public bool ShouldScrollToTop
        {
            get => false;
            set
            {
                if (value)
                {
                    ScrollToTop();
                }
            }
        }

#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
        private ILogger _logger;
#pragma warning restore CS0108 // Member hides inherited member; missing new keyword

        /// <summary>
        /// A null navigation service singleton becomes an ArgumentNullException. The logger is
        /// created here so that members called before OnCreate can use it.
        /// </summary>
        public DashboardsView()
        {
            Instance = this;
            _navigationService = Mvx.IoCProvider.GetSingleton<IMvxNavigationService>()
                                 ?? throw new ArgumentNullException(nameof(_navigationService));
            _logger = Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<DashboardsView>();
        }

        /// <summary>
        /// Exported to Java under this name so it can be called on the activity by name. The
        /// argument is split on ";;;": the first part is the cache file name, and the rest is
        /// joined back with ";;;" and base64-decoded. For example, "a;;;b;;;c" gives the file name
        /// "a" and the payload "b;;;c". Needs at least one separator, because Aggregate throws on
        /// an empty sequence.
        /// </summary>
        [Export("BackdoorPassIntent")]
        public void BackdoorPassIntent(string args)
        {
            string splitString = ";;;";
            String[] strings = args.Split(splitString);

            IFileStore fileStore = Mvx.IoCProvider.Resolve<IFileStore>();
            Java.IO.File directory = FilesHelper.GetDocumentCacheDir(ApplicationContext);

            Java.IO.File file = FilesHelper.GenerateFileName(strings[0], directory);

            // A name whose resolved path leaves the cache directory is logged and dropped without
            // writing anything.
            if (file != null && !IsInsideDirectory(file, directory))
            {
                _logger.LogError("Rejected cache file name outside of the document cache directory");
                return;
            }

            if (file != null)
            {
                string path = file.AbsolutePath;
                _logger.LogDebug("cache file path: {Path}", path);

                byte[] bytes = Convert.FromBase64String(strings.Skip(1)
                    .Aggregate((p, n) => p + splitString + n));

                System.IO.File.WriteAllBytes(path, bytes);

                // The written file is put into the shared pending intent, with its absolute path
                // as the "path" extra, and then processed at once by UseIntentIfAny.
                SplashActivity.FileIntent = new Intent(Intent.ActionOpenDocument);
                SplashActivity.FileIntent.SetData(Android.Net.Uri.FromFile(file));

                _logger.LogDebug("URI: {FileIntentAction}," + System.Environment.NewLine +
                                 "{FileIntentDataPath}," + System.Environment.NewLine +
                                 "{FileIntentDataAuthority}",
                    SplashActivity.FileIntent.Action,
                    SplashActivity.FileIntent.Data?.Path,
                    SplashActivity.FileIntent.Data?.Authority);
                SplashActivity.FileIntent.PutExtra("path", path);
                UseIntentIfAny();
            }
        }

        /// <summary>
        /// Canonical paths resolve ".." segments and symbolic links before the check. The trailing
        /// separator stops "/cache/docs" from matching "/cache/docs2/x".
        /// </summary>
        private static bool IsInsideDirectory(Java.IO.File file, Java.IO.File directory)
        {
            string basePath = directory.CanonicalPath.TrimEnd(System.IO.Path.DirectorySeparatorChar)
                              + System.IO.Path.DirectorySeparatorChar;
            return file.CanonicalPath.StartsWith(basePath, StringComparison.Ordinal);
        }

        /// <summary>
        /// Called without awaiting from OnResume and BackdoorPassIntent. App links are handled
        /// first on every call. With no pending file intent, a failed import shows a snackbar once
        /// and then resets its flag. Either path ends with DidBecomeActiveAsync.
        /// </summary>
        private async void UseIntentIfAny()
        {
            if (MvxAndroidApplication.Instance is not MainApplication mainApplication)
            {
                _logger.LogError("Cannot get MainApplication instance");
                return;
            }

            mainApplication.HandleAppLink();

            if (SplashActivity.FileIntent == null)
            {
                if (SplashActivity.FailedImport)
                {
                    Snackbar.Make(FindViewById(Resource.Id.main_frame_holder), Strings.MissingStoragePermissionError,
                            Snackbar.LengthLong)
                        .Show();
                    SplashActivity.FailedImport = false;
                }

                await ViewModel.DidBecomeActiveAsync();
                return;
            }

            await mainApplication.HandleIntent();

            _logger.LogDebug("Intent handled.");

            // The pending intent is cleared before DidBecomeActiveAsync, so a call that arrives
            // during that await takes the no-intent path. Clean-up runs only after the view model
            // has reacted.
            SplashActivity.FileIntent = null;

            await ViewModel.DidBecomeActiveAsync();
            mainApplication.CleanUpAfterIntent();
            _logger.LogDebug("Cleaned up after intent.");
        }

        /// <summary>
        /// API 30 and above go through WindowInsetsController; older versions toggle the same bit
        /// in the decor view's SystemUiFlags.
        /// </summary>
        private void SetStatusBarTextForTheme(bool value)
        {
            if (Window == null)
            {
                return;
            }

            if (OperatingSystem.IsAndroidVersionAtLeast((int) BuildVersionCodes.R))
            {
                if (Window.InsetsController is not { } windowInsetsController)
                {
                    return;
                }

                // Starts from the current appearance so that other bits survive. For example, if
                // LightNavigationBars (16) is set and value is true, the result is 16 | 8 = 24.
                var appearance_flags = (int) windowInsetsController.SystemBarsAppearance;

                if (value)
                {
                    appearance_flags =
                        appearance_flags | (int) (WindowInsetsControllerAppearance.LightStatusBars);
                }
                else
                {
                    appearance_flags =
                        appearance_flags & (int) ~(WindowInsetsControllerAppearance.LightStatusBars);
                }

                // The mask is the value plus LightStatusBars, so that bit is always updated along
                // with the bits already set.
                windowInsetsController.SetSystemBarsAppearance(appearance_flags,
                    appearance_flags | (int) (WindowInsetsControllerAppearance.LightStatusBars));
                return;
            }

            var flags = Window.DecorView.SystemUiFlags;
            if (value)
            {
                flags = flags | SystemUiFlags.LightStatusBar;
            }
            else
            {
                flags = flags & ~SystemUiFlags.LightStatusBar;
            }

            Window.DecorView.SystemUiFlags = flags;
        }

        /// <summary>
        /// Runs from OnCreate without being awaited, so OnCreate returns once the first incomplete
        /// await is reached. Each bar view model is navigated to only when the navigation service
        /// allows it, navigation bar first.
        /// </summary>
        private async Task PreComposeLayout()
        {
            var canNavigateToNavigationBar = await _navigationService.CanNavigate<NavigationBarVm>();
            if (canNavigateToNavigationBar)
            {
                await _navigationService.Navigate(ViewModel.NavigationBarVm);
            }

            var canNavigateToStatusBar = await _navigationService.CanNavigate<StatusBarVm>();
            if (canNavigateToStatusBar)
            {
                await _navigationService.Navigate(ViewModel.StatusBarVm);
            }
        }

        /// <summary>
        /// Runs once, right after CreateLayout. Every target view must already exist, or the
        /// binding setup fails on a null target.
        /// </summary>
        private void CreateBindings()
        {
            var bindingSet = this.CreateBindingSet<DashboardsView, DashboardsVm>();

            bindingSet.Bind(this)
                .For(view => view.BackgroundDrawable)
                .To(vm => vm.BackgroundVm.BackgroundImage)
                .WithConversion<RawImageDataToDrawableForMainBackgroundConverter>();

            bindingSet.Bind(_contentConstraintLayout_icon)
                .For(view => view.ImageTintList)
                .To(vm => vm.BackgroundVm.DeltaAppLogoColor)
                .WithConversion<TintColorToImageTintList>();

            bindingSet.Bind(this)
                .For(view => view.IsBusy)
                .To(vm => vm.KpisDashboardVm.IsBusy);

            bindingSet.Bind(_applicationManagementTableView)
                .For(view => view.ItemsSource)
                .To(vm => vm.ApplicationManagementVm.Items);

            bindingSet.Bind(this)
                .For(view => view.Hidden)
                .To(vm => vm.ApplicationManagementVm.Hidden);

            bindingSet.Bind(_kpiTableView)
                .For(view => view.BindBackgroundColor())
                .To(vm => vm.BackgroundColor)
                .WithConversion<ColorToColorConverter>()
                .WithFallback(Color.Transparent);

            bindingSet.Bind(_swipeRefreshLayout)
                .For(r => r.Enabled).To(vm => vm.KpisDashboardVm.IsRefreshVisible);

            bindingSet.Bind(_swipeRefreshLayout)
                .For(r => r.Refreshing).To(vm => vm.IsRefreshing);

            bindingSet.Bind(_swipeRefreshLayout)
                .For(r => r.RefreshCommand).To(vm => vm.RefreshCommand);

            bindingSet.Bind(this)
                .For(fragment => fragment.StatusBarViewBackground)
                .To(vm => vm.StatusBarVm.BackgroundColor)
                .WithConversion<ColorToColorConverter>();

            bindingSet.Bind(this)
                .For(fragment => fragment.NavigationBarViewBackground)
                .To(vm => vm.NavigationBarVm.BackgroundColor)
                .WithConversion<ColorToColorConverter>();

            bindingSet.Bind(_main_frame_topBorder)
                .For(border => border.BindBackgroundColor())
                .To(vm => vm.BarBorderColor)
                .WithConversion<ColorToColorConverter>();

            bindingSet.Bind(_main_frame_bottomBorder)
                .For(border => border.BindBackgroundColor())
                .To(vm => vm.BarBorderColor)
                .WithConversion<ColorToColorConverter>();

            bindingSet.Bind(_interfaceLockView)
                .For(v => v.BindVisible())
                .To(vm => vm.KpisDashboardVm.IsUserInterfaceLocked);

            bindingSet.Bind(this)
                .For(view => view.IsStatusBarDark)
                .To(vm => vm.IsStatusBarDark);

            bindingSet.Bind(this)
                .For(view => view.RowToScrollTo)
                .To(vm => vm.KpisDashboardVm.RowToScrollTo);

            bindingSet.Bind(_searchHeaderLayout)
                .For(v => v.BindVisible())
                .To(vm => vm.KpisDashboardVm.IsSearchEnabled);

            bindingSet.Bind(this)
                .For(v => v.ShowSearchBar)
                .To(vm => vm.KpisDashboardVm.SearchVm.ShowSearchBar);

            bindingSet.Bind(_searchView)
                .For(v => v.QueryHint)
                .To(vm => vm.KpisDashboardVm.SearchVm.SearchPlaceholderText);

            bindingSet.Bind(this)
                .For(v => v.SearchElementsCommand)
                .To(vm => vm.KpisDashboardVm.SearchVm.SearchElementsMatchCommand);

            bindingSet.Bind(this)
                .For(v => v.CancelSearchCommand)
                .To(vm => vm.KpisDashboardVm.SearchVm.CancelSearchCommand);

            bindingSet.Bind(this)
                .For(v => v.SwitchSearchableKpiCommand)
                .To(vm => vm.KpisDashboardVm.SearchVm.SwitchSearchableKpiCommand);

            bindingSet.Bind(this)
                .For(v => v.SearchText)
                .To(vm => vm.KpisDashboardVm.SearchVm.SearchText);

            // One-way because the view only subscribes to the interaction object; it never gives a
            // value back.
            bindingSet.Bind(this)
                .For(v => v.ScrollToRowAndHighlightInteraction)
                .To(vm => vm.KpisDashboardVm.SearchVm.ScrollToRowAndHighlightInteraction)
                .OneWay();

            bindingSet.Bind(this)
                .For(v => v.ShouldScrollToTop)
                .To(vm => vm.KpisDashboardVm.SearchVm.ShouldScrollToTop);

            bindingSet.Bind(this)
                .For(v => v.UpdateSearchSuggestionsCommand)
                .To(vm => vm.KpisDashboardVm.SearchVm.UpdateSuggestionsCommand);

            bindingSet.Bind(this)
                .For(v => v.SearchSuggestions)
                .To(vm => vm.KpisDashboardVm.SearchVm.Suggestions);

            bindingSet.Apply();

            // Buffers VisibleItems through an animation binding: a direct set of all rows plus
            // the table collapse, in any animation. The reset callback points the list straight at
            // VisibleItems.
            _animatableGroupBinding = new AnimatableCollectionBinding<KpisDashboardVm, TreeItem>(
                ViewModel.KpisDashboardVm,
                () => { _kpiTableView.ItemsSource = ViewModel.KpisDashboardVm.VisibleItems; },
                () => new List<Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management.AnimationData>()
                {
                    new Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management.AnimationData
                    {
                        AnimationType = Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management.AnimationType.All,
                        AnimationPartType =
                            Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management.AnimationPartType.DirectSetAnimation
                    },
                    new Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management.AnimationData
                    {
                        AnimationType = Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management.AnimationType.All,
                        AnimationPartType =
                            Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management.AnimationPartType.TableViewCollapse
                    }
                },
                () => Task.CompletedTask,
                null,
                nameof(KpisDashboardVm.VisibleItems));
            // The list starts on the buffered copy, not on VisibleItems; the reset callback above
            // may switch it to VisibleItems later.
            _kpiTableView.ItemsSource = _animatableGroupBinding.BufferedCollection;
            _animatableGroupBinding.BufferedCollection.CollectionChanged +=
                OnVisibleDashboardItemsChanged;
        }

        /// <summary>
        /// On the first Replace, the adapter rebinds every row and the list redraws, and then the
        /// handler removes itself, so this runs only once. Other actions are ignored and keep the
        /// subscription.
        /// </summary>
        private void OnVisibleDashboardItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                (_kpiTableView.Adapter as MvxRecyclerAdapter)?.NotifyDataSetChanged();
                _kpiTableView.Invalidate();
                _animatableGroupBinding.BufferedCollection.CollectionChanged -=
                    OnVisibleDashboardItemsChanged;
            }
        }

        /// <summary>
        /// Only views that exist before the bars are laid out are looked up here. The receiver ends
        /// the process on a locale change.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            _exitAppReceiver = new ExitAppReceiver();
            RegisterReceiver(_exitAppReceiver, new IntentFilter(Intent.ActionLocaleChanged));

            _contentConstraintLayout_icon = FindViewById<ImageView>(Resource.Id.main_frame_back_logo);

            _main_frame_topBorder = FindViewById<BaseView>(Resource.Id.main_frame_topBorder);
            _main_frame_bottomBorder = FindViewById<BaseView>(Resource.Id.main_frame_bottomBorder);

            _interfaceLockView = FindViewById<View>(Resource.Id.InterfaceLockView);
            _interfaceLockView.Touch += InterfaceLockViewTouch;

            _background = FindViewById<FrameLayout>(Resource.Id.background);

            PreComposeLayout();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnregisterReceiver(_exitAppReceiver);
            // The shared cell pools are static, so their spare views would keep this activity alive.
            KpiCell.ClearViewHolderPools();
            KpiStructuresCell.ClearViewHolderPool();
            KpiElementsCell.ClearViewHolderPool();
            ElementCell.ClearViewHolderPool();
            Sparkline.ClearBarsViewPool();
        }

        /// <summary>
        /// Marking the event handled stops touches from reaching the views under the lock overlay.
        /// </summary>
        private void InterfaceLockViewTouch(object sender, View.TouchEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Dimensions are reloaded before a pending intent is handled.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            CommonViews.Ui.LoadDimensions();
            UseIntentIfAny();
        }

        /// <summary>
        /// Assigning NavigationBar and StatusBar runs their setters, which apply the colours and
        /// height that are already known. A missing fragment casts to null, and the setters then
        /// skip it.
        /// </summary>
        private void CreateLayout()
        {
            NavigationBar =
                (Pelmerel.Mobile.DeltaMasterLight.Ui.NavigationBar.NavigationBarView) SupportFragmentManager
                    .FindFragmentById(Resource.Id.navbar_fragment);
            StatusBar = (StatusBarView) SupportFragmentManager.FindFragmentById(Resource.Id.statusbar_fragment);

            CreateFileTableView();
            CreateKpiTableView();

            _searchHeaderLayout = FindViewById<AppBarLayout>(Resource.Id.search_header_layout);
            _searchView = _searchHeaderLayout.FindViewById<SwipeableSearchView>(Resource.Id.searchView);
            _searchView.SetOnQueryTextListener(this);
            _searchView.Swipe += OnSearchViewSwiped;

            // Starts with a null cursor; SearchSuggestions swaps in a cursor of text rows shown in
            // a one-line list item.
            _searchView.SuggestionsAdapter = new AndroidX.CursorAdapter.Widget.SimpleCursorAdapter(
                this,
                Android.Resource.Layout.SimpleListItem1,
                null,
                new[] {SearchManager.SuggestColumnText1},
                new[] {Android.Resource.Id.Text1},
                AndroidX.CursorAdapter.Widget.CursorAdapter.FlagRegisterContentObserver);
            _searchView.SetOnSuggestionListener(this);

            _searchTextView = _searchView.FindViewById<AutoCompleteTextView>(Resource.Id.search_src_text);
            if (_searchTextView != null)
            {
                // A threshold of 1 lets suggestions drop down after the first typed character.
                _searchTextView.Threshold = 1;
                _searchTextView.FocusChange += OnSearchTextViewFocusChange;
            }

            _cancelSearchButton = _searchHeaderLayout.FindViewById<Button>(Resource.Id.cancel_search);
            _cancelSearchButton.Text = Strings.Cancel;
            _cancelSearchButton.SetOnClickListener(this);
        }

        /// <summary>
        /// Back first closes the application-management list. Otherwise the task is moved to the
        /// background instead of the activity finishing; when the activity is not the task root,
        /// the call passes false and the task stays where it is.
        /// </summary>
        public override void OnBackPressed()
        {
            if (_applicationManagementTableView.Visibility == ViewStates.Visible)
            {
                ViewModel.ApplicationManagementVm.ToggleVisibility();
            }
            else
            {
                MoveTaskToBack(IsTaskRoot);
            }
        }

        /// <summary>
        /// Builds the vertical application-management list with swipe-to-delete, a default item
        /// animator, a keyboard hook for new rows, and separator dividers.
        /// </summary>
        private void CreateFileTableView()
        {
            _applicationManagementTableView =
                FindViewById<DeltaMvxRecyclerView>(Resource.Id.applicationManagementTableView);
            _applicationManagementTableView?.SetLayoutManager(new PreFetchingLayoutManager(ApplicationContext, 1, false));
            _applicationManagementTableView?.SetAdapter(
                new ApplicationManagementTableSourceAdapter(this.BindingContext as IMvxAndroidBindingContext)
                {
                    ItemTemplateSelector = new ApplicationManagementViewSourceTemplateSelector()
                });
            
            var swipeHandler = new ItemTouchHelper(new SwipeDeleteHelper(_applicationManagementTableView as TouchDownXCoordinateMvxRecyclerView));
            swipeHandler.AttachToRecyclerView(_applicationManagementTableView);
            _applicationManagementTableView.SetItemAnimator(new DefaultItemAnimator());
            _applicationManagementTableView.ChildViewAdded += _fileTableView_ChildViewAdded;
            DividerItemDecoration dividerItemDecoration =
                new DividerItemDecoration(_applicationManagementTableView?.Context, DividerItemDecoration.Vertical);
            dividerItemDecoration.Drawable = ContextCompat.GetDrawable(ApplicationContext, Resource.Drawable.separator);
            _applicationManagementTableView.AddItemDecoration(dividerItemDecoration);
        }

        /// <summary>
        /// When a row is added while the input method is neither active nor accepting text, this
        /// asks implicitly for the soft keyboard.
        /// </summary>
        private void _fileTableView_ChildViewAdded(object sender, ViewGroup.ChildViewAddedEventArgs e)
        {
            if (e.Parent?.Context == null)
            {
                return;
            }

            var imm = InputMethodManager.FromContext(e.Parent.Context);
            if (imm != null && !imm.IsActive && !imm.IsAcceptingText)
            {
                imm.ShowSoftInput(e.Parent, ShowFlags.Implicit);
            }
        }

        private KpiTableScrollListener _kpiTableScrollListener;
        
        /// <summary>
        /// Gives the KPI list its own recycled view pool, capped at 32, 64 and 256 spare views for
        /// the three row layouts. The caps take effect only if the template selector reports these
        /// layout ids as view types.
        /// </summary>
        private void CreateKpiTableView()
        {
            _kpiTableView = FindViewById<DeltaMvxRecyclerView>(Resource.Id.kpiTableView);
            _kpiTableView.ItemTemplateSelector = new KpiViewSourceTemplateSelector();

            _kpiTableView.SetLayoutManager(new PreFetchingLayoutManager(ApplicationContext, 1, false));

            _kpiTableAdapter = new KpiTableSourceAdapter(this.BindingContext as IMvxAndroidBindingContext);
            _kpiTableView.Adapter = _kpiTableAdapter;

            RecyclerView.RecycledViewPool recyclerViewPool = new RecyclerView.RecycledViewPool();
            recyclerViewPool.SetMaxRecycledViews(Pelmerel.Mobile.DeltaMasterLight.Ui.Resource.Layout.kpitableviewitem, 32);
            recyclerViewPool.SetMaxRecycledViews(Pelmerel.Mobile.DeltaMasterLight.Ui.Resource.Layout.kpispacerttableviewitem, 64);
            recyclerViewPool.SetMaxRecycledViews(Pelmerel.Mobile.DeltaMasterLight.Ui.Resource.Layout.kpigroupstableviewitem, 256);
            _kpiTableView.SetRecycledViewPool(recyclerViewPool);
            // False tells RecyclerView that changes in the content may change the list's own size.
            _kpiTableView.HasFixedSize = false;

            _kpiTableScrollListener = new KpiTableScrollListener();
            _kpiTableView.AddOnScrollListener(_kpiTableScrollListener);
            
            _swipeRefreshLayout = FindViewById<MvxSwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
        }

        /// <summary>
        /// Uses the given token, or else the focused view's token, or else the main frame's token.
        /// Focus is then cleared so the keyboard does not reopen.
        /// </summary>
        public void HideSoftKeyboard(IBinder windowToken = null)
        {
            var inputMethodManager = GetSystemService(InputMethodService) as InputMethodManager;
            inputMethodManager?.HideSoftInputFromWindow(
                windowToken ?? CurrentFocus?.WindowToken ?? _mainFrame.WindowToken, HideSoftInputFlags.None);
            CurrentFocus?.ClearFocus();
        }
        
        /// <summary>
        /// Returns true only when a scroll started. With the last visible row at 7, row 12 scrolls
        /// and returns true; row 5 returns false even if it lies above the first visible row. An
        /// empty list reports -1 and returns false.
        /// </summary>
        private bool ScrollToRowIfNotVisible(int row)
        {
            int lastVisibleItem = ((LinearLayoutManager) _kpiTableView.GetLayoutManager()).FindLastVisibleItemPosition();
            if (row < 0 || lastVisibleItem < 0 || row <= lastVisibleItem)
            {
                return false;
            }
            
            _kpiTableView.SmoothScrollToPosition(row);
            return true;
        }

        /// <summary>
        /// The getter always returns true; the setter expands or collapses the search header.
        /// </summary>
        public bool ShowSearchBar
        {
            get => true;
            set => _searchHeaderLayout.SetExpanded(value);
        }

        public IMvxAsyncCommand<string> SearchElementsCommand { get; set; }

        public IMvxCommand CancelSearchCommand { get; set; }

        public IMvxCommand<int> SwitchSearchableKpiCommand { get; set; }

        public IMvxCommand UpdateSearchSuggestionsCommand { get; set; }

        /// <summary>
        /// Equal values are skipped because SetQuery raises OnQueryTextChange, which would write
        /// the same text back to the view model.
        /// </summary>
        public string SearchText
        {
            get => _searchView.Query;
            set
            {
                if (_searchView.Query != value)
                {
                    _searchView.SetQuery(value, false);
                }
            }
        }

        private IReadOnlyList<string> _searchSuggestions;

        /// <summary>
        /// Null leaves the current cursor in place. Otherwise each suggestion becomes a row with
        /// its index as "_id", which the cursor adapter needs; for example, ["Sales", "Cost"] gives
        /// (0, "Sales") and (1, "Cost"). ChangeCursor closes the previous cursor.
        /// </summary>
        public IReadOnlyList<string> SearchSuggestions
        {
            get => _searchSuggestions;
            set
            {
                _searchSuggestions = value;

                if (_searchSuggestions == null)
                {
                    return;
                }

                var cursor = new MatrixCursor(new [] { "_id", SearchManager.SuggestColumnText1 });

                for (var i = 0; i < _searchSuggestions.Count; i++)
                {
                    cursor.AddRow(new Java.Lang.Object[] {i, _searchSuggestions[i]});
                }

                _searchView.SuggestionsAdapter?.ChangeCursor(cursor);
            }
        }

        /// <summary>
        /// Writes the text straight to the search view model and then refreshes suggestions.
        /// Returning true marks the change as handled.
        /// </summary>
        public bool OnQueryTextChange(string newText)
        {
            if (ViewModel?.KpisDashboardVm?.SearchVm is { } searchVm)
            {
                searchVm.SearchText = newText;
            }

            if (UpdateSearchSuggestionsCommand?.CanExecute() == true)
            {
                UpdateSearchSuggestionsCommand.Execute();
            }

            return true;
        }

        /// <summary>
        /// ExecuteAsync is not awaited. Returning true, even when the command cannot run, keeps
        /// SearchView from its default search action.
        /// </summary>
        public bool OnQueryTextSubmit(string query)
        {
            _searchView.ClearFocus();

            if (SearchElementsCommand?.CanExecute(query) != true)
            {
                return true;
            }

            SearchElementsCommand.ExecuteAsync(query);

            return true;
        }

        /// <summary>
        /// Reads the text column of the clicked row and puts it in the query without submitting.
        /// Through OnQueryTextChange, this also updates the view model and the suggestions.
        /// </summary>
        public bool OnSuggestionClick(int position)
        {
            var suggestion = _searchView.SuggestionsAdapter?.GetItem(position) as MatrixCursor;
            var text = suggestion?.GetString(suggestion.GetColumnIndex(SearchManager.SuggestColumnText1));

            _searchView.SetQuery(text, false);

            return true;
        }

        /// <summary>
        /// False leaves selection to SearchView's default handling.
        /// </summary>
        public bool OnSuggestionSelect(int position)
        {
            return false;
        }

        /// <summary>
        /// A left swipe moves to the next searchable KPI (+1) and a right swipe to the previous one
        /// (-1). Any other direction throws.
        /// </summary>
        private void OnSearchViewSwiped(object sender, SwipeableSearchView.SwipeEventArgs e)
        {
            int direction;

            switch (e.Direction)
            {
                case SwipeableSearchView.SwipeDirection.Left:
                    direction = 1;
                    break;

                case SwipeableSearchView.SwipeDirection.Right:
                    direction = -1;
                    break;

                default:
                    throw new ArgumentOutOfRangeException($"{nameof(e.Direction)}", e.Direction,
                        "Invalid direction");
            }

            if (SwitchSearchableKpiCommand?.CanExecute(direction) != true)
            {
                return;
            }

            SwitchSearchableKpiCommand.Execute(direction);
        }

        /// <summary>
        /// Only the cancel button is handled; focus is cleared before the cancel command runs.
        /// </summary>
        public void OnClick(View v)
        {
            if (v != _cancelSearchButton)
            {
                return;
            }

            if (CancelSearchCommand?.CanExecute() != true)
            {
                return;
            }

            _searchView.ClearFocus();
            CancelSearchCommand.Execute();
        }

        private void OnSearchTextViewFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (ViewModel?.KpisDashboardVm?.SearchVm is { } searchVm)
            {
                searchVm.IsFocused = e.HasFocus;
            }
        }
        
        private IMvxInteraction<int> _scrollToRowAndHighlightInteraction;

        /// <summary>
        /// The old interaction's handler is removed before the new one is added, so a rebinding
        /// never leaves two handlers attached.
        /// </summary>
        public IMvxInteraction<int> ScrollToRowAndHighlightInteraction
        {
            get => _scrollToRowAndHighlightInteraction;
            set
            {
                if (_scrollToRowAndHighlightInteraction != null)
                {
                    _scrollToRowAndHighlightInteraction.Requested -= ScrollToRowAndHighlight;
                }
                
                _scrollToRowAndHighlightInteraction = value;
                if (_scrollToRowAndHighlightInteraction != null)
                {
                    _scrollToRowAndHighlightInteraction.Requested += ScrollToRowAndHighlight;
                }
            }
        }

        /// <summary>
        /// If the row holds an elements view model with a selected element, that element is kept
        /// for highlighting. A started scroll defers the highlight to the scroll listener when
        /// scrolling stops; otherwise the element is highlighted at once and cleared.
        /// </summary>
        private void ScrollToRowAndHighlight(object sender, MvxValueEventArgs<int> e)
        {
            object item = _kpiTableAdapter.GetItem(e.Value);
            if (item is TreeItem {ModelObject: ElementsVm {SelectedElement: ElementVm elementToHighlight}})
            {
                _kpiTableScrollListener.ElementToHighlight = elementToHighlight;
            }

            
            bool isScrolling = ScrollToRowIfNotVisible(e.Value);
            
            if (!isScrolling && _kpiTableScrollListener.ElementToHighlight != null)
            {
                _kpiTableScrollListener.ElementToHighlight.HighlightTitle();
                _kpiTableScrollListener.ElementToHighlight = null;
            }
        }

        /// <summary>
        /// Posted so the scroll runs after any pending layout pass.
        /// </summary>
        private void ScrollToTop()
        {
            _kpiTableView.Post(() =>
            {
                _kpiTableView.SmoothScrollToPosition(0);
            });
        }
        
        /// <summary>
        /// Highlights the pending element once the list becomes idle, then clears it so later
        /// scrolls do nothing.
        /// </summary>
        private class KpiTableScrollListener : RecyclerView.OnScrollListener
        {
            public ElementVm ElementToHighlight { get; set; }
            
            public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
                base.OnScrollStateChanged(recyclerView, newState);

                if (newState == RecyclerView.ScrollStateIdle && ElementToHighlight != null)
                {
                    ElementToHighlight.HighlightTitle();
                    ElementToHighlight = null;
                }
            }
        }


        /// <summary>
        /// Ends the process with exit code 0 on any broadcast it receives; it is registered only
        /// for locale changes.
        /// </summary>
        private class ExitAppReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                System.Environment.Exit(0);
            }
        }
        
        /// <summary>
        /// The references are dropped and the handlers detached only while the Java peer is still
        /// valid; base disposal always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (PeerReference.IsValid)
            {
                _contentConstraintLayout_icon = null;
                _main_frame_topBorder = null;
                _main_frame_bottomBorder = null;
                _kpiTableView = null;
                _applicationManagementTableView.ChildViewAdded -= _fileTableView_ChildViewAdded;
                _applicationManagementTableView = null;
                _statusBarView = null;
                _statusBarViewBackground = null;
                _navigationBarView = null;
                _navigationBarViewBackground = null;
                _logger = null;
                _backgroundDrawable = null;
                _animatableGroupBinding.Dispose();
                _interfaceLockView.Touch -= InterfaceLockViewTouch;
                _interfaceLockView = null;

                _searchView.Swipe -= OnSearchViewSwiped;
                
                if (_searchTextView != null)
                {
                    _searchTextView.FocusChange -= OnSearchTextViewFocusChange;
                }
                
                _cancelSearchButton.SetOnClickListener(null);
            }

            base.Dispose(disposing);
        }
    }
}
