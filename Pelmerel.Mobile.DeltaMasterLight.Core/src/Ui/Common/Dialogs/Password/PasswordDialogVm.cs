/*
 * Backs the password dialog. Prepare copies the title, message and checkbox options from the
 * configuration and keeps its completion source, while the bound Password and IsChecked collect
 * input. OK or Cancel close the dialog and then complete that source, which resumes the caller
 * waiting in DialogService.
 */
using Ardalis.GuardClauses;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Common.Dialogs.Password;

public class PasswordDialogVm : MvxViewModel<PasswordDialogConfiguration>
{
    private readonly IMvxNavigationService _navigationService;

    /// <summary>
    /// Assigned only in Prepare; both commands call SetResult on it without a null check, so the
    /// configuration must carry a TaskCompletionSource.
    /// </summary>
    private TaskCompletionSource<PasswordDialogResult?> _taskCompletionSource = null!;

    private bool _isChecked;
    private string _password = string.Empty;

    public PasswordDialogVm(IMvxNavigationService navigationService)
    {
        _navigationService = Guard.Against.Null(navigationService);

        OkCommand = new MvxAsyncCommand(ExecuteOkAsync);
        CancelCommand = new MvxAsyncCommand(ExecuteCancelAsync);
    }

    public string Title { get; private set; } = null!;
    public string Message { get; private set; } = null!;
    public bool HasCheckbox { get; private set; }
    public string CheckboxText { get; private set; } = null!;

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    public bool IsChecked
    {
        get => _isChecked;
        set => SetProperty(ref _isChecked, value);
    }

    public IMvxAsyncCommand OkCommand { get; }
    public IMvxAsyncCommand CancelCommand { get; }

    /// <summary>
    /// MvvmCross calls this with the navigation parameter before the dialog is shown; the
    /// null-forgiving copies pass through whatever null texts the configuration holds.
    /// </summary>
    public override void Prepare(PasswordDialogConfiguration configuration)
    {
        Guard.Against.Null(configuration);

        Title = configuration.Title!;
        Message = configuration.Message!;
        HasCheckbox = configuration.HasCheckbox;
        CheckboxText = configuration.CheckboxText!;
        _taskCompletionSource = configuration.TaskCompletionSource!;
    }

    private async Task ExecuteOkAsync()
    {
        // Closing is awaited before the result is set, so the awaiting caller continues only after
        // the dialog is gone.
        await _navigationService.Close(this);

        _taskCompletionSource.SetResult(new PasswordDialogResult
        {
            IsOk = true,
            Password = Password,
            IsCheckboxChecked = IsChecked
        });
    }

    private async Task ExecuteCancelAsync()
    {
        await _navigationService.Close(this);

        // Cancel still reports the typed password and checkbox state; only IsOk being false tells
        // the caller the dialog was dismissed.
        _taskCompletionSource.SetResult(new PasswordDialogResult
        {
            IsOk = false,
            Password = Password,
            IsCheckboxChecked = IsChecked
        });
    }
}
