/*
 * Builds the diagnostics screen's settings list once, in the constructor, as four rows: viewing
 * the log, mailing the log file, a spacer, and clearing the log. Each selectable row gets a
 * delegate that works through the injected navigation, share or diagnostic service. CloseCommand
 * closes the screen itself.
 */
using System.Collections.ObjectModel;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Diagnostic;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Share;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Diagnostics
{
    /// <summary>
    /// The diagnostics list: show the log file, send it by mail, or clear it.
    /// </summary>
    public class DiagnosticsVm : MvxViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly IShareService _shareService;
        private ObservableCollection<SettingsItemVm> _items;

        public DiagnosticsVm(IMvxNavigationService navigationService, IDiagnosticService diagnosticService,
            IShareService shareService)
        {
            // Guard.Against.Null throws ArgumentNullException on a null service and otherwise
            // returns it.
            _navigationService = Guard.Against.Null(navigationService, nameof(navigationService));
            _diagnosticService = Guard.Against.Null(diagnosticService, nameof(diagnosticService));
            _shareService = Guard.Against.Null(shareService, nameof(shareService));

            CloseCommand = new MvxAsyncCommand(async () => await _navigationService.Close(this));

            // Items stays null until this call.
            CreateItemViewModels();
        }

        public IMvxCommand CloseCommand { get; }

        public ObservableCollection<SettingsItemVm> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        private void CreateItemViewModels()
        {
            // Assigning the whole collection through the property raises a change notification for
            // Items.
            Items = new ObservableCollection<SettingsItemVm>
            {
                new SelectableLabelItemVm(Strings.LogFile, true,
                    selectFunc: async vm => await _navigationService.Navigate<LogVm>()),
                new SelectableLabelItemVm(Strings.SendAsMail, false,
                    selectFunc: async vm => await _shareService.SendLogFileByMailAsync(_diagnosticService.GetLogFilePath())),
                new SpacingItemVm(),
                new SelectableLabelItemVm(Strings.Clear, false, selectFunc: vm =>
                {
                    // Clearing runs synchronously, so the delegate returns a completed task to fit
                    // the asynchronous select signature.
                    _diagnosticService.ClearLog();
                    return System.Threading.Tasks.Task.CompletedTask;
                })
            };
        }
    }
}
