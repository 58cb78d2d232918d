/*
 * Main dashboard screen that wires its child view models together. It relays navigation bar
 * buttons to the KPI dashboard, settings and sharing, and picks which bar buttons appear after
 * loads, edits and panel toggles. A dashboard load comes either from a LoadModelMessage or from
 * LoadDashboardAsync, and both go through the same handler. Theme changes reset the dashboard and
 * push colors, fonts and logos into the child view models and the shared BusinessColor. Everything
 * hooked up in the constructor is unhooked again in ViewDestroy.
 */
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Language;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Share;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Themes;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.NavigationBar;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui
{
    public class DashboardsVm : MvxViewModel, IDisposable
    {
        /// <summary>
        /// Set on the first ViewAppeared so the common buttons are pushed only once. Later
        /// appearances, such as coming back from settings, leave the current buttons alone.
        /// </summary>
        private bool _isInitialized;
        private readonly IMvxNavigationService _navigationService;
        private readonly IThemeProvider _themeProvider;
        private readonly IShareService _shareService;
        /// <summary>
        /// Holds the LoadModelMessage subscription; disposing it in ViewDestroy or Dispose ends the
        /// subscription.
        /// </summary>
        private readonly MvxSubscriptionToken _loadModelToken;
        private readonly ILanguageSettingsService _languageService;
        private Color _backgroundColor;
        private Color _barBorderColor;
        private bool _isStatusBarDark;
        private bool _isRefreshing;
        private string _refreshMessage;

        public DashboardsVm(NavigationBarVm navigationBarVm,
                            KpisDashboardVm kpisDashboardVm,
                            StatusBarVm statusBarVm,
                            BackgroundVm backgroundVm,
                            ApplicationManagementVm applicationManagementVm,
                            IMvxMessenger messenger,
                            IMvxNavigationService navigationService,
                            IThemeProvider themeProvider,
                            IShareService shareService,
                            ILanguageSettingsService languageService)
        {
            NavigationBarVm = navigationBarVm ?? throw new ArgumentNullException(nameof(navigationBarVm));
            KpisDashboardVm = kpisDashboardVm ?? throw new ArgumentNullException(nameof(kpisDashboardVm));
            StatusBarVm = statusBarVm ?? throw new ArgumentNullException(nameof(statusBarVm));
            BackgroundVm = backgroundVm ?? throw new ArgumentNullException(nameof(backgroundVm));
            ApplicationManagementVm = applicationManagementVm ?? throw new ArgumentNullException(nameof(applicationManagementVm));
            // The messenger is only null-checked and not kept, because it is needed just for the
            // subscription below.
            _ = messenger ?? throw new ArgumentNullException(nameof(messenger));
            _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            _themeProvider = themeProvider ?? throw new ArgumentNullException(nameof(themeProvider));
            _shareService = shareService ?? throw new ArgumentNullException(nameof(shareService));
            // Guard.Against.Null returns the argument or throws ArgumentNullException, matching
            // the checks above.
            _languageService = Guard.Against.Null(languageService);

            // Messages go to the same handler that LoadDashboardAsync uses, so both paths pick the
            // bar buttons the same way.
            _loadModelToken = messenger.Subscribe<LoadModelMessage>(async (msg) => await OnLoadModelMessageAsync(msg));

            NavigationBarVm.ButtonPressed += OnNavigationBarButtonPressed;
            NavigationBarVm.DashboardSelectionChanged += OnDashboardSelectionChanged;
            NavigationBarVm.DashboardSelectionChanging += OnDashboardSelectionChanging;
            // The bar asks the dashboard through this delegate at the moment it needs the answer,
            // so it sees the current value rather than a copy.
            NavigationBarVm.CanActivateSparklines = () => KpisDashboardVm.CanActivateSparklines;
            ApplicationManagementVm.RemovingSelectedApplication += OnRemovingSelectedApplication;
            // Busy state from application management is shown on the KPI dashboard, not on its own
            // view.
            ApplicationManagementVm.SetBusyIndicator = (value) => KpisDashboardVm.IsBusy = value;
            ApplicationManagementVm.PropertyChanged += OnApplicationManagementPropertyChanged;
            KpisDashboardVm.PropertyChanged += OnKpisDashboardPropertyChanged;

            _themeProvider.ThemeChanged += OnThemeChanged;
            _languageService.PreferredDataLocaleChanged += OnPreferredDataLocaleChanged;

            RefreshCommand = new MvxAsyncCommand(ExecuteRefreshAsync);
        }

        /// <summary>
        /// Undoes each subscription and delegate set in the constructor. The two delegates are
        /// cleared so the child view models no longer call back into this instance, and then the
        /// base class finishes.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            NavigationBarVm.ButtonPressed -= OnNavigationBarButtonPressed;
            NavigationBarVm.DashboardSelectionChanged -= OnDashboardSelectionChanged;
            NavigationBarVm.DashboardSelectionChanging -= OnDashboardSelectionChanging;
            NavigationBarVm.CanActivateSparklines = null;
            ApplicationManagementVm.RemovingSelectedApplication -= OnRemovingSelectedApplication;
            ApplicationManagementVm.SetBusyIndicator = null;
            ApplicationManagementVm.PropertyChanged -= OnApplicationManagementPropertyChanged;
            KpisDashboardVm.PropertyChanged -= OnKpisDashboardPropertyChanged;

            _themeProvider.ThemeChanged -= OnThemeChanged;
            _languageService.PreferredDataLocaleChanged -= OnPreferredDataLocaleChanged;

            _loadModelToken.Dispose();

            base.ViewDestroy(viewFinishing);
        }

        public NavigationBarVm NavigationBarVm { get; }

        public KpisDashboardVm KpisDashboardVm { get; }

        public StatusBarVm StatusBarVm { get; }

        public BackgroundVm BackgroundVm { get; }

        public ApplicationManagementVm ApplicationManagementVm { get; }

        public Color BackgroundColor
        {
            get => _backgroundColor;
            private set => SetProperty(ref _backgroundColor, value);
        }

        public Color BarBorderColor
        {
            get => _barBorderColor;
            private set => SetProperty(ref _barBorderColor, value);
        }

        public bool IsStatusBarDark
        {
            get => _isStatusBarDark;
            private set => SetProperty(ref _isStatusBarDark, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public string RefreshMessage
        {
            get => _refreshMessage;
            set => SetProperty(ref _refreshMessage, value);
        }

        public IMvxAsyncCommand RefreshCommand { get; }

        /// <summary>
        /// Locks the dashboard and shows the refreshing message while the refresh runs. Once
        /// TryRefreshSelectedApplication completes, both are cleared in reverse order.
        /// </summary>
        private async Task ExecuteRefreshAsync()
        {
            KpisDashboardVm.IsUserInterfaceLocked = true;
            IsRefreshing = true;
            RefreshMessage = Strings.RefreshingApplication;

            await ApplicationManagementVm.TryRefreshSelectedApplication();

            IsRefreshing = false;
            KpisDashboardVm.IsUserInterfaceLocked = false;
        }

        /// <summary>
        /// The theme task is not awaited, so Prepare returns at once. Any ThemeChanged it raises is
        /// already handled, because OnThemeChanged was attached in the constructor.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();
            _themeProvider.ApplyThemeAsync(null);
        }

        public override void ViewAppeared()
        {
            if (_isInitialized) return;

            _isInitialized = true;
            NavigationBarVm.UpdateButtons(NavigationBarButtonType.CommonButtons);
        }

        /// <summary>
        /// Public path for loading by file path. It wraps the path in a LoadModelMessage with this
        /// as sender and runs the same handler as a published message.
        /// </summary>
        public async Task LoadDashboardAsync(string path)
        {
            await OnLoadModelMessageAsync(new LoadModelMessage(this, path));
        }

        /// <summary>
        /// Picks the bar buttons from the load result. On Error the selected local application is
        /// deleted and only the common buttons remain. An editable dashboard gets management, edit,
        /// settings, sparklines and share, and any other result gets the DashboardButtons set.
        /// </summary>
        private async Task OnLoadModelMessageAsync(LoadModelMessage msg)
        {
            var result = await KpisDashboardVm.LoadDashboardAsync(msg.Path);

            if (result == DashboardLoadResult.Error)
            {
                ApplicationManagementVm.DeleteSelectedLocalApplication();
                NavigationBarVm.UpdateButtons(NavigationBarButtonType.CommonButtons);
            }
            else if (KpisDashboardVm.IsEditable)
            {
                // The same set is restored after Ok or Cancel ends editing.
                NavigationBarVm.UpdateButtons(
                    NavigationBarButtonType.ApplicationManagement |
                    NavigationBarButtonType.Edit |
                    NavigationBarButtonType.Settings |
                    NavigationBarButtonType.Sparklines |
                    NavigationBarButtonType.Share);
            }
            else
            {
                NavigationBarVm.UpdateButtons(NavigationBarButtonType.DashboardButtons);
            }
        }

        /// <summary>
        /// Each button is tested by its own equality check, so an argument holding a combination of
        /// flags matches none of them. Edit, Ok and Cancel await the dashboard call before changing
        /// buttons, so the bar switches only after that step finishes.
        /// </summary>
        private async void OnNavigationBarButtonPressed(object sender, NavigationBarButtonPressedEventArgs e)
        {
            if (e.NavigationBarButton == NavigationBarButtonType.ApplicationManagement)
            {
                ApplicationManagementVm.ToggleVisibility();
            }

            if (e.NavigationBarButton == NavigationBarButtonType.Edit)
            {
                // While editing, Edit, Sparklines and Share are replaced by Ok and Cancel.
                await KpisDashboardVm.BeginEditingAsync();

                NavigationBarVm.UpdateButtons(
                    NavigationBarButtonType.ApplicationManagement |
                    NavigationBarButtonType.Ok |
                    NavigationBarButtonType.Cancel |
                    NavigationBarButtonType.Settings);
            }

            if (e.NavigationBarButton == NavigationBarButtonType.Ok)
            {
                await KpisDashboardVm.CompleteEditingAsync();

                NavigationBarVm.UpdateButtons(
                    NavigationBarButtonType.ApplicationManagement |
                    NavigationBarButtonType.Edit |
                    NavigationBarButtonType.Settings |
                    NavigationBarButtonType.Sparklines |
                    NavigationBarButtonType.Share);
            }

            if (e.NavigationBarButton == NavigationBarButtonType.Cancel)
            {
                await KpisDashboardVm.CancelEditingAsync();

                NavigationBarVm.UpdateButtons(
                    NavigationBarButtonType.ApplicationManagement |
                    NavigationBarButtonType.Edit |
                    NavigationBarButtonType.Settings |
                    NavigationBarButtonType.Sparklines |
                    NavigationBarButtonType.Share);
            }

            if (e.NavigationBarButton == NavigationBarButtonType.Settings)
            {
                await _navigationService.Navigate<SettingsVm>();
            }

            if (e.NavigationBarButton == NavigationBarButtonType.Sparklines)
            {
                await KpisDashboardVm.ActivateAllSparklinesAsync(SparklineGesture.ActivateNext);
            }

            if (e.NavigationBarButton == NavigationBarButtonType.Share)
            {
                await _shareService.ShareScreenshotAsync();
            }
        }

        /// <summary>
        /// Before the selected application is removed, the bar falls back to the common buttons and
        /// the dashboard is cleared.
        /// </summary>
        private void OnRemovingSelectedApplication(object sender, EventArgs e)
        {
            NavigationBarVm.UpdateButtons(NavigationBarButtonType.CommonButtons);
            KpisDashboardVm.ResetDashboard();
        }

        /// <summary>
        /// Clears the dashboard and buttons first, then copies the theme into this view model,
        /// BackgroundVm, NavigationBarVm and StatusBarVm.
        /// </summary>
        private void OnThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            KpisDashboardVm.ResetDashboard();
            NavigationBarVm.UpdateButtons(NavigationBarButtonType.CommonButtons);

            BackgroundColor = e.Theme.BackgroundColor;
            BackgroundVm.BackgroundImage = e.Theme.BackgroundImage;
            BackgroundVm.DeltaAppLogoColor = e.Theme.BackgroundDeltaAppLogoColor;
            BarBorderColor = e.Theme.BarBorderColor;

            NavigationBarVm.BackgroundColor = e.Theme.NavigationBarBackgroundColor;
            NavigationBarVm.TitleFontColor = e.Theme.DashboardTitleFontColor;
            NavigationBarVm.BarButtonColor = e.Theme.BarButtonColor;
            NavigationBarVm.TitleFont = e.Theme.CustomFont;

            StatusBarVm.BackgroundColor = e.Theme.StatusBarBackgroundColor;
            StatusBarVm.BarDeltaAppLogoColor = e.Theme.BarDeltaAppLogoColor;
            StatusBarVm.CustomLogoWidthConstant = e.Theme.BarCustomLogoWidth;
            StatusBarVm.CustomLogoHeightConstant = e.Theme.BarCustomLogoHeight;

            // Without a custom logo in the theme, the status bar keeps its earlier image and left
            // indent. Width and height are set either way.
            if (e.Theme.BarCustomLogo != null)
            {
                StatusBarVm.CustomLogoImage = e.Theme.BarCustomLogo;
                StatusBarVm.CustomLogoLeftIndentConstant = e.Theme.BarCustomLogoLeftIndent;
            }

            // BusinessColor is static, so these colors apply to every user of it, not just this
            // screen.
            BusinessColor.PositiveMinColor = e.Theme.PositiveMinColor;
            BusinessColor.PositiveMaxColor = e.Theme.PositiveMaxColor;
            BusinessColor.NegativeMinColor = e.Theme.NegativeMinColor;
            BusinessColor.NegativeMaxColor = e.Theme.NegativeMaxColor;

            IsStatusBarDark = e.Theme.IsStatusBarDark;
        }

        /// <summary>
        /// Hands app activation over to application management and adds no steps of its own.
        /// </summary>
        public async Task DidBecomeActiveAsync()
        {
            await ApplicationManagementVm.ProcessAsync();
        }

        /// <summary>
        /// After the switch, the sparklines command re-reads CanActivateSparklines, which may
        /// differ for the new dashboard.
        /// </summary>
        private async void OnDashboardSelectionChanged(object sender, DashboardSelectedEventArgs e)
        {
            await KpisDashboardVm.SwitchToDashboardAsync(e.Dashboard);
            NavigationBarVm.SparklinesCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Runs before a new dashboard is chosen. The selection is cleared and the old content
        /// hidden so nothing stale shows during the switch, and the sparklines command is
        /// re-evaluated.
        /// </summary>
        private void OnDashboardSelectionChanging(object sender, EventArgs args)
        {
            NavigationBarVm.SelectedDashboard = null;
            KpisDashboardVm.HideContent();
            NavigationBarVm.SparklinesCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Mirrors the dashboard's sparkline state onto the bar, and refreshes the sparklines
        /// command when activation becomes possible or impossible. Other properties are ignored.
        /// </summary>
        private void OnKpisDashboardPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The type is named through its namespace because the property KpisDashboardVm has
                // the same name as the type.
                case nameof(KpiDashboard.KpisDashboardVm.SparklineActivationState):
                    NavigationBarVm.SparklineActivationState = KpisDashboardVm.SparklineActivationState;
                    break;
                case nameof(KpiDashboard.KpisDashboardVm.CanActivateSparklines):
                    NavigationBarVm.SparklinesCommand.RaiseCanExecuteChanged();
                    break;
            }
        }

        /// <summary>
        /// Only the Hidden property matters. Opening the panel shows the common buttons, and hiding
        /// it restores the buttons NavigationBarVm reports as previously displayed.
        /// </summary>
        private void OnApplicationManagementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ApplicationManagement.ApplicationManagementVm.Hidden))
                return;

            if (ApplicationManagementVm.Hidden)
            {
                NavigationBarVm.UpdateButtons(NavigationBarVm.PreviouslyDisplayedButtons);
            }
            else
            {
                NavigationBarVm.UpdateButtons(NavigationBarButtonType.CommonButtons);
            }
        }

        /// <summary>
        /// A new data locale reloads the current dashboard so its values are shown in that locale.
        /// </summary>
        private async void OnPreferredDataLocaleChanged(object sender, EventArgs e)
        {
            await KpisDashboardVm.ReloadDashboardAsync();
        }

        /// <summary>
        /// Ends the message subscription and disposes the KPI dashboard, the only child view model
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            _loadModelToken?.Dispose();
            KpisDashboardVm?.Dispose();
        }
    }
}
