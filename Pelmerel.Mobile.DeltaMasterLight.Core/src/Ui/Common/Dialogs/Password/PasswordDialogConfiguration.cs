/*
 * Carries the texts, checkbox options and completion source that DialogService hands to
 * PasswordDialogVm.Prepare when opening the password dialog.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Common.Dialogs.Password;

public class PasswordDialogConfiguration
{
    public string? Title { get; init; }
    public string? Message { get; init; }
    public bool HasCheckbox { get; init; }
    public string? CheckboxText { get; init; }
    public TaskCompletionSource<PasswordDialogResult?>? TaskCompletionSource { get; init; }
}
