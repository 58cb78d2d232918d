/*
 * Holds what the password dialog returns: whether OK was chosen, the checkbox state and the
 * entered password.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Common.Dialogs.Password;

public class PasswordDialogResult
{
    public bool IsOk { get; set; }
    public bool IsCheckboxChecked { get; set; }
    public string? Password { get; set; }
}
