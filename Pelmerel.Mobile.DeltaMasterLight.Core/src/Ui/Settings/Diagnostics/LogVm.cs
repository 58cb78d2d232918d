/*
 * Loads the log text through the diagnostic service when the view model initializes, keeps IsBusy
 * raised while the read runs, and exposes the result for display. The close command removes this
 * screen through navigation. The mail command asks the share service to send the file at the path
 * the diagnostic service reports at the moment the command runs.
 */
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Diagnostic;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Share;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Diagnostics
{
    /// <summary>
    /// Shows the text of the log file, which is read when the screen opens, and sends the file by
    /// mail.
    /// </summary>
    public class LogVm : MvxViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly IShareService _shareService;
        /// <summary>
        /// Starts empty, so the view has a non-null string to bind to before Initialize has read
        /// the log.
        /// </summary>
        private string _logText = string.Empty;
        private bool _isBusy;

        public LogVm(IMvxNavigationService navigationService, IDiagnosticService diagnosticService,
            IShareService shareService)
        {
            _navigationService = Guard.Against.Null(navigationService, nameof(navigationService));
            _diagnosticService = Guard.Against.Null(diagnosticService, nameof(diagnosticService));
            _shareService = Guard.Against.Null(shareService, nameof(shareService));

            CloseCommand = new MvxAsyncCommand(async () => await _navigationService.Close(this));
            // The path is read each time the command executes, not when the command is created.
            SendMailCommand = new MvxAsyncCommand(async () =>
                await _shareService.SendLogFileByMailAsync(_diagnosticService.GetLogFilePath()));
        }

        public IMvxCommand CloseCommand { get; }

        public IMvxCommand SendMailCommand { get; }

        public string LogText
        {
            get => _logText;
            private set => SetProperty(ref _logText, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => SetProperty(ref _isBusy, value);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // The finally block resets IsBusy even if reading the log throws, so a failed read
            // never leaves the busy state on. In that case LogText keeps its previous value, which
            // is empty at first.
            IsBusy = true;
            try
            {
                LogText = await _diagnosticService.GetLogTextAsync();
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
