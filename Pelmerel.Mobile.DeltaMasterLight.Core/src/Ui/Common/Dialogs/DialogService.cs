/*
 * Opens dialogs through MvvmCross navigation and makes each one awaitable. A TaskCompletionSource
 * goes to the dialog view model as its navigation parameter, and the method awaits navigation. It
 * then waits on the source's task, which finishes only once the dialog's view model sets a result.
 */
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement.LocalApplicationCreation;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Common.Dialogs.Password;
using MvvmCross.Navigation;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Common.Dialogs;

public class DialogService : IDialogService
{
    private readonly IMvxNavigationService _navigationService;

    public DialogService(IMvxNavigationService navigationService)
    {
        _navigationService = Guard.Against.Null(navigationService);
    }

    public async Task<PasswordDialogResult> ShowPasswordDialogAsync(string title, string message,
        bool hasCheckbox, string checkboxText)
    {
        var tcs = new TaskCompletionSource<PasswordDialogResult>();
        var config = new PasswordDialogConfiguration
        {
            Title = title,
            Message = message,
            HasCheckbox = hasCheckbox,
            CheckboxText = checkboxText,
            TaskCompletionSource = tcs
        };

        // Completing this navigation only means the dialog was shown; the answer arrives later
        // through tcs, set by PasswordDialogVm's OK or Cancel command.
        await _navigationService.Navigate<PasswordDialogVm, PasswordDialogConfiguration>(config);

        return await tcs.Task;
    }

    public async Task<LocalApplicationCreationDialogResult> ShowLocalApplicationCreationDialogAsync()
    {
        var taskCompletionSource = new TaskCompletionSource<LocalApplicationCreationDialogResult>();

        // The completion source itself is the navigation parameter here; if the dialog never
        // completes it, the returned task never finishes.
        await _navigationService.Navigate<LocalApplicationCreationDialogVm, TaskCompletionSource<LocalApplicationCreationDialogResult>>(
            taskCompletionSource);

        return await taskCompletionSource.Task;
    }
}
