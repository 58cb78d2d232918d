using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Pelmerel.Mobile.DeltaMasterLight.Core.Messages;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Sparklines;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.NavigationBar
{
    /// <summary>
    /// The bar above the dashboard: its buttons are reported through ButtonPressed, and the strip of
    /// dashboards of the loaded file reports the user's choice through the selection events.
    /// </summary>
    public class NavigationBarVm : MvxViewModel
    {
        private readonly MvxSubscriptionToken _dashboardsLoadedToken;
        private readonly MvxInteraction<NavigationBarButtonType> _updateButtonsInteraction = new MvxInteraction<NavigationBarButtonType>();
        private NavigationBarButtonType _displayedButtons = NavigationBarButtonType.None;
        private string _title = Strings.AppName;
        private IList<KpiDashboardDto> _dashboards = new List<KpiDashboardDto>();
        private KpiDashboardDto _selectedDashboard;
        private SparklineActivationState _sparklineActivationState;
        private Color _backgroundColor;
        private Color _titleFontColor;
        private Color _barButtonColor;
        private byte[] _titleFont;

        public NavigationBarVm(IMvxMessenger messenger)
        {
            _ = messenger ?? throw new ArgumentNullException(nameof(messenger));

            // The token is kept for the lifetime of this instance; dropping it would end delivery.
            _dashboardsLoadedToken = messenger.Subscribe<DashboardsLoadedMessage>(OnDashboardsLoaded);

            ApplicationManagementCommand = new MvxCommand(() => OnButtonPressed(NavigationBarButtonType.ApplicationManagement));
            ShareCommand = new MvxCommand(() => OnButtonPressed(NavigationBarButtonType.Share));
            EditCommand = new MvxCommand(() => OnButtonPressed(NavigationBarButtonType.Edit));
            OkCommand = new MvxCommand(() => OnButtonPressed(NavigationBarButtonType.Ok));
            CancelCommand = new MvxCommand(() => OnButtonPressed(NavigationBarButtonType.Cancel));
            SettingsCommand = new MvxCommand(() => OnButtonPressed(NavigationBarButtonType.Settings));
            // Whether sparklines can be activated is asked from the owner each time.
            SparklinesCommand = new MvxCommand(() => OnButtonPressed(NavigationBarButtonType.Sparklines),
                () => CanActivateSparklines?.Invoke() == true);
            // A drag only announces a change while a dashboard is selected; the owner clears the
            // selection on the first announcement, so one drag reports once.
            DashboardDraggedCommand = new MvxCommand(() => DashboardSelectionChanging?.Invoke(this, EventArgs.Empty),
                () => SelectedDashboard != null);
        }

        public event EventHandler<NavigationBarButtonPressedEventArgs> ButtonPressed;

        /// <summary>
        /// Raised when a dashboard becomes selected, by the user or by a newly loaded file.
        /// </summary>
        public event EventHandler<DashboardSelectedEventArgs> DashboardSelectionChanged;

        /// <summary>
        /// Raised when the user starts dragging the dashboard strip, before a new dashboard is
        /// selected.
        /// </summary>
        public event EventHandler DashboardSelectionChanging;

        public Func<bool> CanActivateSparklines { get; set; }

        public IMvxCommand ApplicationManagementCommand { get; }
        public IMvxCommand ShareCommand { get; }
        public IMvxCommand EditCommand { get; }
        public IMvxCommand OkCommand { get; }
        public IMvxCommand CancelCommand { get; }
        public IMvxCommand SettingsCommand { get; }
        public IMvxCommand SparklinesCommand { get; }
        public IMvxCommand DashboardDraggedCommand { get; }

        public IMvxInteraction<NavigationBarButtonType> UpdateButtonsInteraction => _updateButtonsInteraction;

        /// <summary>
        /// The buttons shown before the last call of UpdateButtons, so a temporary set can be
        /// undone.
        /// </summary>
        public NavigationBarButtonType PreviouslyDisplayedButtons { get; private set; } = NavigationBarButtonType.None;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public IList<KpiDashboardDto> Dashboards
        {
            get => _dashboards;
            private set
            {
                if (SetProperty(ref _dashboards, value))
                {
                    RaisePropertyChanged(nameof(AreDashboardsAvailable));
                }
            }
        }

        public bool AreDashboardsAvailable => Dashboards.Count > 0;

        public KpiDashboardDto SelectedDashboard
        {
            get => _selectedDashboard;
            set
            {
                // Clearing the selection is silent; only a newly selected dashboard is reported.
                if (SetProperty(ref _selectedDashboard, value) && value != null)
                {
                    DashboardSelectionChanged?.Invoke(this, new DashboardSelectedEventArgs(value));
                }
                DashboardDraggedCommand.RaiseCanExecuteChanged();
            }
        }

        public SparklineActivationState SparklineActivationState
        {
            get => _sparklineActivationState;
            set => SetProperty(ref _sparklineActivationState, value);
        }

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set => SetProperty(ref _backgroundColor, value);
        }

        public Color TitleFontColor
        {
            get => _titleFontColor;
            set => SetProperty(ref _titleFontColor, value);
        }

        public Color BarButtonColor
        {
            get => _barButtonColor;
            set => SetProperty(ref _barButtonColor, value);
        }

        /// <summary>
        /// Raw font file data of the theme; null keeps the default font.
        /// </summary>
        public byte[] TitleFont
        {
            get => _titleFont;
            set => SetProperty(ref _titleFont, value);
        }

        /// <summary>
        /// Shows exactly the given buttons and remembers the set shown before.
        /// </summary>
        public void UpdateButtons(NavigationBarButtonType buttons)
        {
            PreviouslyDisplayedButtons = _displayedButtons;
            _displayedButtons = buttons;
            _updateButtonsInteraction.Raise(buttons);
        }

        private void OnButtonPressed(NavigationBarButtonType button)
        {
            ButtonPressed?.Invoke(this, new NavigationBarButtonPressedEventArgs(button));
        }

        /// <summary>
        /// A file without dashboards (or a reset) empties the strip and clears the selection;
        /// otherwise the strip shows the file's dashboards and selects the preselected one.
        /// </summary>
        private void OnDashboardsLoaded(DashboardsLoadedMessage message)
        {
            Dashboards = message.Dashboards?.ToList() ?? new List<KpiDashboardDto>();
            SelectedDashboard = message.SelectedDashboard;
        }
    }

    public class NavigationBarButtonPressedEventArgs : EventArgs
    {
        public NavigationBarButtonPressedEventArgs(NavigationBarButtonType navigationBarButton)
        {
            NavigationBarButton = navigationBarButton;
        }

        public NavigationBarButtonType NavigationBarButton { get; }
    }

    public class DashboardSelectedEventArgs : EventArgs
    {
        public DashboardSelectedEventArgs(KpiDashboardDto dashboard)
        {
            Dashboard = dashboard;
        }

        public KpiDashboardDto Dashboard { get; }
    }
}
